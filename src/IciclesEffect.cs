/*
 * Plays the icicles' sink sequence: the Init trigger, a delay, the Sink trigger, a wait for the
 * sink animation, and then recycling into the pool.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

public class IciclesEffect : Assets.Scripts.FX.BaseEffect
{
    [SerializeField] private float _sinkAnimationDuration;

    #region Effects

    public IEnumerator PlaySinkAnimation(float delay)
    {
        _animator.SetTrigger("Init");

        yield return new WaitForSeconds(delay);

        _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Sink]);

        // The object is recycled only after the sink animation has had time to finish.
        yield return new WaitForSeconds(_sinkAnimationDuration);

        Recycle();
    }

    #endregion
}
