using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// The effect replay when a unit ascends from burrow after completing the burrow action
/// </summary>
public class BurrowExitEffect : MonoBehaviour
{
    /// <summary>
    /// Time to wait before destroying the effect
    /// </summary>
    [Tooltip("Time to wait before starting to decay the effect")]
    [Range(0,30)]
    [SerializeField]
    private float _EffectDecayDelayTime = 15;

    /// <summary>
    /// The time it takes to destroy the effect
    /// </summary>
    [Tooltip("The time it takes the effect to decay")]
    [Range(0,30)]
    [SerializeField]
    private float _EffectDecayTime = 30;

    /// <summary>
    /// Plays the burrow effect animations and starts the wait for decay
    /// </summary>
    public void Play()
    {
        GetComponent<Animation>().Play();
        StartCoroutine(FadeoutBurrowFx());
    }

    /// <summary>
    /// Waits the decay delay time, then animates the decay of the effect
    /// </summary>
    /// <returns> The coroutine.</returns>
    private IEnumerator FadeoutBurrowFx()
    {
        yield return new WaitForSeconds(_EffectDecayDelayTime);

        // The effect sinks one unit over the decay time, starting from where it was when the decay
        // began.
        yield return FastTween.Tween(transform.position, transform.position + Vector3.down, _EffectDecayTime, vector3 => { transform.position = vector3; });
        // The object is destroyed, not pooled, so each burrow exit needs a new instance.
        Destroy(gameObject);
    }
}
