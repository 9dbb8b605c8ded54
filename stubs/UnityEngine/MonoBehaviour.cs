// Engine stand-in: a script. StandIn sends it Awake, Start, Update, LateUpdate and OnApplicationQuit by name.
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;

		/// <summary>
		/// Runs the routine at once up to its first yield, then steps it each frame after Update.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine coroutine = new Coroutine(this, routine);
			StandIn.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}
}
