/*
 * Drives a mountable vehicle unit. Player input is snapped to the walkable neighbour directions of
 * a grid graph, which is built for this unit's node size, erosion and collision mask. The
 * transform then moves by an accumulated velocity scaled by speed and freeze modifiers and the
 * network delta time. The server fetches the graph in OnStartServer, and player-owned units fetch
 * it on the client in FlagAsPlayerOwnedUnit; on the client, destroyed buildings queue enlarged
 * bounds that Update applies to the graph. Gunner attach and detach events toggle the gunner
 * model, the combined name label and the crediting of the gunner's damage to this unit. Chassis
 * rotation, wheel rotators and a tilt value that eases around 0.5 drive the visual model.
 */
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player;
using Assets.Scripts.Types;
using UnityEngine;

using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;

using Pathfinding;

using Beebyte.Obfuscator;
using Assets.Scripts.Abilities;

using UnityEngine.Networking;

using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(BaseNetworkedMountableUnit))]
[Skip]
public class Humvee : BaseUnit
{
    /// <summary>
    /// Multiplier on a destroyed building's box collider size that sets the region re-scanned in
    /// the graph; for example, a 2x2x2 collider yields 12x12x12 bounds.
    /// </summary>
    private const int BUILDING_GRAPH_COLLIDER_SCALE_FACTOR = 6;
    /// <summary>
    /// Graph nodes connect to all eight neighbours, so snapped movement can run straight or
    /// diagonal.
    /// </summary>
    public const NumNeighbours GRID_CONNECTIONS = NumNeighbours.Eight;
    
    [SerializeField]
    [Tooltip("The amount of time it takes to lerp from current rotation to target rotation")]
    [JsonProperty] private float _rotationLerpTime = .2f;
    [Tooltip("The node size this unit should build a graph from")]
    [SerializeField]
    [JsonProperty] private float _nodeSize = 1.1f;
    [SerializeField]
    [Tooltip("The number of erode iterations to preform on the graph")]
    [JsonProperty]
    private int _erodeIterations = 2;

    /// <summary>
    /// Added or subtracted once per SetTiltAnimationPercentage call; with 0.05, moving from 0.5 to
    /// 1 takes ten steps.
    /// </summary>
    [Tooltip("The tick per frame we apply to the tilt animation (between 0f - 1f)")]
    [JsonProperty] 
    [SerializeField]
    private float _tiltAnimationTickValue = .05f;
    /// <summary>
    /// Compared against the absolute Mathf.DeltaAngle, in degrees, between the current yaw and the
    /// target yaw.
    /// </summary>
    [Tooltip("The amount of absolute delta angle we should start activating tilt animation from")]
    [JsonProperty] 
    [SerializeField]
    private float _tiltAnimationThresholdDeltaAngle = 10f;
    [Tooltip("The amount of offset that should be applied to the Humvee's name canvas once the gunner unit entered it (aggregated name)")]
    [JsonProperty] 
    [SerializeField]
    private float _coopNameOffset = 75f;

    private HumveeModel _humveeModel;
    private HumveeGunner _attachedHumveeGunner;
    
    private GridGraph _graph;

    /// <summary>
    /// Tilt position fed to the tilter each frame, where 0.5 is level; positive steering deltas
    /// push it toward 1 and negative ones toward 0.
    /// </summary>
    private float _tiltAnimationPercentage;
    private bool _rotating = false;
    /// <summary>
    /// Distance covered in the last movement step; a positive value after the humvee has stopped
    /// lets the stop animation play once.
    /// </summary>
    private float _previousMovementDirectionMagnitude;
    private bool _moving;
    
    /// <summary>
    /// Bounds queued by destroyed buildings, consumed and cleared in UpdateGraphs.
    /// </summary>
    private readonly List<Bounds> _boundsToUpdateList = new List<Bounds>();

    public BaseNetworkedMountableUnit NetworkedMountableUnit { get; private set; }
    public Transform CannonTransform => _humveeModel.CannonTransform;
    public Transform LaserBeamFiringPoint => _humveeModel.LaserBeamFiringPoint;
    public Transform PlasmaCannonFiringPoint => _humveeModel.PlasmaCannonFiringPoint;
    public float NodeSize => _nodeSize;
    public int ErodeIterations => _erodeIterations;
    /// <summary>
    /// Collision bitmask of this object with the monster bits removed, passed as the mask for the
    /// graph lookup.
    /// </summary>
    public int LayerMask => CollisionUtil.GetCollisionBitmask(gameObject) & ~Masks.Monster;

