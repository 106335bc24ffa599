/*
 * Runs a single defense-point building. The server detects its death and tells every client, and
 * clients turn damage into staged destruction animations and effects. A death counts only while
 * the game is running with monsters alive; it raises ServerDestroyed and sends
 * RpcDestroyDefensePoint. Each client then records the position, raises ClientDestroyed and plays
 * the final trigger after a delay. The latest started point is exposed through the static
 * Instance.
 */
using System.Collections;

using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;

using UnityEngine;
using UnityEngine.Networking;

using Action = System.Action;

[RequireComponent(typeof(Damageable), typeof(NetworkedDamageable), typeof(Building))]
public class DefensePoint : NetworkBehaviour
{
    #region Events

    public static event System.Action<DefensePoint> ClientDestroyed;

    public static event Action ClientInstantiated;

    public static event Action ServerDestroyed;

    public static event Action DestructionAnimationComplete;

    public event Action Destroyed;

    #endregion
    #region Property Accessors

    public Building Building
        { get { return _building; } }

    public Damageable Damageable
        { get { return _building != null ? _building.Damageable : null; } }

    public float DestroySpectateDuration
        { get { return _destroySpectateDuration; } }

    public PlayerNetworkViewArea NetworkViewArea
        { get { return _networkViewArea; } }

    /// <summary>
    /// Set in both OnStartServer and OnStartClient, and on a host both set it. A client that starts
    /// with the point already dead leaves it unset.
    /// </summary>
    public static DefensePoint Instance { get; private set; }

    #endregion
    #region Public Members

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Only the server listens for Died; clients learn of destruction through the RPC.
        _building.Damageable.Died += OnServerBuildingDestroyed;

