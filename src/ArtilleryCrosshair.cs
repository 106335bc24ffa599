/*
 * Places and moves a ground-level aiming crosshair for a unit firing artillery projectiles.
 * SetActive puts it ahead of the owner on every activation. On the first activation it also
 * detaches the crosshair, stores the owner and weapon, subscribes to bounds changes and, for the
 * owning client, registers it in the static MyCrosshair. Move applies player input, clamps the
 * result to the wall bounds and the weapon's range, and refreshes the owner's travel-time label.
 * MoveToClosestMonster snaps it onto the nearest monster within range, and OnDestroy undoes the
 * subscription and the static registration.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

[NoNeedToSkip]
public class ArtilleryCrosshair : MonoBehaviour
{
    // managed privately
    private ArtilleryProjectileWeapon _weapon;

    private Bounds _worldBounds;
    private BaseUnit _owner;
    private bool _isInit;
    /// <summary>
    /// Every position clamped to the world bounds gets this fixed height, whatever the input height
    /// was.
    /// </summary>
    private const float Y_POSITION_OFFSET = 0.22f;
    private const int INITIAL_MOVEMENT_ANGLE = 90;
    /// <summary>
    /// A movement angle equal to this value makes Move return without moving.
    /// </summary>
    private const int NO_MOVEMENT_ANGLE = 32767;
    public static ArtilleryCrosshair MyCrosshair;

    [SerializeField]
    private GameObject _markerObject;

    [SerializeField]
    private Text _distanceText;

    [SerializeField]
    private float _movementSpeed = 10f;

    /// <summary>
    /// Travel time is distance over speed plus a fixed minimum: 20 units at speed 10 with a 0.5
    /// minimum gives 2.5 seconds.
    /// </summary>
    public static float GetProjectileTravelTime(Vector3 startPosition, Vector3 endPosition, float fireSpeed, float minimumFireTimeOfTravel)
    {
        return Vector3.Distance(endPosition, startPosition) / fireSpeed + minimumFireTimeOfTravel;        
    }

    public void SetActive(BaseUnit owner, bool isActive, ArtilleryProjectileWeapon weapon)
    {
        if (owner == null)
        {
            return;
        }

        if (!isActive)
        {
            gameObject.SetActive(false);
            return;
        }

        // Each activation resets the crosshair to three units ahead of the owner along world
        // forward, even when it is already initialised.
        transform.position = owner.transform.position + (Vector3.forward * 3f);
        gameObject.SetActive(true);

        // Later activations stop here, so the owner and weapon passed on those calls are not
        // stored.
        if (_isInit)
        {
            gameObject.SetActive(true);
            return;
        }

        _owner = owner;
        _weapon = weapon;
        // Only the owning client's crosshair shows its marker.
        _markerObject.SetActive(owner.IsMine);

        // Detached from its parent, with identity rotation and unit scale, so it moves in world
        // space independently of the owner.
        transform.SetParent(null);
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3Util.One;
        NetworkedSegmentManager.GameBoundsChanged += OnGameBoundsChanged;
        // Called once directly so the bounds are set and the position is clamped before any
        // bounds-change event fires.
        OnGameBoundsChanged(WallsController.instance.WallsBounds);
        
        if (owner.IsMine)
        {
            MyCrosshair = this;
            var worldUIController = GetComponentInChildren<WorldUIController>();
            if (worldUIController != null)
            {
                worldUIController.BindToLocalUnit(owner, true);
            }
        }

        _isInit = true;
    }

    private void OnGameBoundsChanged(Bounds bounds)
    {
        // The bounds are re-read from WallsController rather than taken from the argument, and the
        // current position is then put through Move's clamping against them.
        _worldBounds = WallsController.instance.WallsBounds;
        Move(new PlayerInputCommandInput { MovementAngle = INITIAL_MOVEMENT_ANGLE });
    }

    public void Move(PlayerInputCommandInput input)
    {
        if (_owner == null || input.MovementAngle == NO_MOVEMENT_ANGLE)
        {
            return;
        }

        // The step is direction times input magnitude times speed times network delta time. For
        // example, direction (1,0,0), magnitude 1, speed 10 and delta 0.1 give one unit along x.
        // The x and z values are then clamped to the wall bounds, and y is set to the fixed
        // offset.
        var newPosition = ClampPositionToWorldBounds(transform.position + (input.MovementDirection * input.ClientOnlyMovementMagnitude * _movementSpeed * WelrenexNetworkManager.NetworkDeltaTime));
        // With a positive range, the crosshair is also held within MaxDistance of the owner.
        // Shortening the vector scales its height as well: with the owner at the origin, range 20
        // and a new position of (30, 0.22, 0), the result is (20, about 0.147, 0).
        if (_weapon != null && _weapon.MaxDistance > 0)
        {
            var ownerToCrosshairVector = newPosition - _owner.transform.position;
            transform.position = _owner.transform.position + Vector3.ClampMagnitude(ownerToCrosshairVector, _weapon.MaxDistance);
        }
        else
        {
            transform.position = newPosition;
        }
        // Only the owner's own crosshair updates the label, formatted to two decimals, so 2.5
        // shows as "2.50s".
        if (_weapon != null && _owner.IsMine)
        {
            var timeOfProjectileTravel = CurrentProjectileTravelTime();
            _distanceText.text = string.Format("{0}s", timeOfProjectileTravel.ToString("N2"));
        }
    }

    /// <summary>
    /// _owner must already be set by SetActive. If there is no monster, the crosshair stays where
    /// it is.
    /// </summary>
    public void MoveToClosestMonster()
    {
        var closestMonster = MonsterSpawnManager.GetClosestMonster(_owner.transform.position);

        if (closestMonster == null)
        {
            return;
        }

        var closestMonsterPosition = closestMonster.transform.position;
        var toMonsterVector = closestMonsterPosition - _owner.transform.position;

        // Without a weapon there is no range limit and the crosshair lands exactly on the monster.
        // Out of range, it stops at MaxDistance along the same direction. Unlike Move, no bounds
        // clamp or fixed height is applied here.
        if (_weapon == null || toMonsterVector.magnitude <= _weapon.MaxDistance)
        {
            transform.position = _owner.transform.position + toMonsterVector;
        }
        else
        {
            transform.position = _owner.transform.position + (toMonsterVector.normalized * _weapon.MaxDistance);
        }
    }

    /// <summary>
    /// Needs both the owner and the weapon to have been set by SetActive.
    /// </summary>
    public float CurrentProjectileTravelTime()
    {
        return GetProjectileTravelTime(_owner.transform.position, transform.position, _weapon.FireSpeed, _weapon.MinimumFireTimeOfTravel);
    }

    public Vector3 ClampPositionToWorldBounds(Vector3 position)
    {
        return new Vector3(GetClampedAxis(position, 0), Y_POSITION_OFFSET, GetClampedAxis(position, 2));
    }

    // Helper method
    private float GetClampedAxis(Vector3 position, int axis)
    {
        // Axis index 0 is x and 2 is z; each is held between the stored wall bounds' min and max.
        return Mathf.Clamp(position[axis],
            _worldBounds.min[axis],
            _worldBounds.max[axis]);
    }

    private void OnDestroy()
    {
        NetworkedSegmentManager.GameBoundsChanged -= OnGameBoundsChanged;

        // Clears the static reference only while it still points at this instance, so a crosshair
        // that has since taken it over is kept.
        if (this == MyCrosshair)
        {
            MyCrosshair = null;
        }
    }
}
