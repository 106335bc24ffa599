/*
 * Counts a Text or TextMeshProUGUI label from initialValue to targetValue over tweenTime with a
 * linear ease. It runs FastTween.Tween as a coroutine on the label itself and prints each int the
 * tween produces using format.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    public static class TextExtensions
    {
        /// <summary>
        /// With the default N0 format, 12345 prints as 12,345 under an English culture; the two
        /// overloads differ only in the component type.
        /// </summary>
        public static Coroutine RunText(this Text targetTextComponent, int targetValue, float tweenTime, int initialValue = 0, Action callback = null, string format = "N0")
        {
            Action<int> printCallback = (currentValue) => { targetTextComponent.text = currentValue.ToString(format); };
            return targetTextComponent.StartCoroutine(FastTween.Tween(initialValue, targetValue, tweenTime, printCallback, TweenEases.EaseType.linear, callback));
        }

        public static Coroutine RunText(this TextMeshProUGUI targetTextComponent, int targetValue, float tweenTime, int initialValue = 0, Action callback = null, string format = "N0")
        {
            Action<int> printCallback = (currentValue) => { targetTextComponent.text = currentValue.ToString(format); };
            return targetTextComponent.StartCoroutine(FastTween.Tween(initialValue, targetValue, tweenTime, printCallback, TweenEases.EaseType.linear, callback));
        }
    }
}
