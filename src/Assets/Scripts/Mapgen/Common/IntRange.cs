/*
 * Draws an int by truncating Min plus the range times NextDouble; Min 1, Max 4 and a draw of 0.9
 * give 3.
 */
using System;
using Mapgen;

namespace Mapgen.Common {
	[Serializable]
	public class IntRange : Range<int> {
		public IntRange(int min, int max) : base(min, max) {

		}

		public override int GetRandomValue(System.Random rand) {
			int range = Max - Min;
			double offset = range * rand.NextDouble ();
			return (int)(Min + offset);
		}
	}
}
