/*
 * Runs a unit's influence map on the server. Start waits until the unit has a player controller
 * and registered abilities, then Init builds a collision layer mask, asks the manager for a map
 * and enables the component. While enabled, FixedUpdate rebuilds one mask application per
 * directive at each update interval, and after a map scan the map applies that array at most once
 * per frame. A full reset from the manager removes the pathing components and the map, then builds
 * them again. Gizmos draw either one mask or the final map.
 */
using Beebyte.Obfuscator;

using UnityEngine;

using Pathfinding;

using Assets.Scripts.Player;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Assets.Scripts.Player.Controller;
using Utils;

[NoNeedToSkip]
public class InfluenceMapDirectives : MonoBehaviour {
    /// <summary>
    /// When left empty, Start fills this from a BaseUnit on the same object.
    /// </summary>
    [Tooltip("Base Unit. Defaults to the same GameObject if not set")]
    [SerializeField]
    private BaseUnit _unit;

    /// <summary>
    /// When false, Init still applies bot parameters but returns before any map is made, and
    /// OnDestroy does nothing.
    /// </summary>
    [Tooltip("Should be turned off when no influence map is needed")]
    [SerializeField]
    private bool _createInfluenceMap = true;
    /// <summary>
    /// When true, Init runs only for bot controllers, the update interval comes from bot
    /// parameters, a Seeker and FunnelModifier are added, and monster units leave MonsterPassable
    /// layers out of their map's mask.
    /// </summary>
    [Tooltip("Should be false on non-player AIs (like minions)")]
    [SerializeField]
    private bool _isAiPlayer = true;
    /// <summary>
    /// Directive i produces entry i of _influenceMasks on every rebuild.
    /// </summary>
    [Tooltip("Masks needed for the graph")]
    [SerializeField]
    private InfluenceMaskDirective[] _influenceMaskDirectives;
    [Tooltip("Graph's node size")]
    [Range(0.5f, 4f)]
    [SerializeField]
    private float _nodeSize = 1;
    [Tooltip("How many erosion iteration to apply on the graph")]
    [Range(0, 3)]
    [SerializeField]
    private int _erodeIterations = 2;

    /// <summary>
    /// Starts at 0, so the first FixedUpdate after enabling rebuilds at once.
    /// </summary>
    private float _nextUpdateTime;
    /// <summary>
    /// Seconds between mask rebuilds; AI players replace it with their bot Reaction value.
    /// </summary>
    private float _updateInterval = .1f;
    [Tooltip("Debug Final Map")]
    [SerializeField]
    private bool _debugAll;
    /// <summary>
    /// A negative or out-of-range index turns off single-mask drawing.
    /// </summary>
    [Tooltip("Debug Mask with Directive Index")]
    [SerializeField]
    private int _debugIndex = -1;
    /// <summary>
    /// Frame of the last ApplyMasks call, so that several scans in one frame apply the masks once.
    /// </summary>
    private int _lastFrameScan;
    private BaseWeapon _baseWeapon;
    /// <summary>
    /// Drawn once per Init from 0 to 1023, because the integer Random.Range excludes its maximum,
    /// so every rebuild of the noise mask uses the same seed.
    /// </summary>
    private int _seed;

    /// <summary>
    /// Allocated in InitMaps with one slot per directive; slots stay null until UpdateMasks fills
    /// them.
    /// </summary>
    private InfluenceMapApplication[] _influenceMasks;

    public AstarInfluenceMap InfluenceMap {
        get;
        private set;
    }
    public Seeker PathSeeker {
        get;
        private set;
    }

    /// <summary>
    /// The object's collision bitmask without non-blocking objects and ground triggers; it feeds
    /// the map and the Unwalkable graph.
    /// </summary>
    public int LayerMask {
        get;
        private set;
    }
    public float NodeSize {
        get {
            return _nodeSize;
        }
    }
    public InfluenceMaskDirective[] Directives {
        get {
            return _influenceMaskDirectives;
        }
    }
    public int ErodeIterations {
        get {
            return _erodeIterations;
        }
    }

