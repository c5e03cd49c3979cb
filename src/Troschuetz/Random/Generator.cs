/*
 * Abstract random source: subclasses supply the seed, reset and integer, double, boolean and byte
 * methods, and the float helpers are built on NextDouble.
 */
using System;

namespace Troschuetz.Random
{
	public abstract class Generator
	{
		public abstract bool CanReset { get; }

		public float NextFloat()
		{
			// A double just below 1 can round to 1f when it is cast.
			return (float)this.NextDouble();
		}

		public float NextInRange(float min, float max)
		{
			// Scales the draw linearly: with min 2, max 6 and a draw of 0.25 the result is 3, and
			// if min is larger than max the result falls between max and min.
			return min + (max - min) * this.NextFloat();
		}

		public abstract bool Reset();

		public abstract int GetSeed();

		public abstract int Next();

		public abstract int Next(int maxValue);

		public abstract int Next(int minValue, int maxValue);

		public abstract double NextDouble();

		public abstract double NextDouble(double maxValue);

		public abstract double NextDouble(double minValue, double maxValue);

		public abstract bool NextBoolean();

		public abstract void NextBytes(byte[] buffer);
	}
}
