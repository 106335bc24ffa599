/*
 * Plays a hit effect on a monster. The blood amount is scaled from the damage with some randomness
 * and emitted in several bursts spread over a short time, while the optional bang, ring and spark
 * systems play once. The object is turned so that its forward points along the normal of the hit
 * surface.
 */
using System.Collections;
using UnityEngine;

public class MonsterBlood : MonoBehaviour
{
    [Tooltip("The main particle system for the blood emission effect")]
    [SerializeField] private ParticleSystem _bloodSplatterParticleSystem;
    [Tooltip("The cartoon bang particle system for the hit effect")]
    [SerializeField] private ParticleSystem _cartoonBangParticleSystem;
    [Tooltip("The impact rings particle system for the hit effect")]
    [SerializeField] private ParticleSystem _impactRingsParticleSystem;
    [Tooltip("The sparks particle system for the hit effect")]
    [SerializeField] private ParticleSystem _sparksParticleSystem;
    

    [Tooltip("The divisor to apply to damage when determining amount of blood drops to emit - damage to drops ratio"), Range(1, 50)]
    [SerializeField] private float _damageToBloodDivisor = 10;
    [Tooltip("How much randomization should occur on the amount of blood emitted via damage"), Range(0, 1)]
    [SerializeField] private float _bloodAmountRandomPercentage = 0.2f;

    [Tooltip("How long should the emission of blood take"), Range(0, 0.2f)]
    [SerializeField] private float _burstDuration = 0.06f;
    [Tooltip("With how many particle bursts should the blood be emitting"), Range(1, 10)]
    [SerializeField] private int _burstNumber = 4;

    public void EmitBlood(float damageAmount, Vector3 hitFaceNormal)
    {
        // Amount processing position
        int amount = Mathf.Max(1, (int)((damageAmount / _damageToBloodDivisor) * Random.Range(1 - _bloodAmountRandomPercentage, 1 + _bloodAmountRandomPercentage)));
        // Pointing forward along the hit normal aims the emitted particles away from the surface
        // that was hit.
        transform.forward = hitFaceNormal;

        StartCoroutine(EmitBloodBursts(amount));

        if (_cartoonBangParticleSystem)
        {
            _cartoonBangParticleSystem.Play();
        }

        if (_impactRingsParticleSystem)
        {
            _impactRingsParticleSystem.Play();
        }

        if (_sparksParticleSystem)
        {
            _sparksParticleSystem.Play();
        }
    }

    private IEnumerator EmitBloodBursts(int bloodAmount)
    {
        for (int burstIndex = 0; burstIndex < _burstNumber; burstIndex++)
        {
            // Integer division splits the amount evenly, with at least 1 per burst; 10 drops over
            // 4 bursts gives 2 each, so 8 in total, and 1 drop gives 4.
            _bloodSplatterParticleSystem.Emit(Mathf.Max(1, bloodAmount / _burstNumber));

            // Waiting only between bursts makes the total spread (n-1)/n of the burst duration,
            // for example three waits of 0.015 s, about 0.045 s, with the defaults.
            if (burstIndex < _burstNumber - 1)
            {
                yield return new WaitForSeconds(_burstDuration / _burstNumber);
            }
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines(); //security
    }
}
