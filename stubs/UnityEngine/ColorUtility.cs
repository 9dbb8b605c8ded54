// Engine stand-in: reads #RRGGBB and #RRGGBBAA colours.
using System.Globalization;

namespace UnityEngine {
	public static class ColorUtility {
		public static bool TryParseHtmlString(string htmlString, out Color color) {
			color = Color.black;
			uint value;
			// Rejects #RGB, #RGBA and colour names, which Unity accepts.
			if (htmlString == null || !htmlString.StartsWith("#") || (htmlString.Length != 7 && htmlString.Length != 9)
					|| !uint.TryParse(htmlString.Substring(1), NumberStyles.HexNumber, null, out value)) {
				return false;
			}
			if (htmlString.Length == 7) {
				value = value << 8 | 0xff;
			}
			color = new Color((value >> 24) / 255f, (value >> 16 & 0xff) / 255f, (value >> 8 & 0xff) / 255f, (value & 0xff) / 255f);
			return true;
		}
	}
}
