/*
 * A timed projectile whose direction its weapon can set. Its lifetime and speed come from a
 * RocketBarrageProjectileWeapon, and it destroys itself if fired from any other weapon.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

[UsedImplicitly]
public class RocketBarrageProjectile : TimedProjectile
{
    protected RocketBarrageProjectileWeapon ProjectileWeapon;

    public virtual void SetRocketForward(Vector3 forward)
    {
        _forward = forward;
        transform.forward = _forward;
    }

    protected override void FireProjectile()
    {
        ProjectileWeapon = Weapon as RocketBarrageProjectileWeapon;
        if (ProjectileWeapon == null)
        {
            Debug.LogError("Projectile weapon spawned from non-projectile weapon!");
            Destroy(gameObject);
            return;
        }

        // The destruction time is absolute and counts from the moment of firing.
        _forcedDestructionTime = Time.time + ProjectileWeapon.MaximumProjectileLifetime;
        _velocity = _forward * ProjectileWeapon.FireSpeed;
    }
}
