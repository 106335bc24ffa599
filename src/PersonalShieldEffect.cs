/*
 * Runs a shield effect that can be switched on and faded out repeatedly. Activate turns the object
 * on and, through the callback chained on WaitForGameObjectActive, starts the duration systems
 * with a long duration and emits two particles from each single-particle system. Deactivate either
 * resets at once or stops emission and schedules ResetObject after _effectTerminationDuration.
 * Activating while that fade is pending cancels it and starts the effect again.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

public class PersonalShieldEffect : Assets.Scripts.FX.BaseEffect
{
    [SerializeField, Tooltip("Particle systems that should have their particle lifetime adjusted dynamically")]
    private ParticleSystem[] _singleParticleParticleSystems;
    [Tooltip("Particle systems that should have their particle lifetime adjusted dynamically")]
    [SerializeField] private ParticleSystem[] _durationParticleSystems;

    /// <summary>
    /// Set as main.duration so the duration systems keep running until Deactivate stops them.
    /// </summary>
    private const float DURATION_PARTICLE_SYSTEM_MAX_DURATION = 1000f;
    private int _amountBurstParticles;
    /// <summary>
    /// True from a fading Deactivate until ResetObject runs; it lets Activate restart the effect
    /// during the fade.
    /// </summary>
    private bool _isBeingDeactivated;

    [Tooltip("The duration after stopping the effect before recycling it")]
    [SerializeField] private float _effectTerminationDuration = 1f;

    public override void Play()
    {
        base.Play();
        Activate();
    }

    public void Activate()
    {
        // Not performing any activity if already active and not being deactivated (meaning not fading out), so as not to restart the effect
        if(gameObject.activeInHierarchy && !_isBeingDeactivated)
        {
            return;
        }

        // Cancels a pending ResetObject from a fading Deactivate, so a shield reactivated mid-fade
        // is not switched off later.
        CancelInvoke();
        _isBeingDeactivated = false;
        gameObject.SetActive(true);

        gameObject.WaitForGameObjectActive().Then(() =>
        {
            StartDurationParticleSystems(DURATION_PARTICLE_SYSTEM_MAX_DURATION);
            StartSingleParticleParticleSystems();
        });
    }

    public void Deactivate(bool immediate = false)
    {
        //immediate off or inactive
        if (immediate || !gameObject.activeInHierarchy)
        {
            // Inactive objects and immediate requests skip the fade and are switched off right
            // away.
            ResetObject();
            return;
        }
        
        _isBeingDeactivated = true;
        StopDurationParticleSystems();
        StopSingleParticleParticleSystems();
        // The delay lets particles already emitted play out before the object is deactivated.
        Invoke("ResetObject", _effectTerminationDuration);
    }

    #region Particle systems handling

    public void StopDurationParticleSystems()
    {
        for (int i = 0; i < _durationParticleSystems.Length; i++)
        {
            _durationParticleSystems[i].Stop();
        }
    }

    private void StartSingleParticleParticleSystems()
    {
        for (int i = 0; i < _singleParticleParticleSystems.Length; i++)
        {
            StartCoroutine(EmitTwoSubsequentParticles(_singleParticleParticleSystems[i]));
        }
    }

    private IEnumerator EmitTwoSubsequentParticles(ParticleSystem particleSystem)
    {
        // The two particles are emitted one frame apart, with WaitForEndOfFrame in between.
        particleSystem.Emit(1);

        yield return new WaitForEndOfFrame();

        particleSystem.Emit(1);
    }

    private void StopSingleParticleParticleSystems()
    {
        for (int i = 0; i < _singleParticleParticleSystems.Length; i++)
        {
            _singleParticleParticleSystems[i].NullifyAllParticleLifetimes();
        }
    }

    private void StartDurationParticleSystems(float duration)
    {
        SetParticleSystemsDuration(_durationParticleSystems, duration);
        for (int i = 0; i < _durationParticleSystems.Length; i++)
        {
            _durationParticleSystems[i].Play();
        }
    }

    private void SetParticleSystemsDuration(ParticleSystem[] particleSystems, float duration)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            // The main module is a struct handle; setting its duration writes through to the
            // particle system.
            var main = particleSystems[i].main;
            main.duration = duration;
        }
    }

    #endregion

    protected override void ResetObject()
    {
        // Clearing the flag lets the next Activate pass its early-return check.
        _isBeingDeactivated = false;
        gameObject.SetActive(false);
    }
}
