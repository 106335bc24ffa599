/*
 * Rounds floats to five decimal places so that small representation errors do not upset
 * comparisons, and applies the same rounding to both operands and the result of basic arithmetic.
 */
using System;

namespace Assets.Scripts.Utils
{
    public static class FloatUtil
    {
        private const float SafeFloatMultiplier = 100;

        /// <summary>
        /// Used for rounding decimals for floating compare.
        /// </summary>
        private const int FloatingPointRoundingDigits = 5;

        /// <summary>
        /// Rounds a floating-point value so that it can be compared without floating-point errors.
        /// </summary>
        public static float GetSafeFloat(float value)
        {
            // Math.Round works on the value widened to double and rounds midpoints to even; the
            // cast back to float may be inexact in the last bits.
            return (float)Math.Round(value, FloatingPointRoundingDigits);
        }

        public static float SafeFloatSubtraction(float a, float b)
        {
            return GetSafeFloat(GetSafeFloat(a) - GetSafeFloat(b));
        }

        public static float SafeFloatAddition(float a, float b)
        {
            return GetSafeFloat(GetSafeFloat(a) + GetSafeFloat(b));
        }

        public static float SafeFloatDivision(float a, float b)
        {
            // A divisor below 0.000005 in magnitude rounds to zero, giving infinity or NaN, which
            // IsInifintyOrNaN detects.
            return GetSafeFloat(GetSafeFloat(a) / GetSafeFloat(b));
        }

        public static float SafeFloatMultiplication(float a, float b)
        {
            return GetSafeFloat(GetSafeFloat(a) * GetSafeFloat(b));
        }

        public static bool IsInifintyOrNaN(this float num)
        {
            return float.IsInfinity(num) || float.IsNaN(num);
        }
    }
}
