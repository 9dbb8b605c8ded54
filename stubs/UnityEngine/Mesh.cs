// Engine stand-in: mesh data; nothing is drawn.
namespace UnityEngine {
	public class Mesh : Object {
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
	}
}
