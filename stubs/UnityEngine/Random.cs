// Stand-in for UnityEngine.Random: Unity's random ranges over System.Random.
namespace UnityEngine
{
	public static class Random
	{
		private static int s_seed = System.Environment.TickCount;
		private static System.Random s_random = new System.Random(s_seed);

		public static int seed
		{
			get { return s_seed; }
			set
			{
				s_seed = value;
				s_random = new System.Random(value);
			}
		}

		// In [0, 1], both ends included.
		public static float value { get { return (float)(s_random.Next(16777217) / 16777216.0); } }

		// min included, max excluded (also when max < min).
		public static int Range(int min, int max)
		{
			// A span past int's range (as attacks draw their ids over all of it) is taken in long.
			long span = System.Math.Abs((long)max - min);
			long offset = span <= int.MaxValue ? s_random.Next((int)span) : s_random.NextInt64(span);
			return (int)(max >= min ? min + offset : min - offset);
		}

		// Both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}
	}
}
