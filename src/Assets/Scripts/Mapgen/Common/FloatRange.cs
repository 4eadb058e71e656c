/*
 * Draws a float by adding the range times NextDouble to Min; Min 2, Max 4 and a draw of 0.25 give
 * 2.5.
 */
using System;
using Mapgen;

namespace Mapgen.Common {
	[Serializable]
	public class FloatRange : Range<float> {
		public FloatRange(float min, float max) : base(min, max) {
		}

		public override float GetRandomValue(System.Random rand) {
			float range = Max - Min;
			double offset = range * rand.NextDouble ();
			return (float)(Min + offset);
		}
	}
}
