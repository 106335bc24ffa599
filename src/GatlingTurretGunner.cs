/*
 * Is the gunner unit that mans a gatling turret. Once it is attached to a mountable unit that has
 * a GatlingTurret, it takes the firing point of its first registered hitscan weapon and hands it
 * to the turret, which then follows this unit's rotation. The unit never moves itself and ignores
 * rotation input until that link exists. On the server, the turret's death kills the gunner. On
 * clients, fire input spins the turret's barrel.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Weapons;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn), Beebyte.Obfuscator.Skip]
public class GatlingTurretGunner : BaseGunnerUnit
{
    private Transform _firingPoint;
    private GatlingTurret _attachedGatlingTurret;
    private BaseNetworkedGunner _baseNetworkedGunner;

    public GatlingTurret AttachedGatlingTurret
    {
        get { return _attachedGatlingTurret; }
    }

    public BaseNetworkedGunner BaseNetworkedGunner
    {
        get { return _baseNetworkedGunner; }
    }

    protected override void Awake()
    {
        base.Awake();
        _baseNetworkedGunner = GetComponent<BaseNetworkedGunner>();
    }

    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        base.HandleInput(input, isFirstExecution);
        if (isClient)
        {
            // Fires the barrel spin only on a first execution of an input that holds Fire1, and
            // only on clients once the turret is linked.
            if (isFirstExecution && _attachedGatlingTurret != null && input.IsFire1)
            {
                _attachedGatlingTurret.TryActivateTurretAnimation();
            }
        }
    }

    protected override void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution)
    {
        // Until InitWeapon links a turret, rotation input is dropped.
        if (_attachedGatlingTurret == null)
        {
            return;
        }
        base.HandleInputRotation(input, isFirstExecution);
    }

    /// <summary>
    /// Left empty so the gunner stays in place on the turret.
    /// </summary>
    protected override void Move(PlayerInputCommandInput input)
    {
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // The camera target leans from the gunner's position toward the input direction, scaled by
        // the follow multiplier, plus the base camera offset.
        return transform.position + input.MovementDirection * CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
    }

    public override void AttachToMountableUnit(BaseNetworkedMountableUnit mountableUnit)
    {
        base.AttachToMountableUnit(mountableUnit);
        // NetworkedMountableUnit is checked after the base call, and a null value is logged before
        // giving up.
        if (NetworkedMountableUnit == null)
        {
            Debug.LogError("No mountable unit attached");
            return;
        }
        var gatlingTurret = NetworkedMountableUnit.GetComponent<GatlingTurret>();
        if (gatlingTurret == null)
        {
            return;
        }

        InitWeapon(gatlingTurret);
    }

    private void InitWeapon(GatlingTurret attachedGatlingTurret)
    {
        AbilityRegisteredHandler((ability, i) =>
        {
            // Only the first hitscan weapon is used. Once _firingPoint is set, later registrations
            // return early.
            if (_firingPoint != null)
            {
                return;
            }

            var hitscanWeapon = ability as HitscanWeapon;
            if (hitscanWeapon == null)
            {
                return;
            }

            _firingPoint = hitscanWeapon.FiringPoint;
            _attachedGatlingTurret = attachedGatlingTurret;
            _attachedGatlingTurret.InitGatlingTurret(_firingPoint);
            // The death link is made only on the server, where the gunner is killed whenever the
            // turret dies.
            if (isServer)
            {
                _attachedGatlingTurret.Damageable.Died += OnAttachedGatlingTurretDied;
            }
        });
    }

    private void OnAttachedGatlingTurretDied(Damageable damageable)
    {
        Damageable.Kill(false);
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();

        // Unity's implicit bool check is false both for null and for a destroyed turret, so the
        // unsubscription is skipped in either case.
        if (_attachedGatlingTurret)
        {
            _attachedGatlingTurret.Damageable.Died -= OnAttachedGatlingTurretDied;
        }
    }

    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();
        // The leave button is shown only for non-bot controllers and only when the button
        // singleton exists.
        if (!PlayerController.ServerController.IsBot && MonoSingleton<MountableUnitButton>.instance)
        {
            MonoSingleton<MountableUnitButton>.instance.Show(MountableUnitType.GatlingTurret, MountableUnitButtonType.Leave);
        }
    }
}