    protected override void Awake()
    {
        base.Awake();

        NetworkedMountableUnit = GetComponent<BaseNetworkedMountableUnit>();
        // Removed again in ClearEvents.
        NetworkedMountableUnit.AttachedGunnerUnit += OnAttachedGunnerUnit;
        
        // The base model must be a HumveeModel; any other type makes this cast throw.
        _humveeModel = (HumveeModel) BaseUnitModel;
    }

    /// <summary>
    /// Shows the gunner model only while a gunner is attached; when a label exists, the
    /// second-player-required icon shows only without a gunner.
    /// </summary>
    private void SetHumveeGunner(bool isGunner)
    {
        _humveeModel.HumveeGunnerModel.gameObject.SetActive(isGunner);

        if (NameLabel)
        {
            SetupHumveeNameLabel(isGunner);
            NameLabel.SetSecondPlayerRequiredIconVisibility(!isGunner);
        }
    }

    /// <summary>
    /// With a gunner, the label shows the gunner's name on a line above the driver's and is raised
    /// by _coopNameOffset; without one, it shows the driver's name with no offset. If a gunner is
    /// requested but none is attached, the label is left unchanged.
    /// </summary>
    private void SetupHumveeNameLabel(bool isGunner)
    {
        var name = PlayerName;
        var additionalOffset = 0f;
        if (isGunner)
        {
            if (_attachedHumveeGunner == null)
            {
                Debug.LogWarning("AttachedHumveeGunner is null, cannot assign NameCanvas");
                return;
            }

            name = $"{_attachedHumveeGunner.PlayerName}\n{PlayerName}";
            additionalOffset = _coopNameOffset;
        }
        
        NameLabel.Setup(name, false, additionalOffset);
    }

    /// <summary>
    /// A null gunner means the seat was vacated. A second gunner, or one that is not a
    /// HumveeGunner, is rejected with an error and the current state is kept. On success the
    /// gunner's damage is credited to this unit, and the local owner gets a range indicator on the
    /// gunner.
    /// </summary>
    private void OnAttachedGunnerUnit(BaseGunnerUnit gunnerUnit)
    {
        if (gunnerUnit == null)
        {
            DeassignGunner();
            return;
        }

        if (_attachedHumveeGunner != null)
        {
            Debug.LogError("Already has an attached gunner. cannot assign another one");
            return;
        }

        var humveeGunner = gunnerUnit as HumveeGunner;
        if (humveeGunner == null)
        {
            Debug.LogError("The supplied BaseGunnerUnit is not of type HumveeGunner");
            return;
        }

        _attachedHumveeGunner = humveeGunner;
        _attachedHumveeGunner.DamageInflicted += AttachedHumveeGunnerOnDamageInflicted;
        SetHumveeGunner(true);

        if (IsMine)
        {
            _attachedHumveeGunner.gameObject.AddComponent<LocalPlayerRangeIndicator>();
        }
    }

    private void AttachedHumveeGunnerOnDamageInflicted(BaseAbility ability, float damageAmount, Damageable target)
    {
        // Damage is truncated to an integer, so 12.9 is registered as 12.
        RegisterDamageCausedByUnit(ability, (int) damageAmount, target);
    }

    /// <summary>
    /// Unsubscribing before clearing the reference stops the old gunner from crediting damage here.
    /// </summary>
    private void DeassignGunner()
    {
        if (_attachedHumveeGunner != null)
        {
            _attachedHumveeGunner.DamageInflicted -= AttachedHumveeGunnerOnDamageInflicted;
        }

        _attachedHumveeGunner = null;

        SetHumveeGunner(false);
    }

    /// <summary>
    /// With a movement direction and a non-empty graph, the node nearest the current position
    /// supplies its walkable neighbour directions. The one closest to the input becomes
    /// input.MovementAngle. short.MaxValue means no rotation and is kept when no neighbour lies
    /// within 90 degrees. Without a direction or graph, the input passes to the base unchanged.
    /// </summary>
    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        short movementAngle = short.MaxValue;
        if (input.MovementDirection == Vector3.zero || _graph == null || _graph.nodes.Length == 0)
        {
            base.HandleInput(input, isFirstExecution);
            return;
        }

        GridNode node;
        
        var nearestNodeInfo = _graph.GetNearestForce(transform.position, NNConstraint.Default);
        // If the nearest node is not a GridNode, the cast gives null and GetWalkableDirections
        // returns null, so no direction is chosen.
        node = nearestNodeInfo.node as GridNode;

