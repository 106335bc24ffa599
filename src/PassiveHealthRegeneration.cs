/*
 * Heals a Damageable by a set fraction of its maximum at a fixed interval, on the server only;
 * other clients remove the component. Each time the object is damaged, all its coroutines stop,
 * and regeneration restarts only after a damage-free wait, which starts over with each new hit.
 * With a wait of zero, damage does not interrupt healing.
 */
using Assets.Scripts.Types;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(Damageable))]
public class PassiveHealthRegeneration : NetworkBehaviour
{
    [SerializeField]
    [JsonProperty]
    [Tooltip("The time the passive health regeneration should stop for inbetween damageable being damaged")]
    private float _damageFreeActivationSlidingWindow;

    [JsonProperty]
    [Tooltip("Health regenration time interval between each heal attempt")]
    [SerializeField] private float _healthUpdateTime = 1;
    [JsonProperty]
    [Tooltip("Amount of health to heal each heal attempt (in percentage)")]
    [SerializeField] private float _relativeHealAmountPerUpdate = 0.01f;

    private Damageable _damageable;
    private BaseUnit _baseUnit;

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Clients that are not also the server remove this component, so only the server heals.
        if (!isServer)
        {
            Destroy(this);
        }
    }


    public override void OnStartServer()
    {
        base.OnStartServer();
        _damageable = GetComponent<Damageable>();

        if (_damageable == null)
        {
            Debug.LogError("Destroying. No damageable found on " + gameObject.name);
           Destroy(this);
            return;
        }

        _baseUnit = GetComponent<BaseUnit>();
        _damageable.Damaged += ActivateDamageFreeActivationSlidingWindow;
        ActivateHealthRegeneration(); 
    }

    private void ActivateDamageFreeActivationSlidingWindow(Damageable damageable)
    {
        if (_damageFreeActivationSlidingWindow == 0 || !damageable.IsAlive || !gameObject || !this || !transform || !gameObject.activeInHierarchy)
            return;

        // Stopping all coroutines also stops a wait that is already running, so each hit restarts
        // the window. With a 3-second window, hits at 0 and 2 seconds resume healing at 5 seconds.
        StopAllCoroutines();
        StartCoroutine(WaitAndReactivate());
    }

    private void ActivateHealthRegeneration()
    {
        StartCoroutine(UpdateHealthRegenration());
    }

    public void ForceHealthRegenerationActivation()
    {
        // Dirty check in case this is called on a unit right after the unit was destroyed
        if (!gameObject || !this || !transform || !gameObject.activeInHierarchy || _damageable== null || !_damageable.IsAlive)
            return;

        StopAllCoroutines();
        ActivateHealthRegeneration();
    }

    private IEnumerator UpdateHealthRegenration()
    {
        while (true)
        {
            yield return new WaitForSeconds(_healthUpdateTime);
            if (_baseUnit != null)
            {
                // The fraction is scaled by the unit's current regeneration modifier, and
                // HealRelative clamps the product to 0..1. For example, 0.01 with a modifier of 2
                // heals 2% of the maximum per interval.
                _damageable.HealRelative(_relativeHealAmountPerUpdate *
                                         _baseUnit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(
                                             TemporalStatModifierType.HealthRegeneration));
            }
            else
            {
                _damageable.HealRelative(_relativeHealAmountPerUpdate);
            }
        }
    }

    private IEnumerator WaitAndReactivate()
    {
        yield return new WaitForSeconds(_damageFreeActivationSlidingWindow);
        ActivateHealthRegeneration();
    }
}