    /// <summary>
    /// The component starts disabled so FixedUpdate cannot run before Init. With no controller yet
    /// it waits for one; with abilities already synced it runs Init now; otherwise it waits for the
    /// abilities event.
    /// </summary>
    private void Start() {
        enabled = false;
        if (_unit == null) {
            _unit = GetComponent<BaseUnit>();
        }
        if (_unit.PlayerController == null) {
            _unit.PlayerControllerAssigned += OnPlayerControllerAssigned;
        }
        else if (_unit.AreAbilitiesSynced()) {
            Init();
        }
        else {
            _unit.AllAbilitiesRegistered += UnitOnAllAbilitiesRegistered;
        }
    }

    private void UnitOnAllAbilitiesRegistered() {
        Init();
    }

    /// <summary>
    /// The handler removes itself and then waits for the abilities event, so Init runs only once
    /// that event fires.
    /// </summary>
    private void OnPlayerControllerAssigned(BasePlayerController obj) {
        _unit.PlayerControllerAssigned -= OnPlayerControllerAssigned;
        _unit.AllAbilitiesRegistered += UnitOnAllAbilitiesRegistered;
    }

    public void Init() {
        // && binds tighter than ||, so this returns either for an AI player whose controller is
        // not a bot, or on any client.
        if (_isAiPlayer && !_unit.PlayerController.ServerController.IsBot || !WelrenexNetworkManager.IsServer)
            return;

        // Runs before the map check, so the bot interval is set even when no map is made.
        if (_isAiPlayer)
            SetAITypeParameters();

        if (!_createInfluenceMap)
            return;

        // A null weapon makes every weapon-based directive end the rebuild with a warning.
        _baseWeapon = GetComponentInChildren<BaseWeapon>();
        _seed = Random.Range(0, 1024);

        LayerMask = CollisionUtil.GetCollisionBitmask(gameObject);
        LayerMask &= ~Masks.NonBlockingObjects;
        LayerMask &= ~Masks.GroundTriggers;

        // The maps are built before enabling, so FixedUpdate finds the map and the mask array in
        // place.
        InitMaps();
        enabled = true;
    }

    private void SetAITypeParameters() {
        // The Reaction value for this unit type and arena becomes the rebuild interval.
        _updateInterval = AiTools.GetBotParameters(_unit.Type, _unit.PlayerController.ServerController.PlayerArena).Reaction;
    }

    /// <summary>
    /// Also called by OnFullReset after OnDestroy has unsubscribed, so FullReset keeps a single
    /// subscription.
    /// </summary>
    private void InitMaps() {
        if (_isAiPlayer) {
            PathSeeker = gameObject.AddComponent<Seeker>();
            gameObject.AddComponent(typeof(FunnelModifier));
        }
        InfluenceMapManager.instance.FullReset += OnFullReset;
        var layerMask = LayerMask;
        // Only this map's mask is changed; LayerMask itself keeps MonsterPassable for the
        // Unwalkable graph.
        if (_unit.IsMonster && _isAiPlayer)
            layerMask &= ~Masks.MonsterPassable;
        // With node size 1 and an object named Bot, the map is named "InfMap-1-Bot".
        InfluenceMap = InfluenceMapManager.instance.GetNewInfluenceMap(NodeSize,
            ErodeIterations, layerMask, "InfMap-" + NodeSize + "-" + name
        );
        // Registers the unit's own transform with influence 500; the final-map gizmo divides
        // values by the same 500.
        InfluenceMap.RegisterInfluencer(transform, 500f);
        InfluenceMap.PostInfluenceMapScan += OnPostInfluenceMapScan;
        // A new array each time, so after a reset the old applications are dropped until the next
        // rebuild.
        _influenceMasks = new InfluenceMapApplication[_influenceMaskDirectives.Length];
    }

    void FixedUpdate() {
        // A client switches the component off for good rather than checking every step.
        if (!WelrenexNetworkManager.IsServer) {
            enabled = false;
            return;
        }
        if (_nextUpdateTime > Time.fixedTime)
            return;
        UpdateMasks();
        // The next time is counted from now: with a 0.1 interval at fixed time 3.0, the next
        // rebuild is at or after 3.1.
        _nextUpdateTime = Time.fixedTime + _updateInterval;
    }

    /// <summary>
    /// Removes the pathing components and the map, then InitMaps recreates them and subscribes
    /// again; CancelInvoke stops any calls scheduled with Invoke on this behaviour.
    /// </summary>
    private void OnFullReset() {
        if (PathSeeker != null) {
            Destroy(PathSeeker);
        }
        var funnelModifier = GetComponent<FunnelModifier>();
        if (funnelModifier != null) {
            Destroy(funnelModifier);
        }
        CancelInvoke();
        OnDestroy();
        InitMaps();
    }

