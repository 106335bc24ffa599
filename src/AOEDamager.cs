/*
 * Deals area damage around the object's position at a fixed interval for a limited lifetime. On
 * the server, startup schedules repeated damage ticks and one timed destruction, and the owning
 * local player also starts its own repeated ticks when assigned. Each tick uses the cast data's
 * range as the radius and the owner as the damage source.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(PhysicsCastData))]
public class AOEDamager : PlayerOwnedServerObject
{
    private void Awake()
    {
        // Cached once, and the RequireComponent attribute guarantees the component exists.
        _physicsCastData = GetComponent<PhysicsCastData>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // The first tick waits one interval, so with interval 1 and duration 3 ticks fall at 1 and
        // 2 seconds, with one at 3 coinciding with destruction.
        InvokeRepeating(nameof(ApplyDamage), _damageInterval, _damageInterval);
        Invoke(nameof(DestroyDamager), _duration);
    }

    [Server]
    private void DestroyDamager()
    {
        // Destroying through NetworkServer removes the object on clients as well.
        NetworkServer.Destroy(gameObject);
    }

    private void ApplyDamage()
    {
        DamageManager.ApplyExplosiveDamage(null, transform.position, _physicsCastData.ActualRange,
                                           _dynamicDamageAmount.CalculatedDamage, _damageMask, Owner);
    }

    protected override void OnAssignedToLocalPlayer(BaseUnit owner)
    {
        base.OnAssignedToLocalPlayer(owner);
        InvokeRepeating(nameof(ApplyDamage), _damageInterval, _damageInterval);
    }

    [SerializeField, Tooltip("The layers to be damaged by this ability")]
    private LayerMask _damageMask = default;

    [SerializeField, Tooltip("Dynamic damage amount the ability causes")]
    private DynamicDamageAmount _dynamicDamageAmount = default;

    [SerializeField, Range(.1f, 10f), Tooltip("How long should this object exist and cause damage")]
    private float _duration = default;

    [SerializeField, Range(.1f, 5f), Tooltip("How often should this object cause damage")]
    private float _damageInterval = default;

    private PhysicsCastData _physicsCastData;
}
