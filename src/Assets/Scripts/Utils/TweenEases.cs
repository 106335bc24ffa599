/*
 * Maps an EaseType to a function of start, end and progress. Each curve reshapes the progress and
 * then interpolates through Linear, so every one gives start at 0 and end at 1. Nothing clamps the
 * progress.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The easing curves of the tweens: each maps a progress of 0 to 1 onto the way from start to end.
    /// </summary>
    public static class TweenEases
    {
        public enum EaseType
        {
            linear,
            easeInCubic,
            easeInOutQuad,
            easeInOutCubic,
            easeInOutSine,
            easeInOutCirc,
            easeOutExpo
        }

        public delegate float EasingFunction(float start, float end, float value);

        public static EasingFunction GetEasingFunction(EaseType easeType)
        {
            switch (easeType)
            {
                case EaseType.easeInCubic:
                    return EaseInCubic;
                case EaseType.easeInOutQuad:
                    return EaseInOutQuad;
                case EaseType.easeInOutCubic:
                    return EaseInOutCubic;
                case EaseType.easeInOutSine:
                    return EaseInOutSine;
                case EaseType.easeInOutCirc:
                    return EaseInOutCirc;
                case EaseType.easeOutExpo:
                    return EaseOutExpo;
                // The linear type, and any value the switch does not name, fall back to the linear
                // curve.
                default:
                    return Linear;
            }
        }

        private static float Linear(float start, float end, float value)
        {
            return start + (end - start) * value;
        }

        private static float EaseInCubic(float start, float end, float value)
        {
            return start + (end - start) * value * value * value;
        }

        /// <summary>
        /// The first half accelerates as value^n and the second mirrors it, meeting halfway at the middle.
        /// </summary>
        private static float EaseInOutPower(float start, float end, float value, int power)
        {
            // With power 2, a value of 0.25 gives 0.5^2/2 = 0.125, and 0.75 gives 1 - 0.5^2/2 =
            // 0.875. Both branches give 0.5 at the middle, so the curve has no jump there.
            float half = value < 0.5f
                ? Mathf.Pow(2f * value, power) / 2f
                : 1f - Mathf.Pow(2f - 2f * value, power) / 2f;
            return Linear(start, end, half);
        }

        private static float EaseInOutQuad(float start, float end, float value)
        {
            return EaseInOutPower(start, end, value, 2);
        }

        private static float EaseInOutCubic(float start, float end, float value)
        {
            return EaseInOutPower(start, end, value, 3);
        }

        private static float EaseInOutSine(float start, float end, float value)
        {
            // Half a cosine turn, slow at both ends: 0, 0.5 and 1 map to 0, 0.5 and 1.
            return Linear(start, end, (1f - Mathf.Cos(Mathf.PI * value)) / 2f);
        }

        private static float EaseInOutCirc(float start, float end, float value)
        {
            // At 0.25 the first branch gives (1 - √0.75)/2 ≈ 0.067; at 0.5 the second gives (0 +
            // 1)/2 = 0.5, matching the first branch's limit.
            float progress = value < 0.5f
                ? (1f - Mathf.Sqrt(1f - 4f * value * value)) / 2f
                : (Mathf.Sqrt(1f - Mathf.Pow(2f - 2f * value, 2f)) + 1f) / 2f;
            return Linear(start, end, progress);
        }

        private static float EaseOutExpo(float start, float end, float value)
        {
            // 1 - 2^(-10·value) only reaches 1 - 1/1024 ≈ 0.999 at value 1, so every value from 1
            // up is pinned to exactly 1.
            return Linear(start, end, value >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * value));
        }
    }
}
