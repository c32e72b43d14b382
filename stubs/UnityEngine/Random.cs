// Stand-in for Unity's UnityEngine.Random (no engine here): one seedable System.Random behind Unity's Range/value.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _rng = new System.Random();

		public static void InitState(int seed) { _rng = new System.Random(seed); }

		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return _rng.Next(min, max);
		}

		public static float Range(float min, float max) { return min + (float)_rng.NextDouble() * (max - min); }

		public static float value { get { return (float)_rng.NextDouble(); } }
	}
}
