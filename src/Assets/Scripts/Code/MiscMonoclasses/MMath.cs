/*
 * Compares two floats within an absolute tolerance that is strict, so a difference of exactly eps
 * counts as unequal.
 */
using System;

namespace Alsatix.Monocles {
    public class MMath {
        public static bool Approx(float a, float b, float eps = 0.001f) {
            return Math.Abs(a - b) < eps;
        }
    }
}
