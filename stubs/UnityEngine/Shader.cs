// Engine stand-in: shaders by name, and one id for each property name.
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object {
		static Dictionary<string, int> ids = new Dictionary<string, int>();

		public static Shader Find(string name) {
			return new Shader { name = name };
		}

		public static int PropertyToID(string name) {
			int id;
			if (!ids.TryGetValue(name, out id)) {
				id = ids.Count + 1;
				ids[name] = id;
			}
			return id;
		}
	}
}
