// Engine stand-in: a coroutine's wait of some seconds of game time.
namespace UnityEngine {
	public sealed class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}
}
