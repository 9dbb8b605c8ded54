// Engine stand-in: the base of every engine object. A destroyed object equals null and tests false, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string _name = string.Empty;

		public virtual string name {
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The object goes at the end of the frame, as in the engine.
		/// </summary>
		public static void Destroy(Object obj) {
			if ((object)obj != null) {
				StandIn.destroyQueue.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if ((object)go != null) {
				go.transform.root.gameObject.keptOnLoad = true;
			}
		}

		/// <summary>
		/// Copies a GameObject's hierarchy; the scripts here only copy GameObjects.
		/// </summary>
		public static Object Instantiate(Object original) {
			return StandIn.Copy((GameObject)original);
		}

		/// <summary>
		/// Every live component of type T on active objects, in the order they were made.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			return StandIn.objects.Where(o => o.activeInHierarchy && !o.isPrefab)
				.SelectMany(o => o.GetComponents<Component>()).OfType<T>().ToArray();
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object obj) {
			return obj != null;
		}

		public override bool Equals(object other) {
			return other is Object ? this == (Object)other : other == null && destroyed;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return name + " (" + GetType().Name + ")";
		}
	}
}