        var walkableDirections = GetWalkableDirections(node);
        var direction = GetSelectedWalkableDirection(walkableDirections, input.MovementDirection);
            
        if (direction != Vector3.zero)
        {
            movementAngle = direction.AsShortAngle();
        }

        input.MovementAngle = movementAngle;
        
        base.HandleInput(input, isFirstExecution);
    }

    /// <summary>
    /// Rotation follows the snapped angle computed in HandleInput instead of the base behaviour.
    /// </summary>
    protected override void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution)
    {
        RotateVehicle(input.MovementAngle);
    }

    /// <summary>
    /// A zero direction stops the humvee. Otherwise the input is scaled by movement speed, the
    /// speed modifier and (1 - freeze) and added to Velocity, which accumulates until StopHumvee
    /// zeroes it. For example, speed 5, speed modifier 1 and freeze 0.2 add 4 units along the
    /// input.
    /// </summary>
    protected override void MovementLogic(PlayerInputCommandInput input)
    {
        if (input.MovementDirection == Vector3.zero)
        {
            StopHumvee();
            return;
        }
        
        _moving = true;

        var inputVelocity = input.MovementDirection;
        inputVelocity *= (CalculatedMovementSpeed 
                          * TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed)
                          * (1 - TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze)));
        
        Velocity += inputVelocity.ToVector2();
        var deltaPosition = Velocity.AsVector3();
        deltaPosition *= WelrenexNetworkManager.NetworkDeltaTime;
        transform.position += deltaPosition;
        _previousMovementDirectionMagnitude = deltaPosition.magnitude;
    }

    /// <summary>
    /// Rotates the vehicle chassis if there is a target rotation to set
    /// </summary>
    /// <param name="targetAngle"></param>
    private void RotateVehicle(short targetAngle)
    {
        // short.MaxValue is the no-target value set by HandleInput.
        if (targetAngle == short.MaxValue)
        {
            return;
        }

        var originalRotation = transform.rotation;
        var targetRotation = Quaternion.Euler(new Vector3(0, targetAngle, 0));
        // The Slerp fraction is frame time divided by _rotationLerpTime; at 60 fps and 0.2 s, each
        // call covers about 8% of the remaining angle.
        var newRotation = Quaternion.Slerp(originalRotation, targetRotation, Time.deltaTime / _rotationLerpTime);

        transform.rotation = newRotation;
        _humveeModel.WheelsRotatorController.SetRotators(true);
        
        // The delta is measured after this frame's rotation step, so the tilt flag drops once the
        // remaining turn falls under the threshold.
        SetHumveeTiltAnimation(transform.eulerAngles.y, targetAngle);
    }
    
    /// <summary>
    /// Returns unit vectors from the node to each walkable connected neighbour, or null when the
    /// node or its connections are missing.
    /// </summary>
    private List<Vector3> GetWalkableDirections(GridNode node)
    {
        if (node == null || node.connectedGridNodes == null)
        {
            return null;
        }

        var nodes = node.connectedGridNodes;

        var walkableDirections = new List<Vector3>();
        
        for (int i = 0; i < nodes.Length; i++)
        {
            if (!nodes[i].Walkable)
            {
                continue;
            }

            var position = ((Vector3) nodes[i].position - (Vector3) node.position).normalized;
            walkableDirections.Add(position);
        }

        return walkableDirections;
    }
    
    /// <summary>
    /// Picks the direction with the largest dot product against the input, keeping the first one on
    /// ties. For example, with input (1,0,0), neighbours (0.707,0,0.707) and (0,0,1) score 0.707
    /// and 0, so the diagonal wins. Null, an empty list or a best score below zero yields
    /// Vector3.zero.
    /// </summary>
    private Vector3 GetSelectedWalkableDirection(List<Vector3> walkableDirections, Vector3 movementDirection)
    {
        if (walkableDirections == null)
        {
            return Vector3.zero;
        }

        Vector3 bestDirection = Vector3.zero;
        var bestDirectionProduct = -1f;
        foreach (var direction in walkableDirections)
        {
            // for each direction available, compute which produces the least sharp angle between the
            // direction and input direction
            var dotProduct = Vector3.Dot(movementDirection, direction);
            if (dotProduct > bestDirectionProduct)
            {
                bestDirectionProduct = dotProduct;
                bestDirection = direction;
            }
        }

        if (bestDirectionProduct < 0)
        {
            // no walkable direction found that is in the same direction as the movement dir
            return Vector3.zero;
        }

        return bestDirection;
    }

    protected override void OnInternalDestroy()
    {
        base.OnInternalDestroy();
        
        ClearEvents();
    }
    
    /// <summary>
    /// Removes the subscriptions made by this unit. It is reached from destroy, network destroy and
    /// death on client or server, so it may run more than once, and C# event removal tolerates
    /// repeated calls.
    /// </summary>
    private void ClearEvents()
    {
        NetworkedMountableUnit.AttachedGunnerUnit -= OnAttachedGunnerUnit;
        Building.BuildingDestroyedOnClientGlobally -= OnBuildingDestroyedClientGlobally;
        
        if (_attachedHumveeGunner)
        {
            _attachedHumveeGunner.DamageInflicted -= AttachedHumveeGunnerOnDamageInflicted;
            _attachedHumveeGunner = null;
        }
    }

    /// <summary>
    /// On a non-client instance the component disables itself, so graph refresh, the stop animation
    /// and tilt run only on clients.
    /// </summary>
    void Update()
    {
        // only update in client
        if (!isClient)
        {
            enabled = false;
            return;
        }

        UpdateGraphs();
        TryPlayHumveeStopAnimation();
        
        TiltHumvee();
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // The camera looks ahead of the position along the current velocity.
        return OriginalCameraFollowDelta + transform.position + Velocity.AsVector3() * CameraFollowDistanceMultiplier;
    }

    protected override void OnStartClientWithLocalPlayerControllerAssigned()
    {
        base.OnStartClientWithLocalPlayerControllerAssigned();

        // Starts with the gunner model hidden and the label in single-driver form.
        SetHumveeGunner(false);
    }

    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();

        if (isServer)
        {
            // server graph is generated at OnStartServer
            return;
        }

        // else, generate the graph client side
        _graph = GetGraph();
        
        // Only client-side player-owned humvees listen for building destruction; the handler just
        // queues bounds for Update.
        Building.BuildingDestroyedOnClientGlobally += OnBuildingDestroyedClientGlobally;
    }

    /// <summary>
    /// Called when a remote non-local player moved his unit. We need to rotate the humvee appropirately according to
    /// client side states
    /// </summary>
    /// <param name="delta"></param>
    public override void RemoteUnitMovedOnClient(Vector3 delta)
    {
        // Remote humvees are only rotated and animated here, with their heading taken from the
        // movement delta; a zero delta stops them.
        if (delta == Vector3.zero)
        {
            StopHumvee();
            return;
        }

        _moving = true;
        _previousMovementDirectionMagnitude = delta.magnitude;
        RotateVehicle(delta.AsShortAngle());
    }

    protected override void UnitDiedOnClient()
    {
        base.UnitDiedOnClient();
        
        ClearEvents();
    }

    public override void OnNetworkDestroy()
    {   
        base.OnNetworkDestroy();
        
        ClearEvents();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        _graph = GetGraph();
    }

    protected override void UnitDiedOnServer()
    {
        base.UnitDiedOnServer();
        
        ClearEvents();
    }

    /// <summary>
    /// On clients, this first updates the pathfinding graphs and influence map over the active game
    /// bounds and flushes them so the graph is current. The influence map then returns a graph for
    /// this unit's node size, erosion, mask and eight-way connections.
    /// </summary>
    private GridGraph GetGraph()
    {
        if (isClient)
        {
            var boundsToUpdate = NetworkedSegmentManager.Instance.ActiveGameBounds;
            InfluenceMapManager.instance.SetupBounds(boundsToUpdate);
            AstarPath.active.UpdateGraphs(boundsToUpdate);
            AstarPath.active.FlushGraphUpdates();

            InfluenceMapManager.instance.Refresh(boundsToUpdate);
        }

        var layerMask = LayerMask;

        var graph = InfluenceMapManager.instance.GetGraph(_nodeSize, _erodeIterations, layerMask, GRID_CONNECTIONS);
        return graph;
    }

    private void OnBuildingDestroyedClientGlobally(Building building)
    {
        RefreshGraph(building);
    }

    /// <summary>
    /// Only queues the enlarged bounds around the collider centre; the graph is updated in
    /// UpdateGraphs on a later Update.
    /// </summary>
    private void RefreshGraph(Building building)
    {
        var boxCollider = building.GetComponent<BoxCollider>();
        // scale the size for a bigger bounds size
        var boundsToUpdate = new Bounds(building.transform.position + boxCollider.center, boxCollider.size * BUILDING_GRAPH_COLLIDER_SCALE_FACTOR);
        _boundsToUpdateList.Add(boundsToUpdate);
    }

    /// <summary>
    /// Applies all queued bounds in one batch, flushes, then refreshes the influence map over the
    /// same bounds before clearing the queue. While the graph is missing or empty, the queue is
    /// kept rather than dropped.
    /// </summary>
    private void UpdateGraphs()
    {
        // no graph available, or no bounds to update, early exit
        if (_graph == null || _graph.nodes.Length == 0 || _boundsToUpdateList.Count == 0)
        {
            return;
        }

        foreach (var bounds in _boundsToUpdateList)
        {
            AstarPath.active.UpdateGraphs(bounds);
        }

        AstarPath.active.FlushGraphUpdates();

        InfluenceMapManager.instance.Refresh(_boundsToUpdateList);
        
        _boundsToUpdateList.Clear();
    }

    /// <summary>
    /// Setup the Tilt animation
    /// if rotating in any direction, start / continue the playback of the tilt animation
    /// if not rotating at all, reset the value to it's origin level
    /// </summary>
    /// <param name="originalRotation"></param>
    /// <param name="targetAngle"></param>
    private void SetHumveeTiltAnimation(float originalRotation, float targetAngle)
    {
        // Signed shortest difference in degrees, within -180..180; for example, from 350 to 10 it
        // is +20.
        var deltaAngle = Mathf.DeltaAngle(originalRotation, targetAngle);

        // if the humvee is now rotating, and it's delta is higher than the threshold, start the tilt animation
        if (Mathf.Abs(deltaAngle) > _tiltAnimationThresholdDeltaAngle)
        {
            _rotating = true;
            // set and forget the current frame and delta value
            SetTiltAnimationPercentage(_rotating, deltaAngle);
            return;
        }

        _rotating = false;
    }

    /// <summary>
    /// Plays the stop animation once per stop. This needs _moving false, zero velocity and a
    /// positive last movement magnitude, and the magnitude is then reset.
    /// </summary>
    private void TryPlayHumveeStopAnimation()
    {
        // if the humvee is still moving, skip
        if (_moving)
        {
            return;
        }

        if (Velocity.magnitude <= 0 && _previousMovementDirectionMagnitude > 0)
        {
            _humveeModel.HumveeStopAnimationTiltController.Play(.5f);
            _previousMovementDirectionMagnitude = 0;
        }
    }

    /// <summary>
    /// Tilts the humvee by setting the animation percentage
    /// </summary>
    private void TiltHumvee()
    {
        // Runs every client frame; while not rotating, it eases the tilt back toward 0.5.
        SetTiltAnimationPercentage(_rotating);
        _humveeModel.TilerController.Tilt(_tiltAnimationPercentage);
    }

    /// <summary>
    /// Preform tilt animation percentage transitional proccess
    /// If we are not rotating, move the animation back to value 0.5f (the default stable position)
    /// If we are rotating, move towards both 0.0f and 1.0f according to the rotating delta angle
    /// </summary>
    /// <param name="isRotating"></param>
    /// <param name="deltaAngle"></param>
    private void SetTiltAnimationPercentage(bool isRotating, float deltaAngle = 0f)
    {
        if (!isRotating)
        {
            if (_tiltAnimationPercentage > 0.5f)
            {
                _tiltAnimationPercentage -= _tiltAnimationTickValue;
            }

            if (_tiltAnimationPercentage < 0.5f)
            {
                _tiltAnimationPercentage += _tiltAnimationTickValue;
            }
        }
        else if (isRotating && deltaAngle != 0f)
        {
            // With tick 0.05 starting from 0.5, ten calls with a positive delta reach 1.
            if (deltaAngle > 0 && _tiltAnimationPercentage < 1f)
            {
                _tiltAnimationPercentage += _tiltAnimationTickValue;
            }

            if (deltaAngle < 0 && _tiltAnimationPercentage > 0f)
            {
                _tiltAnimationPercentage -= _tiltAnimationTickValue;
            }
        }
    }

    /// <summary>
    /// Acts only on the first stop after movement. Zeroing Velocity here is what lets
    /// TryPlayHumveeStopAnimation fire.
    /// </summary>
    private void StopHumvee()
    {
        if (!_moving)
        {
            return;
        }
        
        _moving = false;
        _rotating = false;
        _humveeModel.WheelsRotatorController.SetRotators(false);
        Velocity = Vector2.zero;
    }
}
