// Engine stand-in: the Android device's Java side. The Clipboard class's "CopyString" puts the text on
// StandIn.clipboard; other calls do nothing.
using System;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		protected string className;

		public AndroidJavaObject(string className) {
			this.className = className;
		}

		public T GetStatic<T>(string fieldName) where T : AndroidJavaObject {
			return (T)Activator.CreateInstance(typeof(T), className + "." + fieldName);
		}

		public void CallStatic(string methodName, params object[] args) {
			if (className.EndsWith(".Clipboard") && methodName == "CopyString") {
				StandIn.clipboard = (string)args[args.Length - 1];
				Debug.Log("clipboard: " + StandIn.clipboard);
			}
		}

		public void Dispose() {
		}
	}
}
