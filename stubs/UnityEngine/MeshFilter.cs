// Engine stand-in: holds the mesh of an object.
namespace UnityEngine {
	public class MeshFilter : Component {
		public Mesh mesh;
	}
}
