// Engine stand-in: random numbers.
namespace UnityEngine {
	public static class Random {
		static System.Random random = new System.Random();

		public static float value {
			get { return (float)random.NextDouble(); }
		}

		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		/// <summary>
		/// max is excluded, as in the engine.
		/// </summary>
		public static int Range(int min, int max) {
			return max > min ? random.Next(min, max) : min;
		}
	}
}
