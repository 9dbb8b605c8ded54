// Engine stand-in: every transform is a RectTransform, so UI code finds one; no layout is done.
namespace UnityEngine {
	public class RectTransform : Transform {
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}
}
