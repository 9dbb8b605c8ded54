// Engine stand-in: a colour and shader values; a copy takes both.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		public Color color = Color.white;
		Dictionary<int, float> floats = new Dictionary<int, float>();

		public Material(Shader shader) {
		}

		public Material(Material source) {
			color = source.color;
			floats = new Dictionary<int, float>(source.floats);
		}

		public void SetFloat(int nameID, float value) {
			floats[nameID] = value;
		}
	}
}
