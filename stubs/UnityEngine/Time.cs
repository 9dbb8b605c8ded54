// Engine stand-in: the frame loop's clock, advanced by StandIn.Step.
namespace UnityEngine {
	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}
}
