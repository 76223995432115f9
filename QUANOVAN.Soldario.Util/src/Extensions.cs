/*
 * Tolerance comparisons for floating-point values: the difference, or the value itself, must not
 * exceed the precision, inclusively, by default 1e-8 for double and 1e-6 for float.
 */
using System;

namespace QUANOVAN.Soldario.Util {
    public static class Extensions {
        public static bool AlmostEquals(this double v1, double v2, double precision = 0.00000001) {
            return Math.Abs(v1 - v2) <= precision;
        }

        public static bool AlmostEquals(this float v1, float v2, float precision = 0.000001f) {
            return Math.Abs(v1 - v2) <= precision;
        }

        public static bool IsZero(this double value, double precision = 1E-08d) {
            return Math.Abs(value) <= precision;
        }

        public static bool IsZero(this float value, float precision = 1E-06f) {
            return Math.Abs(value) <= precision;
        }
    }
}
