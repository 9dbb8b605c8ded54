// Engine stand-in: the window's size and dots per inch; the setters are the stand-in's own, for the host.
namespace UnityEngine {
	public static class Screen {
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; }
	}
}
