// Engine stand-in: scenes load at the end of the frame through the builder the host registered
// (StandIn.RegisterScene); scenes are not files here.
namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name { get; private set; }

		internal Scene(string name) {
			this.name = name;
		}
	}

	public static class SceneManager {
		internal static Scene activeScene;

		public static Scene GetActiveScene() {
			return activeScene;
		}

		public static void LoadScene(string sceneName) {
			StandIn.sceneToLoad = sceneName;
		}
	}
}