    /// <summary>
    /// Both Unity and OnFullReset call this. The Unity null test also covers a destroyed map, and
    /// the scan handler is removed before the map's object is destroyed.
    /// </summary>
    private void OnDestroy() {
        if (!_createInfluenceMap)
            return;

        if (!InfluenceMap || !InfluenceMap.gameObject)
            return;

        InfluenceMap.PostInfluenceMapScan -= OnPostInfluenceMapScan;
        Destroy(InfluenceMap.gameObject);

        // The manager may be gone already at teardown, so the unsubscribe is skipped then.
        if (InfluenceMapManager.instance != null) {
            InfluenceMapManager.instance.FullReset -= OnFullReset; 
        }
    }

    /// <summary>
    /// Passes the current applications, including any null slots, to the map after each scan.
    /// </summary>
    private void OnPostInfluenceMapScan() {
        if (Time.frameCount == _lastFrameScan)
            return;

        InfluenceMap.ApplyMasks(_influenceMasks);
        _lastFrameScan = Time.frameCount;
    }

    /// <summary>
    /// Searches from the last directive, so when several share a mask type only the last one
    /// changes; the new value reaches the map at the next UpdateMasks.
    /// </summary>
    public void UpdateMultiplier(MaskType maskType, float multiplier) {
        for (var i = _influenceMaskDirectives.Length - 1; i >= 0; i--) {
            if (_influenceMaskDirectives[i].MaskType != maskType)
                continue;
            if (_influenceMaskDirectives[i].Multiplier != multiplier) {
                _influenceMaskDirectives[i].Multiplier = multiplier;
            }
            break;
        }
    }

    /// <summary>
    /// Uses the same backward search as UpdateMultiplier and returns 0 when no directive has the
    /// type.
    /// </summary>
    public float GetMultiplier(MaskType maskType) {
        for (var i = _influenceMaskDirectives.Length - 1; i >= 0; i--) {
            if (_influenceMaskDirectives[i].MaskType != maskType)
                continue;
            return _influenceMaskDirectives[i].Multiplier;
        }
        return 0;
    }

