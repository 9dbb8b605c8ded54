// Engine stand-in: a picture for UI images; art is a blank placeholder.
namespace UnityEngine {
	public class Sprite : Object {
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return new Sprite { texture = texture };
		}
	}
}
