/*
 * Projectile moved by hand each fixed step at a synced velocity, exploding on trigger contact,
 * after a lifetime limit or after a distance limit. FireProjectile reads the limits and speed from
 * the firing TimedProjectileWeapon and sets the synced forward and velocity; clients receive them
 * through OnSerialize and OnDeserialize. MoveProjectile adds any pending speed-up time to the
 * network step, so a projectile can catch up gradually.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;
[RequireComponent(typeof(BoxCollider), typeof(Rigidbody))]
public class TimedProjectile : BaseProjectile
{
    [SyncVar]
    protected Vector3 _velocity;

    [SyncVar]
    protected Vector3 _forward;

    /// <summary>
    /// Time.time at which the projectile is forced to explode; 0 means no lifetime limit.
    /// </summary>
    protected float _forcedDestructionTime;

    /// <summary>
    /// Distance still allowed; it stays 0 when there is no distance limit, and MoveProjectile then
    /// skips the check.
    /// </summary>
    private float _distanceRemaining;

    [SerializeField]
    protected float _maxSpeedUpConsumePerFrame = 0.05f;

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!base.isServer)
        {
            // Clients that are not the server take the synced direction; on the server it is
            // already set.
            base.transform.forward = _forward;
        }
    }

    private void FixedUpdate()
    {
        MoveProjectile();
    }

    private void OnTriggerEnter(Collider other)
    {
        Explode(other);
    }

    protected virtual void MoveProjectile()
    {
        if (_forcedDestructionTime > 0f && Time.time > _forcedDestructionTime)
        {
            Explode(null);
            return;
        }
        float speedUpThisFrame = 0f;
        if (base.SpeedUpTime > 0f)
        {
            // A speed-up time of 0.12 with a limit of 0.05 is used as 0.05, 0.05, then 0.02 over
            // three steps.
            speedUpThisFrame = Mathf.Clamp(base.SpeedUpTime, 0f, _maxSpeedUpConsumePerFrame);
            base.SpeedUpTime -= speedUpThisFrame;
        }
        // A non-finite velocity component is logged and the velocity zeroed, so the position never
        // turns infinite or NaN.
        if (FloatUtil.IsInifintyOrNaN(_velocity.x) || FloatUtil.IsInifintyOrNaN(_velocity.y) || FloatUtil.IsInifintyOrNaN(_velocity.z))
        {
            Debug.LogErrorFormat("Wrong velocity {0} for unit {1}", _velocity, base.BaseUnit.name);
            _velocity = Vector3.zero;
        }
        // The step covers one network delta plus any speed-up time.
        Vector3 step = _velocity * (WelrenexNetworkManager.NetworkDeltaTime + speedUpThisFrame);
        base.transform.position += step;
        if (_distanceRemaining <= 0f)
        {
            return;
        }
        // Counts the distance actually moved, including speed-up; the step that brings the
        // remainder to zero or below triggers the explosion.
        _distanceRemaining -= step.magnitude;
        if (_distanceRemaining <= 0f)
        {
            Explode(null);
        }
    }

    protected override void FireProjectile()
    {
        TimedProjectileWeapon timedProjectileWeapon = Weapon as TimedProjectileWeapon;
        if (null == timedProjectileWeapon)
        {
            // Any other weapon type logs an error and destroys the projectile without setting it
            // up.
            Debug.LogError("Projectile weapon spawned from non-TimedProjectileWeapon weapon!");
            Object.Destroy(base.gameObject);
            return;
        }
        if (timedProjectileWeapon.MaximumProjectileLifetime > 0f)
        {
            _forcedDestructionTime = Time.time + timedProjectileWeapon.MaximumProjectileLifetime;
        }
        if (timedProjectileWeapon.MaximumProjectileDistance > 0f)
        {
            _distanceRemaining = timedProjectileWeapon.MaximumProjectileDistance;
        }
        // Forward is set first because the velocity below is built from the stored _forward.
        Network_forward = base.transform.forward;
        // Velocity is the forward direction times the weapon's fire speed.
        Network_velocity = _forward * timedProjectileWeapon.FireSpeed;
    }

    public Vector3 Network_velocity
    {
        get { return _velocity; }
        // Dirty bit 2 marks velocity and bit 4 marks forward; both serialize methods rely on these
        // bits.
        set { SetSyncVar(value, ref _velocity, 2u); }
    }

    public Vector3 Network_forward
    {
        get { return _forward; }
        set { SetSyncVar(value, ref _forward, 4u); }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool baseResult = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            // Initial state writes both vectors in a fixed order, velocity then forward, which
            // OnDeserialize reads back in the same order.
            writer.Write(_velocity);
            writer.Write(_forward);
            return true;
        }
        bool result = false;
        if ((base.syncVarDirtyBits & 2u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_velocity);
        }
        if ((base.syncVarDirtyBits & 4u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_forward);
        }
        // The mask is written even when nothing is dirty, because the reader always reads one.
        if (!result)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return result || baseResult;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            _velocity = reader.ReadVector3();
            _forward = reader.ReadVector3();
            return;
        }
        // Reads the dirty mask, then each vector only if its bit is set, in the write order.
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 2) != 0)
        {
            _velocity = reader.ReadVector3();
        }
        if ((num & 4) != 0)
        {
            _forward = reader.ReadVector3();
        }
    }
}
