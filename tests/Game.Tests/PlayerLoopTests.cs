/*
 * Steps BounceAnimationController through PlayerLoop frames and checks the position it writes. The
 * Bounce helper adds the component to an inactive object and sets its private fields by
 * reflection, and the object is activated only afterwards, so the component starts with those
 * values.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerLoopTests
    {
        private static BounceAnimationController Bounce(GameObject go, float duration)
        {
            var bounce = go.AddComponent<BounceAnimationController>();
            void Set(string field, object value) =>
                typeof(BounceAnimationController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bounce, value);
            Set("_animationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set("_animationDuration", duration);
            Set("_bounceAmplitude", 2f);
            return bounce;
        }

        [Fact]
        public void BounceFollowsItsCurveOverFramesAndCarriesOvershootIntoTheNextLoop()
        {
            var go = new GameObject("bouncer");
            go.SetActive(false);
            Bounce(go, 1f);
            go.transform.localPosition = new Vector3(1f, 3f, 0f);
            go.SetActive(true);

            // Starting at y 3 with amplitude 2, a linear curve and a 1 s duration, each 0.3 s
            // frame adds 0.6: 3.6, 4.2, 4.8. At 1.2 s the time wraps to 0.2, which gives 3 + 0.4 =
            // 3.4, so the overshoot carries into the next loop instead of restarting at 0.
            float[] expectedY = { 3.6f, 4.2f, 4.8f, 3.4f };
            foreach (float y in expectedY)
            {
                PlayerLoop.RunFrame(0.3f);
                Assert.Equal(y, go.transform.localPosition.y, 3);
            }
            // Only y is animated; x keeps its starting value.
            Assert.Equal(1f, go.transform.localPosition.x);

            var idle = new GameObject("idle");
            idle.SetActive(false);
            // A zero duration; after one frame the component compares equal to null while its
            // GameObject remains.
            BounceAnimationController broken = Bounce(idle, 0f);
            idle.SetActive(true);
            Assert.True(broken != null);
            PlayerLoop.RunFrame(0.3f);
            Assert.True(broken == null);
            Assert.True(idle != null);
        }
    }
}
