/*
 * Runs a networked capture point. On the server, a throttled box scan sorts the living units on
 * the point into monsters and army, and capture time builds up only while monsters stand on it
 * unopposed. The server sends that time and two occupancy flags to clients through synchronized
 * variables, and sends a capture RPC once the time reaches the configured total. Clients redraw
 * the barrier, sirens, cracks, sparks and a progress bar from those values, smoothing the
 * displayed time between updates. On capture, the monster-blocking collider is destroyed, the
 * component is disabled and Captured fires on both the server and the clients.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.FX;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Synchronized variables go out on channel 4 at most every 0.3 seconds, which is why clients
/// advance their displayed capture time locally instead of jumping between received values.
/// </summary>
[NetworkSettings(
    channel = 4,
    sendInterval = 0.3f)]
[RequireComponent(typeof(BoxCollider))]
public class CapturePoint : NetworkBehaviour
{
    [Header("Components")]
    [Space]

    [Tooltip("The collider which blocks the monsters from progressing")]
    [SerializeField]
    private Collider _monsterCollider;

    [Tooltip("The container for the barrier visual elements")]
    [SerializeField]
    private GameObject _barrierContainer;

    [Tooltip("The animator controlling the barrier")]
    [SerializeField]
    private Animator _barrierAnimator;

    [Tooltip("The sirens visual container")]
    [SerializeField]
    private GameObject _sirensContainer;

    [Tooltip("The animator controlling the frame")]
    [SerializeField]
    private Animator _frameAnimator;

    [Tooltip("The main particle system for the destruction effect")]
    [SerializeField]
    private ParticleSystem _destructionEffectMainParticleSystem;

    [Tooltip("The main particle system for the left side sparks effect")]
    [SerializeField]
    private ParticleSystem _sparksLeftParticleSystem;

    [Tooltip("The main particle system for the right side sparks effect")]
    [SerializeField]
    private ParticleSystem _sparksRightParticleSystem;

    [Tooltip("The renderer displaying the barrier cracks")]
    [SerializeField]
    private MaterialController _cracksMaterialController;

    [Header("Logic parameters")]
    [Tooltip("The time it takes to capture the point")]
    [Range(1f, 200f)]
    [SerializeField]
    private float _captureTime = 10f;

    [Range(0, 1f)]
    [Tooltip("How often to refresh which units are standing on capture point")]
    [SerializeField]
    private float _unitRefreshTime = 0.3f;

    [Tooltip("The prefab of the progress bar UI")]
    [SerializeField]
    private CapturePointProgressBar _progressBarUiPrefab;

    [Header("Visual parameters")]
    [Tooltip("The percentage of capture at which cracks begin to appear")]
    [Range(0, 1)]
    [Space]
    [SerializeField]
    private float _cracksStartPercentage = 0.8f;

    [Tooltip("The maximum value for the cracks renderer x scale property at which the cracks are fully visible")]
    [Range(0, 10f)]
    [SerializeField]
    private float _cracksMaxValue = 0.5f;

    [Tooltip("The percentage of capture at which the right side sparks appear")]
    [Range(0, 1)]
    [SerializeField]
    private float _rightsideSparksAppearPercentage = 0.7f;

    /// <summary>
    /// These lists and counts are cleared and refilled only by TryRefreshUnitCount, so between
    /// scans they hold the result of the last scan.
    /// </summary>
    private List<BaseUnit> _monstersOnPoint = new List<BaseUnit>();
    private List<BaseUnit> _armyOnPoint = new List<BaseUnit>();
    /// <summary>
    /// Only ServerUpdate advances this value, and nothing here lowers it, so progress kept from
    /// earlier occupations is never lost.
    /// </summary>
    private float _timeCaptured;
    private int _monsterCountOnPoint;
    private int _armyCountOnPoint;
    private BoxCollider _captureCollider;
    /// <summary>
    /// This is the client's displayed time, which chases _currentCaptureTimeSyncVar at real-time
    /// speed without passing it.
    /// </summary>
    private float _currentCaptureTimeDisplayed;
    private float _currentCaptureProgress;
    /// <summary>
    /// It starts at Idle, the enum's default, so the first SetIdleVisuals call on a fresh client
    /// returns at once.
    /// </summary>
    private CapturePointState _capturePointState;
    private CapturePointProgressBar _capturePointProgressBar;
    /// <summary>
    /// It starts at zero, so the first TryRefreshUnitCount call always scans.
    /// </summary>
    private float _nextUnitCheckTime;

    [SyncVar]
    private float _captureTimeSyncVar;
    [SyncVar]
    private float _currentCaptureTimeSyncVar;
    [SyncVar(hook = "OnIsContestedSyncVarChanged")]
    private bool _isContestedSyncVar;
    [SyncVar(hook = "OnIsMonsterOnPointSyncVarChanged")]
    private bool _isMonsterOnPointSyncVar;

    /// <summary>
    /// Occurs when the point has been captured.
    /// </summary>
    public event Action<CapturePoint> Captured;

    /// <summary>
    /// Only the server advances _timeCaptured, so this is meaningful only there. Because
    /// ServerUpdate caps the value at _captureTime, it reaches equality exactly.
    /// </summary>
    public bool IsCaptured
    {
        get
        {
            return _timeCaptured >= _captureTime;
        }
    }

    /// <summary>
    /// Returns the live list itself, which the next scan clears and refills.
    /// </summary>
    public List<BaseUnit> ArmyUnitsOnPoint
    {
        get
        {
            return _armyOnPoint;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Sets the replicated total from the inspector value. The collider is cached here because
        // only the server scans.
        Network_captureTimeSyncVar = _captureTime;
        _captureCollider = GetComponent<BoxCollider>();
        CapturePointManager.RegisterCapturePoint(this);
    }

    /// <summary>
    /// Determines whether the given monster is in the point or not.
    /// </summary>
    /// <param name="unit">Unit.</param>
    [Server]
    public bool IsMonsterInPoint(BaseUnit unit)
    {
        // Checks against the last scan, so the answer can lag the real position by up to
        // _unitRefreshTime.
        return _monstersOnPoint.Contains(unit);
    }

    /// <summary>
    /// Determines if any army unit is in the point.
    /// </summary>
    [Server]
    public bool IsArmyInPoint()
    {
        return _armyOnPoint.Count > 0;
    }

    /// <summary>
    /// Determines if the given army unit is in point.
    /// </summary>
    /// <param name="unit">Unit.</param>
    [Server]
    public bool IsArmyInPoint(BaseUnit unit)
    {
        return _armyOnPoint.Contains(unit);
    }

    [Server]
    private void ServerUpdate()
    {
        // The branches rank the cases as follows: no monsters means idle; monsters with army
        // present means contested and capture time is held; only monsters means capture time
        // advances.
        TryRefreshUnitCount();

        if (_monsterCountOnPoint <= 0)
        {
            Network_isMonsterOnPointSyncVar = false;
            return;
        }

        Network_isMonsterOnPointSyncVar = true;

        if (_armyCountOnPoint > 0)
        {
            Network_isContestedSyncVar = true;
            return;
        }

        Network_isContestedSyncVar = false;
        // For example, with _captureTime 10, _timeCaptured 9.99 and deltaTime 0.02, the sum of
        // 10.01 is clamped to 10, so IsCaptured becomes true on this frame.
        _timeCaptured = Mathf.Min(_timeCaptured + Time.deltaTime, _captureTime);
        Network_currentCaptureTimeSyncVar = _timeCaptured;

        if (IsCaptured)
        {
            PointCaptured();
        }
    }

    /// <summary>
    /// if time has passed we get all units standing on the capture point for certain logic.
    /// </summary>
    private void TryRefreshUnitCount()
    {
        if (_nextUnitCheckTime > Time.time)
        {
            return;
        }

        // With _unitRefreshTime 0.3 and Time.time 10, the next scan happens at 10.3 or later. A
        // value of 0 scans every frame.
        _nextUnitCheckTime = Time.time + _unitRefreshTime;

        _monstersOnPoint.Clear();
        _armyOnPoint.Clear();
        // Everything is reset before the cast, so a null result leaves the point counted as empty.
        _monsterCountOnPoint = _armyCountOnPoint = 0;

        // The cast is centred on the collider's offset in world space and oriented with the
        // transform. It passes the size as two components and filters to
        // Masks.CapturePointObjects.
        Collider[] hitColliders = PhysicsCastingUtil.BoxCast(transform.position + _captureCollider.center, transform.rotation, _captureCollider.size.ToVector2(), Masks.CapturePointObjects);

        if (null == hitColliders)
        {
            return;
        }

        foreach (var col in hitColliders)
        {
            if (!col.gameObject.activeInHierarchy)
            {
                continue;
            }

            var unit = col.GetComponent<BaseUnit>();

            // Dead units and objects without a BaseUnit are ignored. Any other unit that is not
            // army counts as a monster.
            if (null == unit || !unit.Damageable.IsAlive)
            {
                continue;
            }

            if (unit.IsArmy)
            {
                _armyOnPoint.Add(unit);
                _armyCountOnPoint++;
                continue;
            }

            _monstersOnPoint.Add(unit);
            _monsterCountOnPoint++;
        }
    }

    [Server]
    private void PointCaptured()
    {
        // Disabling the component stops Update, so neither ServerUpdate nor ClientUpdate runs on
        // this instance after capture. The RPC then mirrors the capture on clients.
        Destroy(_monsterCollider.gameObject);
        enabled = false;
        Captured.SafeInvoke(this, true);
        CallRpcPointCaptured();
    }

    private void Update()
    {
        // A host runs both branches in the same frame.
        if (isServer)
        {
            ServerUpdate();
        }

        if (isClient)
        {
            ClientUpdate();
        }
    }

    /// <summary>
    /// Runs as the hook on remote clients, through OnDeserialize, and on a host, through the
    /// property setter. The field is assigned here because OnDeserialize passes hooked values in
    /// without storing them.
    /// </summary>
    [Client]
    private void OnIsContestedSyncVarChanged(bool isContestedSyncVar)
    {
        _isContestedSyncVar = isContestedSyncVar;

        UpdateVisuals();
    }

    [Client]
    private void OnIsMonsterOnPointSyncVarChanged(bool isMonsterOnPointSyncVar)
    {
        _isMonsterOnPointSyncVar = isMonsterOnPointSyncVar;

        UpdateVisuals();
    }

    [Client]
    private void UpdateVisuals()
    {
        // Monster presence is checked first, so a contested flag left set while no monsters remain
        // still shows idle.
        if (!_isMonsterOnPointSyncVar)
        {
            SetIdleVisuals();
            return;
        }

        if (_isContestedSyncVar)
        {
            SetContestedVisuals();
            return;
        }

        SetMonsterOccupyingVisuals();
    }

    [Client]
    private void ClientUpdate()
    {
        // Once the displayed time has caught up with the server value, nothing is redrawn until a
        // larger value arrives.
        if (_currentCaptureTimeDisplayed >= _currentCaptureTimeSyncVar)
        {
            return;
        }

        // For example, with a displayed time of 4.9, a server value of 5 and deltaTime 0.016, the
        // displayed time becomes 4.916. With _captureTime 10, progress is 0.4916. Progress divides
        // by the local _captureTime field, not by _captureTimeSyncVar.
        _currentCaptureTimeDisplayed = Mathf.Min(_currentCaptureTimeDisplayed + Time.deltaTime, _currentCaptureTimeSyncVar);
        _currentCaptureProgress = _currentCaptureTimeDisplayed / _captureTime;

        UpdateCracksVisual();
        UpdateRightsideSparks();
        UpgradeProgressBarValue();
    }

    [Client]
    private void UpgradeProgressBarValue()
    {
        // The bar exists only after InitializeProgressBar has run on a client, so these helpers do
        // nothing before that.
        if (null == _capturePointProgressBar)
        {
            return;
        }

        _capturePointProgressBar.Value = _currentCaptureProgress;
    }

    [Client]
    private void SetProgressBarContested(bool isContested)
    {
        if (null == _capturePointProgressBar)
        {
            return;
        }

        _capturePointProgressBar.IsContested = isContested;
    }

    [Client]
    private void SetProgressBarVisiblity(bool isVisible)
    {
        if (null == _capturePointProgressBar)
        {
            return;
        }

        _capturePointProgressBar.gameObject.SetActive(isVisible);
    }

    [Client]
    private void UpdateRightsideSparks()
    {
        // This check runs only on frames where ClientUpdate advanced the displayed time.
        if (_currentCaptureProgress < _rightsideSparksAppearPercentage)
        {
            return;
        }

        _sparksRightParticleSystem.Play();
    }

    [Client]
    private void SetBarrierDestroyed()
    {
        _barrierContainer.SetActive(false);
        _destructionEffectMainParticleSystem.Play();
    }

    [Client]
    private void SetIdleVisuals()
    {
        // Each Set*Visuals method returns early when the state is unchanged, so animator triggers
        // and particle plays fire only on transitions.
        if (_capturePointState == CapturePointState.Idle)
        {
            return;
        }

        _capturePointState = CapturePointState.Idle;

        _frameAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Idle);
        _barrierAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Idle);
        _sirensContainer.SetActive(false);

        SetProgressBarContested(false);
    }

    [Client]
    private void SetMonsterOccupyingVisuals()
    {
        if (_capturePointState == CapturePointState.MonsterOccupying)
        {
            return;
        }

        _capturePointState = CapturePointState.MonsterOccupying;

        _frameAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.MonsterOccupying);
        _barrierAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.MonsterOccupying);

        if (null != _sparksLeftParticleSystem)
        {
            _sparksLeftParticleSystem.Play();
        }

        if (null != _sirensContainer)
        {
            _sirensContainer.SetActive(true);
        }

        SetProgressBarVisiblity(true);
        SetProgressBarContested(false);
    }

    [Client]
    private void SetContestedVisuals()
    {
        if (_capturePointState == CapturePointState.Contested)
        {
            return;
        }

        _capturePointState = CapturePointState.Contested;

        _frameAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ArmyOccupying);
        // When contested, the barrier returns to its idle trigger while the frame shows army
        // occupation.
        _barrierAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Idle);

        SetProgressBarVisiblity(true);
        SetProgressBarContested(true);
    }

    [Client]
    private void UpdateCracksVisual()
    {
        // Below the start percentage, distanceFromStart is 0 and the value is _cracksMaxValue. It
        // falls linearly to 0 at full progress. With start 0.8, max 0.5 and progress 0.9, the
        // distance is 0.1, the denominator is 0.2, and the value is (1 - 0.5) × 0.5 = 0.25.
        float denominator = 1f - _cracksStartPercentage;

        float distanceFromStart = Mathf.Max(0, _currentCaptureProgress - _cracksStartPercentage);

        float crackValue = (1f - (distanceFromStart / denominator)) * _cracksMaxValue;

        _cracksMaterialController.SetMaterialProperty(MaterialProperty.MaskXScale, crackValue);
    }

    [Client]
    private void InitializeVisuals()
    {
        _sirensContainer.SetActive(false);
        InitializeProgressBar();
    }

    [Client]
    private void InitializeProgressBar()
    {
        // The bar is parented under the shared unit canvas rather than under this object and
        // follows this transform, so OnDestroy has to destroy it separately.
        _capturePointProgressBar = Instantiate(_progressBarUiPrefab);
        _capturePointProgressBar.transform.SetParent(GameUIManager.instance.UnitCanvasContainer, false);
        _capturePointProgressBar.SetFollowTarget(transform);
        SetProgressBarVisiblity(false);
    }

    [Client]
    public override void OnStartClient()
    {
        base.OnStartClient();

        // The progress bar is created before the hook calls below, so their bar updates apply to
        // it; it starts hidden.
        InitializeVisuals();
        // Applies the synchronized values received with the initial state. On a new client, the
        // visuals then match the point's current situation.
        OnIsContestedSyncVarChanged(_isContestedSyncVar);
        OnIsMonsterOnPointSyncVarChanged(_isMonsterOnPointSyncVar);

        // A host has already registered in OnStartServer, so registering here would add the point
        // twice.
        if (isServer)
        {
            return;
        }

        CapturePointManager.RegisterCapturePoint(this);
    }

    private void OnDestroy()
    {
        if (null != _capturePointProgressBar)
        {
            Destroy(_capturePointProgressBar.gameObject);
        }

        CapturePointManager.RemoveCapturePoint(this);
    }

    [ClientRpc(channel = 4)]
    private void RpcPointCaptured()
    {
        // On a host, PointCaptured has already destroyed the collider, disabled the component and
        // raised Captured, so only the visual steps run again.
        if (!isServer)
        {
            Destroy(_monsterCollider.gameObject);
            enabled = false;
            Captured.SafeInvoke(this, true);
        }
        SetBarrierDestroyed();
        // The idle state resets the frame and barrier triggers and clears the contested flag on
        // the bar before the bar is hidden.
        SetIdleVisuals();
        SetProgressBarVisiblity(false);
    }

    #region Code Generation

    /// <summary>
    /// This id is used both to register the receiving handler and to tag outgoing calls, so the two
    /// must stay equal.
    /// </summary>
    private static int kRpcRpcPointCaptured = -1006745831;

    static CapturePoint()
    {
        RegisterRpcDelegate(typeof(CapturePoint), kRpcRpcPointCaptured, InvokeRpcRpcPointCaptured);
        NetworkCRC.RegisterBehaviour("CapturePoint", 0);
    }

    public float Network_captureTimeSyncVar
    {
        get
        {
            return _captureTimeSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            // Each variable has its own dirty bit (1, 2, 4 and 8, in declaration order), which
            // OnSerialize and OnDeserialize use as the change mask.
            SetSyncVar(value, ref _captureTimeSyncVar, 1u);
        }
    }

    public float Network_currentCaptureTimeSyncVar
    {
        get
        {
            return _currentCaptureTimeSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            SetSyncVar(value, ref _currentCaptureTimeSyncVar, 2u);
        }
    }

    public bool Network_isContestedSyncVar
    {
        get
        {
            return _isContestedSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            // On a host, the local client never deserializes these values, so the hook is called
            // directly. The guard stops a hook that sets the property from calling itself again.
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnIsContestedSyncVarChanged(value);
                base.syncVarHookGuard = false;
            }
            SetSyncVar(value, ref _isContestedSyncVar, 4u);
        }
    }

    public bool Network_isMonsterOnPointSyncVar
    {
        get
        {
            return _isMonsterOnPointSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnIsMonsterOnPointSyncVarChanged(value);
                base.syncVarHookGuard = false;
            }
            SetSyncVar(value, ref _isMonsterOnPointSyncVar, 8u);
        }
    }

    protected static void InvokeRpcRpcPointCaptured(NetworkBehaviour obj, NetworkReader reader)
    {
        // Refuses to run the RPC body when no client is active.
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPointCaptured called on server.");
            return;
        }
        ((CapturePoint)obj).RpcPointCaptured();
    }

    public void CallRpcPointCaptured()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPointCaptured called on client.");
            return;
        }
        // Writes the message header, then the RPC id and this object's netId, and sends the call
        // on channel 4, the same channel named in the class settings.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcPointCaptured);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 4, "RpcPointCaptured");
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // A full write sends all four values in declaration order with no mask, matching the
        // initialState branch of OnDeserialize.
        if (forceAll)
        {
            writer.Write(_captureTimeSyncVar);
            writer.Write(_currentCaptureTimeSyncVar);
            writer.Write(_isContestedSyncVar);
            writer.Write(_isMonsterOnPointSyncVar);
            return true;
        }
        // The mask is written once, before the first changed value. For example, dirty bits 6
        // write the mask 6, then _currentCaptureTimeSyncVar, then _isContestedSyncVar. With
        // nothing dirty, the mask is still written and false is returned.
        bool result = false;
        if ((base.syncVarDirtyBits & 1u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_captureTimeSyncVar);
        }
        if ((base.syncVarDirtyBits & 2u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_currentCaptureTimeSyncVar);
        }
        if ((base.syncVarDirtyBits & 4u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_isContestedSyncVar);
        }
        if ((base.syncVarDirtyBits & 8u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_isMonsterOnPointSyncVar);
        }
        if (!result)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            _captureTimeSyncVar = reader.ReadSingle();
            _currentCaptureTimeSyncVar = reader.ReadSingle();
            _isContestedSyncVar = reader.ReadBoolean();
            _isMonsterOnPointSyncVar = reader.ReadBoolean();
            return;
        }
        // Values must be read in the same bit order they were written. The two flags go through
        // their hooks so the visuals refresh, while the float values are stored directly.
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            _captureTimeSyncVar = reader.ReadSingle();
        }
        if ((num & 2) != 0)
        {
            _currentCaptureTimeSyncVar = reader.ReadSingle();
        }
        if ((num & 4) != 0)
        {
            OnIsContestedSyncVarChanged(reader.ReadBoolean());
        }
        if ((num & 8) != 0)
        {
            OnIsMonsterOnPointSyncVarChanged(reader.ReadBoolean());
        }
    }

    #endregion

    /// <summary>
    /// Tracks the last visual state applied on this client, so repeated hook calls with the same
    /// flags do not retrigger effects.
    /// </summary>
    private enum CapturePointState
    {
        Idle,
        MonsterOccupying,
        Contested,
    }
}
