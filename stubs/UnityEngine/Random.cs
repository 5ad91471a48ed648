// Engine stand-in: Unity's random numbers, written from the game's calls.
using System;

namespace UnityEngine
{
	// One generator with a fixed starting seed, so every run draws the same numbers.
	public static class Random
	{
		static int currentSeed;
		static System.Random generator = new System.Random(0);

		// Setting the seed restarts the sequence.
		public static int seed
		{
			get
			{
				return currentSeed;
			}
			set
			{
				currentSeed = value;
				generator = new System.Random(value);
			}
		}

		// A float in [0, 1], both ends included.
		public static float value => generator.Next(0, 1 << 24) / (float)((1 << 24) - 1);

		// A float in [min, max], both ends included.
		public static float Range(float min, float max) => min + (max - min) * value;

		// An int in [min, max): max is excluded; min is returned when they are equal.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (min < max)
			{
				return (int)(min + (long)(generator.NextDouble() * ((long)max - min)));
			}
			return (int)(min - (long)(generator.NextDouble() * ((long)min - max)));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float r = Mathf.Sqrt(value);
				float a = value * 2f * Mathf.PI;
				return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float a = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);

		// A rotation drawn uniformly from all rotations.
		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = value, a = value * 2f * Mathf.PI, b = value * 2f * Mathf.PI;
				float s1 = Mathf.Sqrt(1f - u1), s2 = Mathf.Sqrt(u1);
				return new Quaternion(s1 * Mathf.Sin(a), s1 * Mathf.Cos(a), s2 * Mathf.Sin(b), s2 * Mathf.Cos(b));
			}
		}
	}
}
