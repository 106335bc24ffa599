using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Spectating;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network.Remote;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Handles syncing the position, animations, health, and attacking of players locally and remotely.
///
/// Unlike NetworkTransform we want more control over how and when we interpolate player movements/rotations rather than relying on our current time stamp be delayed.
///
/// All time is sync'ed via frame numbers rather than our millisecond time stamp.
/// This system also is set to send over any newly gathered information to the clients every few frames(note 1 frame = .02 seconds).
///
/// All time sync'ed data stored/sent to the clients are stored in frame numbers, this will come in handy when we need an accurate time scale between player's systems.
/// An example being shooting, when they fire, we want the server to simulate events based on the disparity of a client's frame and its own.
/// The frame's interpolated to last 'X' frames. Therefore when going to find a point to interpolate from and to:
///
/// We try to interpolate to a target frame, we first check if the current frame falls between two server snapshot frames.
/// If it does then we don't need to interpolate between two snapshots so we just return and interpolate between those two.
/// If it doesn't we bound the count of our stored snapshot by 2 and if its over that we remove it.
/// Once we are done we check if anything falls between our snapshot and if we've found a place where the target frame falls between two snapshots then we break.
/// Once we break we check to see if we found a spot in our iteration where the target frame fell between two snapshots, if we did interpolate between those two.
/// Else we interpolate between the last two elements stored, this occurs when we're waiting for the next snapshot.
/// </summary>
public class NetworkedPlayerStateManager : CobraNetworkBehaviour
{
    /// <summary>
    /// Must match on sender and receiver; it is the message id registered on the client and used by
    /// StartMessage on the server.
    /// </summary>
    private const short WorldStateMessageType = 54;

    #region Delegates

    public delegate void DataSentDelegate(int frame);

    #endregion Delegates

    #region Events

    public event DataSentDelegate DataSent;

    #endregion Events

    #region Conditional Properties

    public static NetworkedPlayerStateManager Instance { get; private set; }

    #endregion Conditional Properties

    #region Client

    private RemoteStateSnapshot _from;

    private RemoteStateSnapshot _to;

    private RemoteStateSnapshot _current;

    /// <summary>
    /// Seconds the client clock is off from the target; paid back a little per frame instead of
    /// jumping.
    /// </summary>
    private float _timeDebt;

    private int _currentFrame;

    private float _accumlatedTime;

    /// <summary>
    /// The client's current frame that is being rendered
    /// </summary>
    public int ClientRenderedFrame { get; private set; }

    /// <summary>
    /// The client's current lerp amount from between two snapshots
    /// </summary>
    public float ClientLerpAmount { get; private set; }

    /// <summary>
    /// Fetches a remote player's unit's state to the local client.
    /// </summary>
    /// <param name="unitNetId">The unit's net id that we'll use to find where to interpolate between.</param>
    /// <returns></returns>
    [Client]
    public RemotePlayerStateSnapshot GetCurrentUnitRemotePlayerState(uint unitNetId)
    {
        if (_current == null)
        {
            return null;
        }

        RemotePlayerStateSnapshot unitPlayerState;
        if (!_current.Snapshots.TryGetValue(unitNetId, out unitPlayerState))
        {
            return null;
        }

        return unitPlayerState;
    }

    [ClientCallback]
    private void LateUpdateClient()
    {
        if (!WelrenexNetworkManager.IsClient || WelrenexNetworkManager.IsServer ||
            CobraStateMachine.Instance.GameState != GameStateType.Running || !WelrenexNetworkManager.Instance.IsConnected)
        {
            return;
        }

        float diff = 0;
        if (_timeDebt != 0)
        {
            if (_timeDebt < 0)
            {
                // Limits the correction per render frame, e.g. deltaTime 0.016 and 0.01 gives at
                // most 0.00016 s.
                diff = Mathf.Max(_timeDebt, -Time.deltaTime * _timeSmoothingPercentPerFrame);
            }
            else
            {
                diff = Mathf.Min(_timeDebt, Time.deltaTime * _timeSmoothingPercentPerFrame);
            }

            _timeDebt -= diff;
        }

        // Fixed-step frame counter driven by render time, so the client advances frames at the
        // server's fixed rate.
        _accumlatedTime += Time.deltaTime + diff;
        while (_accumlatedTime >= Time.fixedDeltaTime)
        {
            _currentFrame++;
            _accumlatedTime -= Time.fixedDeltaTime;
        }

        ProcessQueuedServerStates();

        // Remote units are shown this many frames behind the local clock so a snapshot after the
        // target usually exists.
        ClientRenderedFrame = _currentFrame - _interpolationFrameAmount;

        var alpha = _accumlatedTime / Time.fixedDeltaTime;

        FindBoundingFrames(ClientRenderedFrame + alpha);

        if (_from == null || _to == null)
        {
            return;
        }

        // Unclamped: when waiting for the next snapshot the value goes above 1 and the state is
        // extrapolated past _to. Example: target 102.5, from 100, to 104 gives 0.625.
        ClientLerpAmount = (ClientRenderedFrame + alpha - _from.Frame) / (_to.Frame - _from.Frame);
        _current = RemoteStateSnapshot.LerpUnclamped(_from, _to, ClientLerpAmount);
    }

