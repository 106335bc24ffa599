/*
 * On clients with an animator, fires the Out trigger early, so that an out animation lasting
 * _timeoutAnimationDuration seconds finishes as the base class's server-side lifetime ends.
 */
using System.Collections;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Damage
{
    public class LimitedLifetimeAnimated : LimitedLifetime
    {
        [SerializeField]
        [Tooltip("The object's animator. used to trigger end of lifetime animation")]
        private Animator _animator;

        [Range(0, 5)]
        [Tooltip("The duration of the out animation")]
        [SerializeField]
        private float _timeoutAnimationDuration;

        protected override void Start()
        {
            base.Start();
            if (!WelrenexNetworkManager.IsClient || _animator == null)
                return;

            // For example, a Lifetime of 5 and a duration of 1.5 fire the trigger after 3.5
            // seconds.
            StartCoroutine(TriggerOutAnimation(Lifetime - _timeoutAnimationDuration));
        }

        private IEnumerator TriggerOutAnimation(float delay)
        {
            yield return new WaitForSeconds(delay);
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Out]);
        }
    }
}
