/*
 * Holds public Min and Max bounds; each subclass decides how GetRandomValue draws between them,
 * and ToString prints both.
 */
using System;
using Mapgen;

namespace Mapgen.Common {

	public abstract class Range<T> {
		public Range(T min, T max) {
			Min = min;
			Max = max;
		}

		public abstract T GetRandomValue(System.Random rand);

		public override string ToString ()
		{
			return string.Format ("[Range {0} : {1}]", Min, Max);
		}

		public T Max;
		public T Min;
	}
}
