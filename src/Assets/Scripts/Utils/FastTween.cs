/*
 * Coroutine helpers that animate a value from a start to an end over a time span, calling a
 * callback each frame. The float overload does all the timing and easing; the int overload casts
 * its values, and the Vector2, Vector3 and Color overloads tween a 0 to 1 fraction and Lerp
 * between their endpoints. FadeUiImage drives an Image's alpha through the float overload. Each
 * must run as a coroutine, and a nested tween runs to its end before the outer one resumes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    public static class FastTween
    {
        public static IEnumerator Tween(int from, int to, float time, Action<int> progressCallback, TweenEases.EaseType easeType = TweenEases.EaseType.linear,
            Action completeCallback = null)
        {
            // When time is zero or less, the tween ends at once and neither callback runs.
            if ((progressCallback == null && completeCallback == null) || time <= 0) yield break;

            // Values are cast with (int), which truncates: an eased 9.9 reports 9, but the last
            // call reports to exactly. This overload always uses scaled time.
            yield return Tween((float)from, (float)to, time, f => progressCallback.SafeInvoke((int)f), easeType, completeCallback);
        }

        public static IEnumerator Tween(float from, float to, float time, Action<float> progressCallback, TweenEases.EaseType easeType = TweenEases.EaseType.linear,
            Action completeCallback = null, bool ignoreTimeScale = false)
        {
            if ((progressCallback == null && completeCallback == null) || time <= 0) yield break;

            if (float.IsPositiveInfinity(time))
            {
                Debug.LogWarning("Attempted to tween with positive infinity time!");
                yield break;
            }

            var currentTime = 0f;

            // Example with time 1 and frame deltas of 0.4: callbacks get progress 0, 0.4 and 0.8,
            // then the clamp stops at 1, the loop exits and the call below passes to.
            while (currentTime < time)
            {
                var progress = currentTime / time;
                var ease = TweenEases.GetEasingFunction(easeType);
                progressCallback.SafeInvoke(ease(from, to, progress));
                yield return null;
                currentTime = Mathf.Clamp(currentTime + GetDeltaTime(ignoreTimeScale), 0f, time);
            }

            // Reports the exact end value, since progress inside the loop stays below 1.
            progressCallback.SafeInvoke(to);
            completeCallback.SafeInvoke();
        }

        private static float GetDeltaTime(bool ignoreTimeScale)
        {
            return ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        public static IEnumerator Tween(Vector2 from, Vector2 to, float time, Action<Vector2> progressCallback, TweenEases.EaseType easeType = TweenEases.EaseType.linear,
            Action completeCallback = null)
        {
            if ((progressCallback == null && completeCallback == null) || time <= 0) yield break;

            // Vector2.Lerp clamps its fraction to 0..1, so an eased value outside that range holds
            // at an endpoint.
            yield return Tween(0f, 1f, time, progress => progressCallback.SafeInvoke(Vector2.Lerp(from, to, progress)), easeType, completeCallback);
        }

        public static IEnumerator Tween(Vector3 from, Vector3 to, float time, Action<Vector3> progressCallback, TweenEases.EaseType easeType = TweenEases.EaseType.linear,
            Action completeCallback = null)
        {
            if ((progressCallback == null && completeCallback == null) || time <= 0) yield break;

            yield return Tween(0f, 1f, time, progress => progressCallback.SafeInvoke(Vector3.Lerp(from, to, progress)), easeType, completeCallback);
        }

        public static IEnumerator Tween(Color from, Color to, float time, Action<Color> progressCallback, TweenEases.EaseType easeType = TweenEases.EaseType.linear,
            Action completeCallback = null)
        {
            if ((progressCallback == null && completeCallback == null) || time <= 0) yield break;

            yield return Tween(0f, 1f, time, progress => progressCallback.SafeInvoke(Color.Lerp(from, to, progress)), easeType, completeCallback);
        }

        public static IEnumerator FadeUiImage(Image image, float from = 1f, float to = 0f, float time = 1f, TweenEases.EaseType easeType = TweenEases.EaseType.linear,
            Action completeCallback = null, bool ignoreTimescale = false)
        {
            if (time <= 0) yield break;

            // The colour is read once, so the RGB captured here is written back on every frame of
            // the fade.
            var imageColor = image.color;
            imageColor.a = from;

            yield return Tween(from, to, time, f =>
            {
                imageColor.a = f;
                image.color = imageColor;
            }, easeType, completeCallback, ignoreTimescale);
        }
    }
}