    /// <summary>
    /// Builds a fresh application for every directive from the mask manager. A weapon-based type
    /// with no weapon logs and returns, so that slot and all later ones keep their previous value
    /// or null.
    /// </summary>
    private void UpdateMasks() {
        // The size handed to the ground army units range mask.
        const float groundUnitSize = 2f;

        for (var i = 0; i < _influenceMaskDirectives.Length; i++) {
            switch (_influenceMaskDirectives[i].MaskType) {
                case MaskType.Range:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    // Uses the unit's own map graph and the weapon's bot ability range.
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetRangeMask(
                        InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence,
                        BotUtil.GetBotAbilityRange(_baseWeapon)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.RangeReversed:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetRangeReversedMask(
                        InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence,
                        BotUtil.GetBotAbilityRange(_baseWeapon)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.AerialRange:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetAerialRangeMask(
                        InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence,
                        BotUtil.GetBotAbilityRange(_baseWeapon)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.AerialRangeReversed:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetAerialRangeReversedMask(
                        InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence,
                        BotUtil.GetBotAbilityRange(_baseWeapon)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.LineOfFire:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    // Uses a separate graph whose obstacles are only AllBuildings, with four
                    // neighbours, and converts the range to nodes: a range of 7.5 with node size 2
                    // gives CeilToInt(3.75) = 4.
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetLineOfFireMask(
                        InfluenceMapManager.instance.GetGraph(NodeSize, ErodeIterations,
                        Masks.AllBuildings, NumNeighbours.Four),
                        _influenceMaskDirectives[i].OptimalInfluence,
                        Mathf.CeilToInt(BotUtil.GetBotAbilityRange(_baseWeapon) / NodeSize)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.Noise:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetNoiseMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence, _seed), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.ArmyUnitsPosition:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetArmyUnitsPositionMask(
                            InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.HealthBuildingsPosition:
                    // The multiplier grows with missing health: multiplier 2 with LifeRatio 0.25
                    // gives 1.5, and full health gives 0.
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetHealthBuildingsPositionMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier * (1f - _unit.Damageable.LifeRatio));
                    break;
                case MaskType.DefensePointPosition:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetDefensePointPositionMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.CapturePointPosition:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetCapturePointPositionMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.Unwalkable:
                    // Built on a four-neighbour graph using LayerMask, without the monster
                    // MonsterPassable change made for the map.
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetUnwalkableMask(
                        InfluenceMapManager.instance.GetGraph(NodeSize,
                            ErodeIterations, LayerMask, NumNeighbours.Four), _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.ArmyGroundUnitsRange:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetGroundArmyUnitsRangeMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence, groundUnitSize), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.MonsterPositions:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetMonsterPositionMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.MonsterPositionsOffsetByHp:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetMonsterPositionOffsetByHpMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.HumveePositions:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetHumveePositionMask(
                        InfluenceMap.Graph, _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.RangeOffsetByHpAndX:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    _influenceMasks[i] =new InfluenceMapApplication( InfluenceMaskManager.instance.GetRangeOffsetByHpAndXMask(InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence, BotUtil.GetBotAbilityRange(_baseWeapon)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.AerialRangeOffsetByHpAndX:
                    if (_baseWeapon == null) {
                        Debug.LogWarning("Couldn't find any weapon on unit", this);
                        return;
                    }
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetAerialRangeOffsetByHpAndXMask(InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence, BotUtil.GetBotAbilityRange(_baseWeapon)), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                case MaskType.DistanceOnXAxis:
                    _influenceMasks[i] = new InfluenceMapApplication(InfluenceMaskManager.instance.GetDistanceOnXAxisMask(InfluenceMap.Graph,
                        _influenceMaskDirectives[i].OptimalInfluence), _influenceMaskDirectives[i].ApplicationType,
                        _influenceMaskDirectives[i].Multiplier);
                    break;
                default:
                    // Throwing stops the rebuild, so later slots keep their previous applications.
                    throw new System.ArgumentException(
                        string.Format("Mask type {0} unknown", _influenceMaskDirectives[i].MaskType));
            }
        }
    }

    public void OnDrawGizmos() {
        // && binds tighter than ||, so this returns before InitMaps has run, or in single-mask
        // mode when the index is out of range.
        if (_influenceMasks == null || !_debugAll && (_debugIndex < 0 || _debugIndex >= _influenceMasks.Length)) {
            return;
        }
        int maxLength = 0;
        AstarInfluenceMap map = null;
        AstarInfluenceMask mask = null;
        if (!_debugAll) {
            mask = _influenceMasks[_debugIndex].Mask;
            if(mask == null)
                return;
            // The loop limit for single-mask mode comes from the mask's own dimensions.
            maxLength = mask.Depth * mask.Width;
        } else {
            map = InfluenceMap;
            maxLength = map.Graph.Depth * map.Graph.Width;
        }

        // Cubes are one node wide; only their height changes per tile.
        Vector3 cubeSize = Vector3.one * InfluenceMap.Graph.nodeSize;
        for (var i = 0; i < maxLength; i++) {
            float value;
            if (!_debugAll) {
                // The mask indexer returns 0 for tiles outside its read set, and the check below
                // skips those tiles.
                value = mask[i];
            }
            else {
                value = map.GetTileInfluence(i);
            }

            if (value <= 0) {
                continue;
            }
            
            // The node with the same index as the mask tile, taken from the map's graph.
            var node = InfluenceMap.Graph.nodes[i];
            var position = (Vector3)node.position;
            // Final map values are divided by 500, then all values are scaled by 200. A final
            // value of 1.25 gives 0.5, a cube 2 tall, raised by 1 so it sits on the node.
            var influence = value / (_debugAll ? 500f : 1);
            influence *= 200;
            cubeSize.y = 4 * influence;
            position.y += cubeSize.y / 2;
            Gizmos.color = new Color(0, 1, 1, influence / 2 + 50);
            Gizmos.DrawWireCube(position, cubeSize);
        }
        // Marks the highest-influence node with a yellow cube 6 tall, in both drawing modes.
        var bestNode = InfluenceMap.GetNodeWithHighestInfluence();
        if (bestNode == null)
            return;
        var bestPosition = (Vector3)bestNode.position;
        cubeSize.y = 6f;
        bestPosition.y += cubeSize.y / 2;
        Gizmos.color = new Color(1, 1, 0, 1f);
        Gizmos.DrawWireCube(bestPosition, cubeSize);
    }
}
