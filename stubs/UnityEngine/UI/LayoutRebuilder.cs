// Engine stand-in: UI layout; no layout work is done.
namespace UnityEngine.UI {
	public static class LayoutRebuilder {
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {
		}
	}
}
