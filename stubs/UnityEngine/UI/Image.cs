// Engine stand-in: a UI image; art is a blank placeholder.
namespace UnityEngine.UI {
	public class Image : Component {
		public Sprite sprite;
		public Color color = Color.white;
	}
}
