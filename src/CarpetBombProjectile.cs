/*
 * Rocket-barrage projectile that falls straight down at the weapon's fire speed and takes its
 * rotation from the synced forward value, read as Euler angles.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;

public class CarpetBombProjectile : RocketBarrageProjectile
{
    public CarpetBombProjectile() { }

    public override void OnStartClient()
    {
        base.OnStartClient();

		if (isServer) return;

        // Pure clients rebuild the rotation from the synced value, because the server has already
        // set it.
        transform.rotation = Quaternion.Euler(_forward);
    }

    public override void SetRocketForward(Vector3 forward)
    {
        Network_forward = forward;
        transform.rotation = Quaternion.Euler(_forward);
    }

    protected override void FireProjectile()
    {
        base.FireProjectile();

        // just force the velocity downward since the rotation is now dynamic
        Network_velocity = Vector3.down * ProjectileWeapon.FireSpeed;
    }
}
