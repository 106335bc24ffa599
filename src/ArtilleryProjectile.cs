/*
 * Moves an artillery shell from its spawn point to a networked target over a computed flight time,
 * then explodes it. On the server FireProjectile copies speed, minimum travel time and aim
 * position from the firing ArtilleryProjectileWeapon into sync vars and starts ArtilleryMovement.
 * A client starts the same coroutine from OnStartClient unless this instance already fired.
 * ArtilleryMovement derives the flight time, shows or hides the tell ring depending on who is
 * watching, and runs one of two tweens: a spherical arc, or a rise, hidden wait and descent.
 * OnSerialize and OnDeserialize carry the two sync vars declared here using dirty bits 2 and 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class ArtilleryProjectile : Assets.Scripts.Weapons.BaseProjectile
{
    /// <summary>
    /// Height offset used by both paths: how far below the midpoint the arc center sits, and how
    /// high above the start and target the out-of-orbit path climbs and reappears.
    /// </summary>
    [SerializeField]
    private float _slerpAmount = 10.0f;
    /// <summary>
    /// Seconds spent on each visible leg of the out-of-orbit path; zero selects the spherical arc
    /// instead.
    /// </summary>
    [SerializeField]
    [Tooltip("How long it takes the projectile to visually go \"out of orbit\", slerp amount turning to the distance up we should travel. 0 means it moves fully spherically.")]
    [Range(0, 1f)]
    private float _visibleTime;

    [SyncVar]
    private float _speedSyncVar;
    [SyncVar]
    private float _minimumTimeOfTravel;
    /// <summary>
    /// Set only by FireProjectile, so OnStartClient does not start a second movement coroutine on
    /// an instance that already fired.
    /// </summary>
    private bool _wasFired;

    [SerializeField]
    protected TellRing _tellRing;
    [SerializeField]
    [Tooltip("The tell indication time for this projectile. 0 if should not have tell")]
    protected float _tellTime;

    public override void OnStartClient()
    {
        base.OnStartClient();

        //Client does a fake fire only
        if (!_wasFired)
        {
            StartCoroutine(ArtilleryMovement());
        }
    }

    protected void SetupTellRing(float duration, float delay)
    {
        // Detaching keeps the ring at its world position so it no longer moves with the shell,
        // which is also why OnNetworkDestroy destroys it separately.
        _tellRing.transform.SetParent(null, true);
        _tellRing.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
        _tellRing.Animate(_targetSyncVar, duration, delay);
    }

    private IEnumerator ArtilleryMovement()
    {
        Vector3 startPosition = transform.position;

        var delta = _targetSyncVar - startPosition;
        // Targets more than 1000 units away explode at once without flying.
        if (delta.magnitude > 1000)
        {
            Debug.LogWarning($"Got artillery fire target: {delta}. Exploding.", gameObject);
            Explode(null);
            yield break;
        }

        // Example: distance 50, speed 10, SpeedUpTime 0.5 and minimum time 1 give 50 / 10 - 0.5 +
        // 1 = 5.5 seconds. Zero speed with a nonzero distance yields positive infinity, caught
        // below.
        var flightTime = delta.magnitude / _speedSyncVar - SpeedUpTime + _minimumTimeOfTravel;
        if (float.IsPositiveInfinity(flightTime))
        {
            Debug.LogWarning("Artillery fire with positive infinity time to target.", gameObject);
            Explode(null);
            yield break;
        }

        // The owner sees the ring for the whole flight, a local player whose unit is a monster
        // sees it only for the last _tellTime seconds, and everyone else sees none.
        if (WelrenexNetworkManager.IsClient && _tellRing)
        {
            if (BaseUnit && BaseUnit.IsMine)
            {
                SetupTellRing(flightTime, 0f);
            }
            else if (PlayerControllerClient.Me && PlayerControllerClient.Me.Unit && PlayerControllerClient.Me.Unit.IsMonster)
            {
                if (_tellTime > 0)
                {
                    // Example: a 3 s flight and a 1 s tell time start a 1 s ring after a 2 s
                    // delay.
                    SetupTellRing(_tellTime, flightTime - _tellTime);
                }
                else
                {
                    _tellRing.gameObject.SetActive(false);
                }
            }
            else
            {
                _tellRing.gameObject.SetActive(false);
            }
        }

        // Exact comparison: only a _visibleTime of exactly zero picks the arc.
        if (_visibleTime.Equals(0f))
        {
            yield return TweenSpherically(flightTime);
        }
        else
        {
            yield return TweenOutOfOrbit(flightTime, delta);
        }

        Explode(null);
    }

    private IEnumerator TweenOutOfOrbit(float flightTime, Vector3 targetDelta)
    {
        // The rise climbs _slerpAmount and leans 5 units toward the target, with the shell facing
        // along that climb.
        Vector3 flyUpTarget = transform.position + Vector3.up * _slerpAmount + targetDelta.normalized * 5;
        Vector3 flyDelta = flyUpTarget - transform.position;
        transform.forward = flyDelta.normalized;
        yield return FastTween.Tween(transform.position, flyUpTarget, _visibleTime, (progress) =>
        {
            transform.position = progress;
        });
        // The reappearance point mirrors the rise: _slerpAmount above the target and 5 units back
        // toward the start.
        Vector3 flyDownStartPosition = _targetSyncVar + Vector3.up * _slerpAmount - targetDelta.normalized * 5;
        if (LifetimeParticleSystem != null)
        {
            LifetimeParticleSystem.Stop(true);
        }
        transform.position = flyDownStartPosition;
        // Renderers and particles are hidden between the two visible legs so the shell appears to
        // leave and re-enter the scene.
        var renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.enabled = false;
        }
        // Total time matches flightTime: a 4 s flight with _visibleTime 0.5 leaves 3 s hidden.
        yield return new WaitForSeconds(flightTime - _visibleTime * 2);
        foreach (var renderer in renderers)
        {
            renderer.enabled = true;
        }
        if (LifetimeParticleSystem != null)
        {
            LifetimeParticleSystem.Play(true);
        }
        flyDelta = _targetSyncVar - flyDownStartPosition;
        transform.forward = flyDelta;
        yield return FastTween.Tween(flyDownStartPosition, _targetSyncVar, _visibleTime, (progress) =>
        {
            transform.position = progress;
        });
    }

    private IEnumerator TweenSpherically(float flightTime)
    {
        Vector3 startPosition = transform.position;
        var target = _targetSyncVar;
        // Positions are made relative to a center below the midpoint so Slerp bends the path
        // upward; a larger _slerpAmount puts the center lower, narrowing the angle and flattening
        // the arc.
        var center = (startPosition + target) * 0.5f + Vector3.down * _slerpAmount;
        startPosition -= center;
        target -= center;

        // Progress runs from 0 to 1 over flightTime, and each step is mapped onto the arc by
        // ProjectileTweenProgress, which subclasses can override.
        yield return FastTween.Tween(0, 1, flightTime, progress =>
        {
            ProjectileTweenProgress(progress, startPosition, target, center);
        });
    }

    protected virtual void ProjectileTweenProgress(float progress, Vector3 startPosition, Vector3 target, Vector3 center)
    {
        // Overshoot past 1 is ignored so the shell stays at the target.
        if (progress > 1f)
        {
            return;
        }

        var next = Vector3.Slerp(startPosition, target, progress) + center;
        // A NaN position is skipped, leaving the shell where it was for that step.
        if (float.IsNaN(next.x) || float.IsNaN(next.y) || float.IsNaN(next.z))
        {
            Debug.LogWarningFormat("Encountered a Non-number while calculating Artillery Projectile tween position for unit {0}", Weapon.OwningBaseUnit);
            return;
        }

        transform.position = next;
        // Heading is skipped only on a server that is not also a client; it looks ahead by
        // NetworkDeltaTime in progress units and is left unchanged at progress 1.
        if (isClient || isServer == false)
        {
            var nextForward = Vector3.Slerp(startPosition, target, progress + WelrenexNetworkManager.NetworkDeltaTime) + center;
            if (progress < 1f)
                transform.forward = (nextForward - next).normalized;
        }
    }

    /// <summary>
    /// Applies the same per-step position and heading logic as ProjectileTweenProgress inside its
    /// own tween.
    /// </summary>
    protected virtual IEnumerator TweenProjectile(float flightTime, Vector3 startPosition, Vector3 target, Vector3 center)
    {
        yield return FastTween.Tween(0, 1, flightTime, progress =>
        {
            if (progress <= 1f)
                {
                    Vector3 next = Vector3.Slerp(startPosition, target, progress) + center;
                    if (float.IsNaN(next.x) || float.IsNaN(next.y) || float.IsNaN(next.z))
                    {
                        Debug.Log("Artillery NaN!!!");
                        return;
                    }
                    transform.position = next;
                    if (isClient || isServer == false)
                    {
                        Vector3 nextForward = Vector3.Slerp(startPosition, target, progress + WelrenexNetworkManager.NetworkDeltaTime) + center;
                        if (progress < 1)
                            transform.forward = (nextForward - next).normalized;

                    }
                }
        });
    }

    protected override void FireProjectile()
    {
        // Fire speed comes from the base weapon, while the minimum travel time and aim position
        // come from the artillery weapon.
        var artilleryWeapon = Weapon as ArtilleryProjectileWeapon;
        if (artilleryWeapon == null)
        {
            Debug.LogError("Artillery projectile spawned from non-artillery weapon!");
            Destroy(gameObject);
            return;
        }

        _wasFired = true;
        //Server side stuff
        Network_speedSyncVar = Weapon.FireSpeed;
        Network_minimumTimeOfTravel = artilleryWeapon.MinimumFireTimeOfTravel;
        Network_targetSyncVar = artilleryWeapon.AimPosition;
        StartCoroutine(ArtilleryMovement());
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();

        if (_tellRing != null)
        {
            // The ring was unparented in SetupTellRing, so destroying the shell does not remove
            // it.
            Destroy(_tellRing.gameObject);
        }
    }

    private void UNetVersion()
    {
    }

    public float Network_speedSyncVar
    {
        get { return _speedSyncVar; }
        // Bit 2 marks this field dirty; OnSerialize and OnDeserialize test the same bit.
        set { SetSyncVar(value, ref _speedSyncVar, 2u); }
    }

    public float Network_minimumTimeOfTravel
    {
        get { return _minimumTimeOfTravel; }
        set { SetSyncVar(value, ref _minimumTimeOfTravel, 4u); }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Base state is written first and read first in OnDeserialize, so both sides must keep the
        // same field order.
        var ortcBefore = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            writer.Write(_speedSyncVar);
            writer.Write(_minimumTimeOfTravel);
            return true;
        }
        // flag records whether the dirty mask has been written, so the mask appears once, before
        // the first changed field.
        bool flag = false;
        if ((base.syncVarDirtyBits & 2u) != 0)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }

            writer.Write(_speedSyncVar);
        }

        if ((base.syncVarDirtyBits & 4u) != 0)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }

            writer.Write(_minimumTimeOfTravel);
        }
        // The mask is still written when nothing is dirty, because OnDeserialize always reads one.
        if (!flag)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return flag || ortcBefore;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            _speedSyncVar = reader.ReadSingle();
            _minimumTimeOfTravel = reader.ReadSingle();
        }
        else
        {
            // Fields are read in the same bit order they were written.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                _speedSyncVar = reader.ReadSingle();
            }
            if ((num & 4) != 0)
            {
                _minimumTimeOfTravel = reader.ReadSingle();
            }
        }
    }
}
