// Engine stand-in: a full-screen camera; nothing is drawn.
namespace UnityEngine {
	public class Camera : Behaviour {
		public float orthographicSize = 5;

		public int pixelWidth {
			get { return Screen.width; }
		}

		public int pixelHeight {
			get { return Screen.height; }
		}
	}
}
