// Part of the stand-in for the Unity engine: UnityEngine.Random, a xorshift128 generator like
// Unity's, started from a fixed seed so that runs repeat exactly.
namespace UnityEngine
{
	public sealed class Random
	{
		static uint s_x, s_y, s_z, s_w;

		static Random()
		{
			s_x = 0;
			s_y = s_x * 1812433253u + 1u;
			s_z = s_y * 1812433253u + 1u;
			s_w = s_z * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s_x ^ (s_x << 11);
			s_x = s_y; s_y = s_z; s_z = s_w;
			s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
			return s_w;
		}

		/// <summary>A number in [0, 1], both ends included.</summary>
		public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

		/// <summary>A number in [min, max], both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>A number in [min, max), max excluded; min when they are equal.</summary>
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + Next() % (long)((long)max - min));
			if (min > max) return (int)(min - Next() % (long)((long)min - max));
			return min;
		}
	}
}
