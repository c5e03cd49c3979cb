/*
 * Seeded random source that hands every draw on to System.Random; the same seed gives the same
 * sequence, and Reset starts that sequence again.
 */
using System;

namespace Troschuetz.Random
{
	public class StandardGenerator : Generator
	{
		private readonly int seed;

		private System.Random generator;

		/// <summary>
		/// Environment.TickCount turns negative once the machine has run long enough; masking with
		/// int.MaxValue clears the sign bit, so the seed is never negative.
		/// </summary>
		public StandardGenerator() : this(Environment.TickCount & int.MaxValue)
		{
		}

		public StandardGenerator(int seed)
		{
			this.seed = seed;
			this.generator = new System.Random(seed);
		}

		public override bool CanReset
		{
			get { return true; }
		}

		/// <summary>
		/// A fresh System.Random built from the stored seed makes the next draws repeat the
		/// sequence from its first draw.
		/// </summary>
		public override bool Reset()
		{
			this.generator = new System.Random(this.seed);
			return true;
		}

		public override int GetSeed()
		{
			return this.seed;
		}

		public override int Next()
		{
			return this.generator.Next();
		}

		public override int Next(int maxValue)
		{
			return this.generator.Next(maxValue);
		}

		public override int Next(int minValue, int maxValue)
		{
			return this.generator.Next(minValue, maxValue);
		}

		public override double NextDouble()
		{
			return this.generator.NextDouble();
		}

		public override double NextDouble(double maxValue)
		{
			// Scales a draw in [0, 1), so the result lies in [0, maxValue): maxValue 10 and a draw
			// of 0.25 give 2.5.
			return this.generator.NextDouble() * maxValue;
		}

		public override double NextDouble(double minValue, double maxValue)
		{
			// Maps a draw in [0, 1) onto [minValue, maxValue): 2, 6 and a draw of 0.5 give 4.
			return minValue + (maxValue - minValue) * this.generator.NextDouble();
		}

		public override bool NextBoolean()
		{
			// Next(2) yields only 0 or 1, so true is the draw of 1.
			return this.generator.Next(2) == 1;
		}

		public override void NextBytes(byte[] buffer)
		{
			this.generator.NextBytes(buffer);
		}
	}
}