        Instance = this;
    }

    #endregion
    #region Server

    [Server]
    private void OnServerBuildingDestroyed(Damageable building)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void DefensePoint::OnServerBuildingDestroyed(Damageable)' called on client");
            return;
        }

        // A death outside the Running state, or with no monsters left alive, is ignored: no event
        // is raised and clients never play the destruction.
        if (Assets.Scripts.StateMachine.CobraStateMachine.Instance.GameState != Assets.Scripts.Types.GameStateType.Running ||
            MonsterSpawnManager.Instance.CountAliveMonsters() == 0)
        {
            return;
        }

        ServerDestroyed.SafeInvoke();

        CallRpcDestroyDefensePoint();
    }

    #endregion Server
    #region Local Player

    public override void OnStartClient()
    {
        base.OnStartClient();

        // A client joining after the point died jumps straight to the final trigger. It skips
        // registration and subscriptions, since damage and spawn handling no longer apply.
        if (!_building.Damageable.IsAlive)
        {
            SetAnimatorTrigger(DEFENSE_POINT_ANIMATION_TRIGGERS[DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1]);
            return;
        }


        Instance = this;
        ClientInstantiated.SafeInvoke();

        // Damage drives the hit effect and staged animation, and LocalUnitSpawned recolors the
        // world indicator when the local player gets a unit.
        _building.Damageable.Damaged += OnClientBuildingDamaged;
        PlayerControllerClient.LocalUnitSpawned += OnUnitSpawned;
    }

    #endregion Local Player
    #region Client

    [ClientRpc(channel = 4)]
    private void RpcDestroyDefensePoint()
    {
        // Kept in a static so it stays readable after this object is destroyed.
        LastDefensePointDestroyedPosition = _building.transform.position;

        ClientDestroyed.SafeInvoke(this);

        // The last trigger is reserved for full destruction. It is set after _slowMotionDelay
        // seconds, and DestructionAnimationComplete is raised right after.
        StartCoroutine(SetDelayedAnimationTrigger(DEFENSE_POINT_ANIMATION_TRIGGERS[DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1], _slowMotionDelay));
    }

    [Client]
    private void OnClientBuildingDamaged(Damageable buildingDamageable)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::OnClientBuildingDamaged(Damageable)' called on server");
            return;
        }

        _hitParticleSystem.Play();

        // Maps lost life onto the first four triggers using a factor of 4 (five triggers).
        // LifeRatio 0.9 gives ceil(0.4) - 1 = 0, 0.6 gives ceil(1.6) - 1 = 1, and 0 gives ceil(4)
        // - 1 = 3. The fifth trigger is left for the RPC.
        var targetStateIndex = Mathf.CeilToInt((1.0f - buildingDamageable.LifeRatio) * (DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1)) - 1;

        var targetTrigger = DEFENSE_POINT_ANIMATION_TRIGGERS[targetStateIndex];

        if (string.IsNullOrEmpty(targetTrigger))
        {
            Debug.LogErrorFormat("DefensePoint targetTrigger is Null and targetStateIndex is: {0}", targetStateIndex);
            return;
        }

        // A trigger is set only when the band changes, so repeated hits within one band do not
        // restart the animation.
        if (targetTrigger != _currentAnimationTrigger)
        {
            SetAnimatorTrigger(targetTrigger);
        }
    }

    [Client]
    private void SetAnimatorTrigger(string targetTrigger)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::SetAnimatorTrigger(System.String)' called on server");
            return;
        }

        // Without an animator, the trigger is not recorded either, and _currentAnimationTrigger
        // keeps its previous value.
        if (_animator == null)
        {
            return;
        }

        _animator.SetTrigger(targetTrigger);
        _currentAnimationTrigger = targetTrigger;
    }

    [Client]
    private IEnumerator SetDelayedAnimationTrigger(string targetTrigger, float delayTime)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Collections.IEnumerator DefensePoint::SetDelayedAnimationTrigger(System.String,System.Single)' called on server");
            yield break;
        }

        yield return new WaitForSeconds(delayTime);

        SetAnimatorTrigger(targetTrigger);
        DestructionAnimationComplete.SafeInvoke();
    }

    [Client]
    private void OnUnitSpawned()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::OnUnitSpawned()' called on server");
            return;
        }

        HandleWorldIndicator();
    }

    private void HandleWorldIndicator()
    {
        if (_worldIndicatorRenderers.Length == 0)
        {
            return;
        }

        // Reads the local player's unit, so this runs only after LocalUnitSpawned. Each renderer
        // keeps its own alpha, and only the chosen color's RGB is applied.
        var color = PlayerControllerClient.Me.Unit.IsMonster ? _worldIndicatorColorAsMonster : _worldIndicatorColorAsArmy;

        for (int i = 0; i < _worldIndicatorRenderers.Length; i++)
        {
            Renderer renderer = _worldIndicatorRenderers[i];
            color.a = renderer.material.color.a;
            renderer.material.color = color;
        }
    }

    [Client]
    public void TryActivateTeleportInEffect()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::TryActivateTeleportInEffect()' called on server");
            return;
        }

        if (_teleportInParticleSystem == null)
        {
            Debug.LogError("Teleport in effect missing on DefensePoint prefab");
            return;
        }

        _teleportInParticleSystem.Play();
    }
    #endregion Client

    #region Private Members

    private Building _building;

    private string _currentAnimationTrigger;

    #endregion
    #region Unity

    private void Awake()
    {
        _building = GetComponent<Building>();
    }

    private static Coroutine _handleDefensePointDestructionCoroutine;

    private void OnDestroy()
    {
        ClearEventListeners();

        Destroyed.SafeInvoke();
        Destroyed = null;

        // Another point may already have replaced Instance, so it is cleared only while it still
        // refers to this one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion

    #region Public Consts

    public static Vector3 LastDefensePointDestroyedPosition;

    #endregion

    #region Private Consts

    /// <summary>
    /// Ordered from least to most damaged; the last entry is full destruction.
    /// </summary>
    private readonly string[] DEFENSE_POINT_ANIMATION_TRIGGERS = { "Destruction0", "Destruction1", "Destruction2", "Destruction3", "Destruction4" };

    #endregion
    #region Editor Settings

    [Tooltip("The renderer for the defense point's world indicator")]
    [SerializeField]
    private Renderer[] _worldIndicatorRenderers = null;

    [Tooltip("The animator component used for destruction animations")]
    [SerializeField]
    private Animator _animator = null;

    [Tooltip("The particle system used for hit effect")]
    [SerializeField]
    private ParticleSystem _hitParticleSystem = null;

    [Tooltip("The color for the defense point's world indicator when the player is a monster")]
    [SerializeField]
    private Color _worldIndicatorColorAsMonster = Color.red;

    [Tooltip("The color for the defense point's world indicator when the player is not a monster")]
    [SerializeField]
    private Color _worldIndicatorColorAsArmy = Color.red;

    [Tooltip("The delay before starting the slow motion time scale on defense point destruction")]
    [SerializeField]
    private float _slowMotionDelay = 0.5f;

    [SerializeField]
    [Tooltip("For how long after a defense point was destroyed, should we send players to spectate the defense point")]
    private float _destroySpectateDuration;

    [SerializeField]
    [Tooltip("The particle system that should play when an army unit teleports in")]
    private ParticleSystem _teleportInParticleSystem;

    [SerializeField]
    private PlayerNetworkViewArea _networkViewArea;

    #endregion

    /// <summary>
    /// Removes the server Died handler, the client Damaged handler and the static LocalUnitSpawned
    /// handler, whichever side subscribed them.
    /// </summary>
    private void ClearEventListeners()
    {
        if (_building != null && _building.Damageable != null)
        {
            _building.Damageable.Died -= OnServerBuildingDestroyed;
            _building.Damageable.Damaged -= OnClientBuildingDamaged;
        }
        PlayerControllerClient.LocalUnitSpawned -= OnUnitSpawned;
    }

    private void UNetVersion()
    {
    }

    #region Code Generation

    /// <summary>
    /// Key shared by the registration in the static constructor and the id written in
    /// CallRpcDestroyDefensePoint; both sides must use the same value.
    /// </summary>
    private static int kRpcRpcDestroyDefensePoint = 1241669517;

    static DefensePoint()
    {
        RegisterRpcDelegate(typeof(DefensePoint), kRpcRpcDestroyDefensePoint, InvokeRpcRpcDestroyDefensePoint);
        NetworkCRC.RegisterBehaviour("DefensePoint", 0);
    }

    protected static void InvokeRpcRpcDestroyDefensePoint(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcDestroyDefensePoint called on server.");
            return;
        }
        ((DefensePoint)obj).RpcDestroyDefensePoint();
    }

    /// <summary>
    /// Server side of the RPC. It writes two header shorts, the key and this object's netId, then
    /// sends on channel 4, which matches the ClientRpc attribute.
    /// </summary>
    public void CallRpcDestroyDefensePoint()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcDestroyDefensePoint called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcDestroyDefensePoint);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 4, "RpcDestroyDefensePoint");
    }

    #endregion
}
