/*
 * Timed projectile with a warmup phase on the owning client: after firing, it drops from its
 * launch height along one curve and ramps its speed along another until the time factor reaches 1,
 * then flies at the full fired velocity.
 */
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;

public class JetRocketProjectile : TrailTimedProjectile
{
    #region Private member data
    [Tooltip("Projectile's warmpup velocity")]
    [SerializeField]
    private AnimationCurve _warmupVelocityCurve;

    [Tooltip("Projectile's warmup descending")]
    [SerializeField]
    private AnimationCurve _projectileWarmupDescendingCurve;

    private Vector3 _targetVelocity;
    private Vector3 _initialPosition;

    #endregion

    #region Protected Methods
    protected override void MoveProjectile()
    {
        base.MoveProjectile();

        if (Weapon != null && Weapon.OwningBaseUnit != null && Weapon.OwningBaseUnit.isClient && Weapon.OwningBaseUnit.IsMine)
        {
            UpdateProjectileAltitude();

            Network_velocity = CalculateVelocity(_timeFactor);
        }
    }

    protected override void FireProjectile()
    {
        base.FireProjectile();

        _initialPosition = transform.position;

        // The fired velocity becomes the target that the warmup curve scales down.
        _targetVelocity = _velocity;

        _fireTime = Time.time;
    }

    private Vector3 CalculateVelocity(float timeFactor)
    {
        if (timeFactor > 1)
        {
            return _targetVelocity;
        }

        // During warmup the speed is the target times the curve, so a curve value of 0.3 gives 30%
        // of full velocity.
        return _targetVelocity * _warmupVelocityCurve.Evaluate(timeFactor);
    }

    /// <summary>
    /// Responsible for descending projectile from starting altitude to steady altitude
    /// </summary>
    private void UpdateProjectileAltitude()
    {
        if (_timeFactor < 1)
        {
            // The curve gives the drop below the launch height, not an absolute height; once the
            // time factor reaches 1 the height is no longer changed.
            var newAltitude = _initialPosition.y - _projectileWarmupDescendingCurve.Evaluate(_timeFactor);

            Vector3 newPosition = transform.position;
            newPosition.y = newAltitude;
            transform.position = newPosition;
        }
    }
    #endregion
}
