// Engine stand-in: holds the material of an object; a new renderer has a plain white one.
namespace UnityEngine {
	public class MeshRenderer : Component {
		public Material material = new Material(Shader.Find("Standard"));
	}
}
