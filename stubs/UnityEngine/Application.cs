// Engine stand-in: the app on the device. OpenURL is the device's browser and logs the URL; Quit ends the frame loop.
namespace UnityEngine {
	public static class Application {
		public static void OpenURL(string url) {
			Debug.Log("open url " + url);
			StandIn.openedUrls.Add(url);
		}

		public static void Quit() {
			StandIn.quitRequested = true;
		}
	}
}
