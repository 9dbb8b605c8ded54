// Engine stand-in: a named object with active state, a transform and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool keptOnLoad;
		internal bool isPrefab;
		bool _activeSelf = true;

		public GameObject(string name) {
			this.name = name;
			AddComponent<RectTransform>();
			StandIn.objects.Add(this);
		}

		public Transform transform {
			get { return (Transform)components[0]; }
		}

		public bool activeSelf {
			get { return _activeSelf; }
		}

		public bool activeInHierarchy {
			get { return _activeSelf && ((object)transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Components that never woke wake as their object becomes active.
		/// </summary>
		public void SetActive(bool value) {
			// Unlike Unity, which sends OnEnable and OnDisable as an object's active state flips,
			// this stub sends neither of them; it only sends Awake to scripts that never woke.
			_activeSelf = value;
			if (activeInHierarchy) {
				StandIn.Wake(this);
			}
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(required.m_Type0) == null) {
					AddComponent(required.m_Type0);
				}
			}
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour) {
				StandIn.behaviours.Add((MonoBehaviour)component);
				if (activeInHierarchy) {
					StandIn.Wake(this);
				}
			}
			return component;
		}

		public Component GetComponent(Type type) {
			return components.FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>() {
			return components.OfType<T>().ToArray();
		}

		/// <summary>
		/// This object's and its active children's components, depth first.
		/// </summary>
		public T[] GetComponentsInChildren<T>() {
			if (!activeInHierarchy) {
				return new T[0];
			}
			IEnumerable<T> found = GetComponents<T>();
			foreach (Transform child in transform) {
				found = found.Concat(child.gameObject.GetComponentsInChildren<T>());
			}
			return found.ToArray();
		}
	}
}
