// Engine stand-in: position, rotation, scale and the hierarchy. World values ignore rotation; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		Transform _parent;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;

		/// <summary>
		/// Local values are kept when the parent changes.
		/// </summary>
		public Transform parent {
			get { return _parent; }
			set {
				if ((object)_parent != null) {
					_parent.children.Remove(this);
				}
				_parent = value;
				if ((object)value != null) {
					value.children.Add(this);
					if (value.gameObject.activeInHierarchy && gameObject.activeSelf) {
						StandIn.Wake(gameObject);
					}
				}
			}
		}

		public Transform root {
			get { return (object)_parent == null ? this : _parent.root; }
		}

		public Vector3 position {
			get { return (object)_parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition); }
			set { localPosition = (object)_parent == null ? value : Vector3.Unscale(value - _parent.position, _parent.lossyScale); }
		}

		public Vector3 lossyScale {
			get { return (object)_parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index) {
			return children[index];
		}

		/// <summary>
		/// A child by name, or by a path of names split by '/'.
		/// </summary>
		public Transform Find(string path) {
			Transform found = this;
			foreach (string part in path.Split('/')) {
				found = found.children.FirstOrDefault(c => c.name == part);
				if (found == null) {
					return null;
				}
			}
			return found;
		}

		public IEnumerator GetEnumerator() {
			return children.ToList().GetEnumerator();
		}
	}
}
