// Engine stand-in: a UI text; nothing is drawn, the host prints it.
namespace UnityEngine.UI {
	public class Text : Component {
		public string text = string.Empty;
		public Color color = Color.white;
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment;
	}
}
