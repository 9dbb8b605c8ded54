// Engine stand-in: a texture's pixels, kept in memory; nothing is drawn.
namespace UnityEngine {
	public enum TextureFormat {
		ARGB32
	}

	public class Texture2D : Object {
		Color[] pixels;

		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>
		/// Coordinates outside the texture wrap around, as the engine's default repeat mode does.
		/// </summary>
		public void SetPixel(int x, int y, Color color) {
			pixels[Index(x, y)] = color;
		}

		public Color GetPixel(int x, int y) {
			return pixels[Index(x, y)];
		}

		int Index(int x, int y) {
			return ((y % height + height) % height) * width + (x % width + width) % width;
		}

		public void Apply() {
		}
	}
}
