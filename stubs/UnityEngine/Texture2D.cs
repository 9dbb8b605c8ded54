// Engine stand-in: a texture's pixels, kept in memory.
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

		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && y >= 0 && x < width && y < height) {
				pixels[y * width + x] = color;
			}
		}

		public Color GetPixel(int x, int y) {
			return pixels[y * width + x];
		}

		public void Apply() {
		}
	}
}