    [Tooltip("The amount of updates we strive to send to clients from the server on remote players")] [Range(10, 30)] [SerializeField] private int _updatesPerSecond = 20;

    [Range(0.0f, 0.5f)]
    [Tooltip("How much of a frame time will we allow to smooth any time debt we have from the server")] [SerializeField] private float _timeSmoothingPercentPerFrame = 0.01f;

    [Range(1, 20)]
    [Tooltip("The amount of frames we're off by to hard snap to the server's time")] [SerializeField] private int _frameSnapTreshold = 10;

    private readonly List<RemoteStateSnapshot> _snapshots = new List<RemoteStateSnapshot>();
    private readonly Queue<RemoteStateSnapshot> _unprocessedServerSnapshots = new Queue<RemoteStateSnapshot>();

    private void ProcessQueuedServerStates()
    {
        while (_unprocessedServerSnapshots.Count > 0)
        {
            var nextSnapShot = _unprocessedServerSnapshots.Dequeue();
            // Clock correction only uses snapshots newer than every stored one; late or duplicate
            // ones are still stored for interpolation.
            if (_snapshots.Count > 0 && nextSnapShot.Frame > _snapshots[_snapshots.Count - 1].Frame)
            {
                float delay = NetworkUtil.GetDelayForLocalPlayer(nextSnapShot.NetworkTimestamp);
                int framesAway = nextSnapShot.Frame - _currentFrame;

                // We need to slow down our game so add/subtract to our accumulated time to align our delays
                _timeDebt = (framesAway * Time.fixedDeltaTime) + ((delay) / 2) - _accumlatedTime;
                // A large gap, e.g. 10 frames of 0.02 s = 0.2 s, snaps straight to the server
                // frame instead of smoothing.
                if (Mathf.Abs(_timeDebt) >= _frameSnapTreshold * Time.fixedDeltaTime)
                {
                    _timeDebt = 0;
                    _accumlatedTime = 0;
                    _currentFrame = nextSnapShot.Frame;
                }
            }

            _snapshots.Add(nextSnapShot);

            // Unreliable delivery can reorder packets; the bounding search needs the list
            // ascending by frame.
            _snapshots.Sort((stateSnapshot, remoteStateSnapshot) => stateSnapshot.Frame.CompareTo(remoteStateSnapshot.Frame));
        }
    }

    [Range(2, 15)]
    [Tooltip("How many frames in the past should we display remote units")] [SerializeField] private int _interpolationFrameAmount = 5;

    [ClientCallback]
    private void FixedUpdateClient()
    {
    }

    protected override void OnStartClientWithLocalPlayerControllerAssigned()
    {
        base.OnStartClientWithLocalPlayerControllerAssigned();

        PlayerControllerClient.Me.connectionToServer.RegisterHandler(WorldStateMessageType, OnReceivedWorldState);
        // Registers again when the local player controller is reassigned, since the handler
        // belongs to that connection.
        PlayerControllerClient.LocalPlayerControllerAssigned += () => PlayerControllerClient.Me.connectionToServer.RegisterHandler(WorldStateMessageType, OnReceivedWorldState);
    }

    [Client]
    private void OnReceivedWorldState(NetworkMessage netmsg)
    {
        NetworkReader reader = netmsg.reader;

        var frame = reader.ReadInt32();
        var networkTimestamp = reader.ReadInt32();
        ReadRemoteUnits(frame, networkTimestamp, reader);
    }

    private void FindBoundingFrames(float targetTime)
    {
        if (_snapshots.Count < 2)
        {
            return;
        }

        // Keeps the current pair while the target still lies between them, skipping the search.
        if (_from != null && _to != null && targetTime >= _from.Frame && targetTime <= _to.Frame)
        {
            return;
        }

        if (_snapshots.Count == 2)
        {
            _from = _snapshots[0];
            _to = _snapshots[1];
            return;
        }

        // Snapshots more than twice the interpolation delay behind the target are dropped, but
        // only when the next one is also that old, so one older bound always stays.
        var maxTimeDifferenceForRemoved = targetTime - (_interpolationFrameAmount * 2);
        int lastIndex = -1;
        for (int i = 0; i < _snapshots.Count - 1; i++)
        {
            // The current frame is ahead of the target
            if (_snapshots[i].Frame < maxTimeDifferenceForRemoved
                && _snapshots[i + 1].Frame < maxTimeDifferenceForRemoved)
            {
                _snapshots.RemoveAt(i);
                // Steps back after removal so the element shifted into this index is checked too.
                i--;
            }
            else if (_snapshots[i].Frame <= targetTime && _snapshots[i + 1].Frame >= targetTime) // we found a spot where the targetTime falls between two snapshot
            {
                lastIndex = i;
                break;
            }
        }

        if (lastIndex == -1) // This snapshot was not found yet, wait for another snapshot to arrive
        {
            if (_snapshots.Count < 2)
            {
                return;
            }

            // No pair contains the target yet, so the newest two are used and the lerp
            // extrapolates.
            _from = _snapshots[_snapshots.Count - 2];
            _to = _snapshots[_snapshots.Count - 1];
        }
        else
        {
            _from = _snapshots[lastIndex];
            _to = _snapshots[lastIndex + 1];
        }
    }

