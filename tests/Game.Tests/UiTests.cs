/*
 * Builds a 200 × 20 ProgressBar with a 20-wide tip pivoted at x 0.25 and an Image mask, and sets
 * its private fields by reflection while the object is inactive. Setting Value moves the tip and
 * sets the mask's fillAmount to the value.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UiTests
    {
        [Fact]
        public void ProgressBarMovesItsTipAcrossTheBarWidthAndStopsItAtTheRightBorder()
        {
            var go = new GameObject("bar", typeof(RectTransform));
            go.SetActive(false);
            var barBg = (RectTransform)go.transform;
            barBg.sizeDelta = new Vector2(200f, 20f);
            var tip = (RectTransform)new GameObject("tip", typeof(RectTransform)).transform;
            tip.SetParent(barBg);
            tip.sizeDelta = new Vector2(20f, 20f);
            tip.pivot = new Vector2(0.25f, 0.5f);
            Image mask = new GameObject("mask").AddComponent<Image>();
            var bar = go.AddComponent<ProgressBar>();
            void Set(string field, object value) =>
                typeof(ProgressBar).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bar, value);
            Set("_barBg", barBg);
            Set("_barFillTip", tip);
            Set("_maskImage", mask);
            go.SetActive(true);

            bar.Value = 0.25f;
            // 0.25 × 200 − 100 = −50: positions are measured from the bar's centre.
            Assert.Equal(-50f, tip.anchoredPosition.x, 3);
            Assert.Equal(0.25f, mask.fillAmount, 3);

            bar.Value = 1f;
            // The tip stops at 100 − 0.25 × 20 = 95, the right border less the tip width times its
            // pivot x.
            Assert.Equal(95f, tip.anchoredPosition.x, 3);
            Assert.Equal(1f, mask.fillAmount, 3);
        }
    }
}
