// Stand-in for Unity's UnityEngine.Random (xorshift128, int Range excludes max, float Range includes it, InitState deterministic), written from how src/ calls it.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// 0..1 inclusive of both ends.
		static float value => (Next() & 0x7FFFFFu) / 8388607f;

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive)
				return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
			if (minInclusive > maxExclusive)
				return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
			return minInclusive;
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		// Uniform point inside the unit circle.
		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI;
				float radius = Mathf.Sqrt(value);
				return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
			}
		}

		// Uniform random rotation.
		public static Quaternion rotation
		{
			get
			{
				float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}
	}
}