    [Client]
    private void ReadRemoteUnits(int frame, int networkTimestamp, NetworkReader reader)
    {
        var snapshot = new RemoteStateSnapshot(frame, networkTimestamp);

        // Count is a byte, matching the server's byte cast; at most 255 units fit in one message.
        var unitCount = reader.ReadByte();
        for (var i = 0; i < unitCount; i++)
        {
            var state = new RemotePlayerStateSnapshot();
            state.Read(reader);

            // Dictionary Add throws if one message holds the same net id twice.
            snapshot.Snapshots.Add(state.NetId.Value, state);

            var netObj = ClientScene.FindLocalObject(state.NetId);
            if (netObj == null)
            {
                // The unit may not be spawned on this client yet; its state still goes into the
                // snapshot.
                continue;
            }

            var remoteUnit = netObj.GetComponent<RemoteNetworkedUnit>();
            if (remoteUnit == null)
            {
                continue;
            }

            remoteUnit.HandleReceivedUnitState(state);
        }

        _unprocessedServerSnapshots.Enqueue(snapshot);
    }

    #endregion Client

    #region Server

    private void UpdateServer()
    {
    }

    private readonly NetworkWriter _networkWriter = new NetworkWriter();

    private float _sendTimeAccumelated;

    private void SendState()
    {
        // Send Client Updates
        for (int i = 0; i < NetworkServer.connections.Count; i++)
        {
            var connection = NetworkServer.connections[i];

            // Skip connections that cannot receive yet or have no player; only the first player
            // controller is used.
            if (connection == null || !connection.isReady || connection.playerControllers.Count == 0)
            {
                continue;
            }

            var playerControllerObject = connection.playerControllers[0].gameObject;
            if (playerControllerObject == null)
            {
                continue;
            }

            var proxy = playerControllerObject.GetComponent<PlayerProxy>();
            if (proxy == null)
            {
                continue;
            }

            var playerController = proxy.ServerController;
            if (playerController == null || playerController.IsBot || !playerController.IsLoggedIn || playerController.IsReconnecting)
            {
                continue;
            }

            _networkWriter.StartMessage(WorldStateMessageType);
            _networkWriter.Write(_currentFrame); // frame
            _networkWriter.Write(NetworkTransport.GetNetworkTimestamp()); // networkTimestamp

            // Put in our units which are visible for the client
            var unitsToSend = UnitManager.AllUnits.Where(unit => unit != playerController.Unit && unit.Damageable != null && unit.Damageable.IsAlive
                                                                 && unit.RemoteNetworkedUnit != null &&
                                                                 unit.RemoteNetworkedUnit.GetComponent<NetworkIdentity>().observers.Contains(connection)).ToList();
            // Above 255 units the byte count wraps and no longer matches the units written.
            _networkWriter.Write((byte) unitsToSend.Count);
            foreach (var unit in unitsToSend)
            {
                unit.RemoteNetworkedUnit.WriteStateToNetworkWriter(_networkWriter);
            }

            _networkWriter.FinishMessage();
            // Unreliable channel: losses are tolerated because each message is a full snapshot.
            connection.SendWriter(_networkWriter, Channels.DefaultUnreliable);
        }

        if (DataSent != null)
        {
            DataSent(_currentFrame);
        }
    }

    #endregion Server

    #region Unity

    private void Awake()
    {
        Instance = this;
    }

    protected override void OnInternalDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        DataSent = null;
    }

    private void Update()
    {
        UpdateServer();
    }

    private void LateUpdate()
    {
        LateUpdateClient();
    }

    private void FixedUpdate()
    {
        FixedUpdateClient();
        FixedUpdateServer();
    }

    private void FixedUpdateServer()
    {
        if (!isServer)
        {
            return;
        }

        // The server frame advances every fixed step even when not running, so frame numbers keep
        // rising.
        ++_currentFrame;
        if (CobraStateMachine.Instance.GameState != GameStateType.Running)
        {
            return;
        }

        _sendTimeAccumelated += Time.fixedDeltaTime;
        // Example: 20 updates per second with a 0.02 s step sends every 3rd step, since 0.06 is
        // the first total at or past 0.05; resetting to 0 drops the overshoot.
        if (_sendTimeAccumelated < 1.0f / _updatesPerSecond)
        {
            return;
        }

        _sendTimeAccumelated = 0;

        SendState();
    }

    #endregion Unity
}
