// Engine stand-in: a font; fonts are blank placeholders.
namespace UnityEngine {
	public class Font : Object {
	}
}
