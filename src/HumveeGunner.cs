/*
 * Runs the gunner seat of a humvee. The unit never moves by input, and its yaw is copied onto the
 * attached humvee's cannon for local input and for remote rotation updates. Attaching to a
 * mountable unit that carries a Humvee stores it, rebinds abilities to this gunner and moves the
 * weapon firing points onto the humvee; on the server the gunner also dies with the humvee. Input
 * is ignored until a humvee is attached, and network destroy removes the death subscription and
 * the relocated firing points.
 */
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;

using Beebyte.Obfuscator;
using Assets.Scripts.Abilities;

using UnityEngine.Networking;

using Newtonsoft.Json;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units.Network;
using UnityEngine.Networking.NetworkSystem;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class HumveeGunner : BaseGunnerUnit
{
    private Transform _laserBeamFiringPoint;
    private Transform _plasmaCannonFiringPoint;
    private Humvee _attachedHumvee;
    private BaseNetworkedGunner _baseNetworkedGunner;

    public Humvee AttachedHumvee => _attachedHumvee;
    public BaseNetworkedGunner BaseNetworkedGunner => _baseNetworkedGunner;

    protected override void Awake()
    {
        base.Awake();
        
        _baseNetworkedGunner = GetComponent<BaseNetworkedGunner>();
    }
    
    /// <summary>
    /// When a remote player rotates it's humvee gunner, it should also rotate accordingly
    /// </summary>
    /// <param name="rotation"></param>
    public override void RemoteUnitRotatedOnClient(float rotation)
    {
        base.RemoteUnitRotatedOnClient(rotation);
        
        RotateCannon(rotation);
    }

    public override void AttachToMountableUnit(BaseNetworkedMountableUnit mountableUnit)
    {
        base.AttachToMountableUnit(mountableUnit);

        // The base call is expected to set NetworkedMountableUnit; without it nothing else is
        // attached.
        if (NetworkedMountableUnit == null)
        {
            Debug.LogError("No mountable unit attached");
            return;
        }

        // A mountable unit without a Humvee component is skipped quietly, leaving the abilities
        // unbound.
        var humVeeTransform = NetworkedMountableUnit.GetComponent<Humvee>();
        if (humVeeTransform == null)
        {
            return;
        }

        _attachedHumvee = humVeeTransform;
        InitAbilities();

        if (isServer)
        {
            // Only on the server: the gunner is killed when its Humvee dies; ClearUnit removes the
            // handler.
            _attachedHumvee.Damageable.Died += OnAttachedHumveeDied;

        }
    }

    /// <summary>
    /// Kills this gunner's own Damageable when the humvee's Damageable dies.
    /// </summary>
    private void OnAttachedHumveeDied(Damageable damageable)
    {
        Damageable.Kill(false);
    }

    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();

        // The leave button is shown only for non-bot controllers and only when the button
        // singleton exists.
        if (!PlayerController.ServerController.IsBot && MonoSingleton<MountableUnitButton>.instance)
        {
            MonoSingleton<MountableUnitButton>.instance.Show(MountableUnitType.Humvee, MountableUnitButtonType.Leave);
        }
    }

    private void InitAbilities()
    {
        // For each ability passed to this callback, ownership and network identity move to this
        // gunner. The laser firing point is reparented to the humvee and a stabilizer tracks the
        // humvee's laser point. The rocket barrage firing point is snapped onto the humvee's
        // plasma cannon point with zero local offset and rotation.
        AbilityRegisteredHandler((ability, i) =>
        {
            ability.OverrideOwner(this, false);
            ability.OverrideOwningNetworkIdentity(GetComponent<NetworkIdentity>());

            var laserWeapon = ability as LaserWeapon;
            if (laserWeapon != null)
            {
                _laserBeamFiringPoint = laserWeapon.FiringPoint;
                _laserBeamFiringPoint.transform.SetParent(_attachedHumvee.transform);
                var weaponVisualStabilizer = laserWeapon.gameObject.AddComponent<WeaponVisualStabilizer>();
                weaponVisualStabilizer.Setup(_attachedHumvee.LaserBeamFiringPoint);
                return;
            }

            var plasmaCannonWeapon = ability as RocketBarrageProjectileWeapon;
            if (plasmaCannonWeapon != null)
            {
                _plasmaCannonFiringPoint = plasmaCannonWeapon.FiringPoint;
                _plasmaCannonFiringPoint.transform.SetParent(_attachedHumvee.PlasmaCannonFiringPoint);
                _plasmaCannonFiringPoint.transform.localPosition = Vector3.zero;
                _plasmaCannonFiringPoint.transform.localRotation = Quaternion.identity;
            }
        });
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();

        ClearUnit();
    }

    /// <summary>
    /// The firing points were reparented onto the humvee, so they are destroyed explicitly here.
    /// </summary>
    private void ClearUnit()
    {
        if (_attachedHumvee)
        {
            _attachedHumvee.Damageable.Died -= OnAttachedHumveeDied;
        }

        if (_laserBeamFiringPoint)
        {
            Destroy(_laserBeamFiringPoint.gameObject);
        }

        if (_plasmaCannonFiringPoint)
        {
            Destroy(_plasmaCannonFiringPoint.gameObject);
        }
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // The camera looks ahead along the gunner's facing rather than its velocity.
        return transform.position + transform.forward * CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
    }

    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        if (_attachedHumvee == null)
        {
            return;
        }
        base.HandleInput(input, isFirstExecution);
    }

    protected override void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution)
    {
        if (_attachedHumvee == null)
        {
            return;
        }
        base.HandleInputRotation(input, isFirstExecution);
        
        // After the base applies the rotation, the resulting yaw is copied to the cannon.
        RotateCannon(transform.eulerAngles.y);
    }

    protected override void Move(PlayerInputCommandInput input)
    {
        // Base movement is replaced with nothing, so input never moves the gunner.
        return;
    }

    private void RotateCannon(float rotation)
    {
        if (_attachedHumvee == null)
        {
            return;
        }
            
        // Sets only world yaw; the cannon's pitch and roll are forced to zero.
        _attachedHumvee.CannonTransform.eulerAngles = new Vector3(0.0f, rotation, 0.0f);
    }
}
