// Engine stand-in: a Java class on the Android device; see AndroidJavaObject.
namespace UnityEngine {
	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) {
		}
	}
}
