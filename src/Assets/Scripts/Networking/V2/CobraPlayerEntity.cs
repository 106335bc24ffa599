/*
 * Client-side prediction and server reconciliation for a player's unit. The client builds commands
 * from local input, runs them on the unit through ExecuteCommand, and records a state snapshot
 * with WriteCurrentEntityState. On the server, incoming input is only logged. When a client
 * receives a new server state, the next Update compares the server's state with the predicted
 * snapshot for the same frame. If cooldowns, capacities, stat modifiers or position differ, it
 * saves the current prediction into _clientState, resets the unit to the server state and replays
 * the remaining predicted commands. It then snaps, smooths or keeps the replayed result.
 */
using System;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
  public class CobraPlayerEntity : CobraNetworkEntity<PlayerInputCommandInput, PlayerInputCommandState, PlayerInputCommand>
  {
    /// <summary>
    /// Compared against the distance between the server position and the predicted position for the
    /// same frame; at or above it a rewind replay runs.
    /// </summary>
    [Tooltip("Server to predicted position delta magnitude to commence rewind-replay for")]
    [SerializeField]
    private float _rewindDeltaTreshold = 0.01f;

    /// <summary>
    /// Fraction used to lerp from the pre-rewind position towards the replayed one; with 0.3, going
    /// from x=0 to x=0.5 puts the unit at x=0.15.
    /// </summary>
    [Tooltip("The percentage to smooth out position changes if rewind replay was activated and deemed a smooth is necassary")]
    [Range(0.01f, 0.9f)]
    [SerializeField]
    private float _selfPositionSmoothPercent = 0.3f;

    /// <summary>
    /// Replayed-versus-previous distances above this but not above the snap threshold get smoothed;
    /// smaller ones keep the replayed values.
    /// </summary>
    [Tooltip("Rewind replay to predicted position delta magnitude to commence a smooth")]
    [SerializeField]
    private float _smoothTreshold = 0.01f;

    /// <summary>
    /// Above this distance the replayed position is kept outright.
    /// </summary>
    [Tooltip("Rewind replay to predicted position delta magnitude to commence a snap")]
    [SerializeField]
    private float _snapTreshold = 1f;

    /// <summary>
    /// Counted in _consecutiveSmoothFrames; once the counter reaches this value, the next rewind
    /// keeps the replayed position and resets the counter.
    /// </summary>
    [SerializeField]
    [Range(0, 100)]
    [Tooltip("Amount of consecutive frames where smoothing was applied before forcing a snap (0 = disabled)")]
    private int _consecutiveSmoothFramesToSnap = 10;

    /// <summary>
    /// Compared with |1 - client/server| per ability; client 0.98 against server 1.0 gives 0.02,
    /// which is not above 0.02, so no rewind happens.
    /// </summary>
    [Range(0.01f, 1)]
    [Tooltip("Threshold in which to rewind replay for offsets in predicted and actual ability cooldown times (1 = disabled)")]
    [SerializeField]
    private float _cooldownOffsetTresholdToRewind = 0.02f;

    [Range(0.01f, 1)]
    [SerializeField]
    [Tooltip("Threshold in which to rewind replay for offsets in predicted and actual ability capacities (1 = disabled)")]
    private float _capacityOffsetTresholdToRewind = 0.02f;

    private PlayerProxy _playerProxy;
    public event Action<PlayerInputCommand> InternalSimulationPerformed;
    /// <summary>
    /// Scratch state overwritten on each rewind with the prediction as it was before the reset;
    /// later read for position, rotation and burrow comparisons.
    /// </summary>
    private readonly PlayerInputCommandState _clientState = new PlayerInputCommandState();
    /// <summary>
    /// Null while there is no proxy or client controller, so callers must check it before use.
    /// </summary>
    private BaseUnit Unit => (_playerProxy == null || _playerProxy.ClientController == null) ? null : _playerProxy.ClientController.Unit;
    /// <summary>
    /// Set when a server state arrives and consumed in Update, so several states in one frame
    /// trigger a single rewind.
    /// </summary>
    private bool _shouldTryRewindReplay;
    private int _consecutiveSmoothFrames;

    protected override void Awake()
    {
      base.Awake();
      _playerProxy = this.GetComponent<PlayerProxy>();
    }

    protected override void HandleInputException(Exception inputException)
    {
      base.HandleInputException(inputException);
      _playerProxy.ServerController.LogInputEvent(InputEventType.BadInputReceived);
    }

    protected override void PostprocessIncomingClientInputOnServer(PlayerInputCommandInput input)
    {
      base.PostprocessIncomingClientInputOnServer(input);
      _playerProxy.ServerController.LogInputEvent(input.DoesContainData ? InputEventType.NonEmptyInputReceived : InputEventType.EmptyInputReceived);
    }

    /// <summary>
    /// A null return means no input this tick: the game is not running, there is no unit, or the
    /// unit is dead.
    /// </summary>
    protected override PlayerInputCommandInput GetClientInput()
    {
      if (CobraStateMachine.Instance == null || !CobraStateMachine.Instance.GameState.IsRunningState() || Unit == null || !Unit.Damageable.IsAlive)
      {
        return null;
      }

      var toReturn = _playerProxy.ClientController.BasePlayerInputController.GetInput();

      var forcedMovementAngle = _playerProxy.ClientController.ForcedMovementAngle;
      if (forcedMovementAngle != null)
      {
        // A forced movement angle overrides whatever angle the player's input produced.
        toReturn.MovementAngle = forcedMovementAngle.Value;
      }

      return toReturn;
    }

    /// <summary>
    /// Restores velocity, position, yaw, stat modifiers and up to three abilities. A null cooldown
    /// array restores 0, and a null capacity array or a PositiveInfinity entry restores the
    /// ability's maximum capacity.
    /// </summary>
    protected override void ResetToCommandState(PlayerInputCommandState resultStateToResetTo)
    {
      if (Unit == null)
      {
        return;
      }

      Unit.Velocity = resultStateToResetTo.Velocity;
      Unit.transform.position = resultStateToResetTo.Position.AsVector3();
      var rotation = Unit.transform.localEulerAngles;
      rotation.y = resultStateToResetTo.Rotation;
      Unit.transform.localEulerAngles = rotation;

      if (resultStateToResetTo.TemporalStatModifiers == null)
      {
        Unit.TemporalStatModifiers.TemporalStatModifiers.Clear();
      }
      else
      {
        // ToList builds a new list, so later edits to the unit's list do not change the stored
        // array.
        Unit.TemporalStatModifiers.TemporalStatModifiers = resultStateToResetTo.TemporalStatModifiers.ToList();
      }

      // Only the first three abilities are covered, matching the three-slot arrays written by
      // WriteCurrentEntityState; the loop stops early when abilities are unsynced or fewer are
      // registered.
      for (var i = 0; i < 3; i++)
      {
        if (!Unit.AreAbilitiesSynced() || Unit.RegisteredAbilitiesCount <= i)
        {
          break;
        }
        var ability = Unit.GetAbilityByIndex(i);
        ability.Cooldown.CurrentCooldown = resultStateToResetTo.AbilityCooldowns != null ? resultStateToResetTo.AbilityCooldowns[i] : default(float);
        ability.CurrentCapacity = resultStateToResetTo.AbilityCapacities != null && resultStateToResetTo.AbilityCapacities[i] != float.PositiveInfinity ? resultStateToResetTo.AbilityCapacities[i] : ability.MaximumCapacity;
      }
    }

    protected override void ExecuteCommand(PlayerInputCommand command)
    {
      // On the server, an active InputDisableTime discards the command.
      if (!CobraStateMachine.Instance.GameState.IsRunningState() || Unit == null || !Unit.Damageable.IsAlive || (isServer && _playerProxy.ServerController.InputDisableTime > 0))
      {
        return;
      }

      Unit.HandleInput(command.Input, command.IsFirstExecution);
      // This is also raised for each command re-executed during a rewind replay.
      InternalSimulationPerformed.SafeInvoke(command);
    }

    /// <summary>
    /// Empty modifier lists are stored as null. Cooldowns are stored only when any is above zero,
    /// and capacities only when any is below maximum. Otherwise those fields are left unchanged.
    /// For example, cooldowns 0, 1.5 and 0 store [0, 1.5, 0].
    /// </summary>
    protected override void WriteCurrentEntityState(PlayerInputCommandState stateToWriteTo)
    {
      if (Unit == null)
      {
        return;
      }
      stateToWriteTo.Velocity = Unit.Velocity;
      stateToWriteTo.Position = Unit.transform.position.ToVector2();
      stateToWriteTo.Rotation = Unit.transform.localEulerAngles.y;
      if (Unit.TemporalStatModifiers.TemporalStatModifiers.Count > 0)
      {
        stateToWriteTo.TemporalStatModifiers = Unit.TemporalStatModifiers.TemporalStatModifiers.ToArray();
      }
      else
      {
        stateToWriteTo.TemporalStatModifiers = null;
      }

      var shouldSendCooldown = false;
      var shouldSendCapacity = false;
      // Slots for unregistered abilities stay 0.
      var cooldowns = new float[3];
      var capacities = new float[3];

      for (var i = 0; i < 3; i++)
      {
        if (!Unit.AreAbilitiesSynced() || Unit.RegisteredAbilitiesCount <= i)
        {
          break;
        }

        var ability = Unit.GetAbilityByIndex(i);
        capacities[i] = ability.CurrentCapacity;
        cooldowns[i] = ability.Cooldown.CurrentCooldown;
        shouldSendCooldown = shouldSendCooldown || cooldowns[i] > 0;
        shouldSendCapacity = shouldSendCapacity || capacities[i] < ability.MaximumCapacity;
      }

      if (shouldSendCooldown)
      {
        stateToWriteTo.AbilityCooldowns = cooldowns;
      }

      if (shouldSendCapacity)
      {
        stateToWriteTo.AbilityCapacities = capacities;
      }
    }

    protected override GameNetworkMessageType HandledCommandType => GameNetworkMessageType.PlayerInput;

    protected override void SendStateToController()
    {
      if (Unit == null)
      {
        return;
      }

      base.SendStateToController();
    }

    protected override void OnLatestServerStateChanged(PlayerInputCommand latestServerState)
    {
      base.OnLatestServerStateChanged(latestServerState);
      // Only clients reconcile; the server's own state is authoritative.
      if (isServer)
      {
        return;
      }

      _shouldTryRewindReplay = true;
    }

    private void Update()
    {
      if (!_shouldTryRewindReplay)
      {
        return;
      }

      _shouldTryRewindReplay = false;
      TryRewindReplay();
    }

    protected Transform PredictedTransform => Unit == null ? null : Unit.transform;
    protected CharacterController PredictedCharacterController => Unit.CharacterController;

    private void TryRewindReplay()
    {
      if (!CobraStateMachine.Instance.GameState.IsRunningState() || PredictedTransform == null || !Unit.ShouldPlayerPredict || !Unit.Damageable.IsAlive)
      {
        return;
      }

      // Confirmed commands leave the queue here; what remains is replayed after the reset.
      var clientSnapshotToCompare = ClearOldClientSnapshots();

      // Without a remaining command or a matching snapshot there is nothing to replay or compare.
      if (PredictedCommands.Count == 0 || clientSnapshotToCompare == null)
      {
        return;
      }

      if (!ShouldRewindReplayTrigger(clientSnapshotToCompare))
      {
        // A frame without a correction breaks any run of consecutive smoothing.
        _consecutiveSmoothFrames = 0;
        return;
      }

      //save current predicted state for handling results after rewind
      WriteCurrentEntityState(_clientState);

      // The reset must come after saving _clientState, or the pre-rewind prediction would be lost
      // before the result is judged.
      ResetToCommandState(LatestServerState.State);
      TickUnitForAllSnapshots();

      HandleRewindReplayResult();
    }

    /// <summary>
    /// Dequeues every command whose frame is at or before the server's frame and returns the last
    /// one dequeued, or null if none qualify. With frames 10, 11 and 12 queued and server frame 11,
    /// it returns 11 and leaves 12.
    /// </summary>
    private PlayerInputCommand ClearOldClientSnapshots()
    {
      PlayerInputCommand clientSnapshotToCompare = null;
      while (PredictedCommands.Count > 0 && PredictedCommands.Peek().Input.Frame <= LatestServerState.State.Frame)
      {
        clientSnapshotToCompare = PredictedCommands.Dequeue();
      }
      return clientSnapshotToCompare;
    }

    /// <summary>
    /// Handles the result of a completed rewind replay. Snaps or smooths the unit, as needed
    /// </summary>
    protected virtual void HandleRewindReplayResult()
    {
      // A smoothing streak that reached the limit ends here, leaving the replayed position in
      // place as a snap.
      if (_consecutiveSmoothFramesToSnap > 0 && _consecutiveSmoothFrames >= _consecutiveSmoothFramesToSnap)
      {
        _consecutiveSmoothFrames = 0;
        return;
      }

      // The burrow state is settled before positions are compared.
      HandleBurrowDiscrepencies();
      
      var clientPositionBeforeRewindReplay = _clientState.Position.AsVector3();

      //find out how far the unit moved after the rewind replay, using the server as a base position
      var predictedPosition = PredictedTransform.position;
      // This is the distance between where the client predicted the unit before the rewind and
      // where the replay from the server state put it.
      var diffMagnitude = (predictedPosition - clientPositionBeforeRewindReplay).magnitude;
      
      //too big, just snap
      if (diffMagnitude > _snapTreshold)
      {
        _consecutiveSmoothFrames = 0;
        return;
      }

      if (diffMagnitude > _smoothTreshold)
      {
        //calculate actual snap step
        var smoothResultPosition = Vector3.Lerp(clientPositionBeforeRewindReplay, predictedPosition, _selfPositionSmoothPercent);
        // If the blended point overlaps movement blockers, the unit takes the replayed position
        // instead.
        if (!IsValidCharacterControllerPosition(smoothResultPosition))
        {
          //smooth we didn't like, revert to rewind replayed position
          PredictedTransform.position = predictedPosition;
          _consecutiveSmoothFrames = 0;
          return;
        }

        _consecutiveSmoothFrames++;
        PredictedTransform.position = smoothResultPosition;

        //predict with smoothed rotation
        var currentRotation = PredictedTransform.localEulerAngles;
        // LerpAngle handles wraparound: a previous yaw of 350 and a replayed yaw of 10 at 0.3 give
        // 356.
        currentRotation.y = Mathf.LerpAngle(_clientState.Rotation, currentRotation.y, _selfPositionSmoothPercent);
        PredictedTransform.localEulerAngles = currentRotation;
        return;
      }

      //neither snap nor smooth needed, use rewind replay values
      _consecutiveSmoothFrames = 0;
    }

    /// <summary>
    /// Compares the burrow modifier from the pre-rewind snapshot with the unit's value after the
    /// reset and replay. If they differ, it re-runs burrow activation when the new value is
    /// positive, or exits burrow otherwise. It throws if the unit has no burrow ability.
    /// </summary>
    private void HandleBurrowDiscrepencies()
    {
      var clientClactlatedBurrowModifierValue = _clientState.GetTemporalStatModifierValue(TemporalStatModifierType.Burrow);
      var serverCalculatedBurrowModifierValue = Unit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Burrow);
      if (serverCalculatedBurrowModifierValue == clientClactlatedBurrowModifierValue)
      {
        return;
      }

      var burrowAbility = Unit.GetAbility<MonsterBurrowAbility>(false);
      if (burrowAbility == null)
      {
        throw new Exception("Expected to find burrow ability due to burrow rewind replay discrepency. no such skill");
      }

      if (serverCalculatedBurrowModifierValue > 0)
      {
        burrowAbility.FirstExecutionSharedActivationLogic();
      }
      else
      {
        burrowAbility.ExitBurrowClient(false);
      }
    }

    /// <summary>
    /// Puts the unit back to the pre-rewind snapshot held in _clientState.
    /// </summary>
    private void ResetToClientState()
    {
      ResetToCommandState(_clientState);
    }

    private bool IsValidCharacterControllerPosition(Vector3 position)
    {
      // A position passes when there is no controller, the controller is disabled, or a sphere of
      // the controller's radius centred one radius above the point touches no movement blocker.
      return PredictedCharacterController == null
        || !PredictedCharacterController.enabled
        || !Physics.CheckSphere(position + (Vector3.up * PredictedCharacterController.radius), PredictedCharacterController.radius, Masks.MovementBlockers);
    }

    /// <summary>
    /// Each remaining command runs again from the server state, and its stored state is
    /// overwritten, so later comparisons use corrected predictions.
    /// </summary>
    private void TickUnitForAllSnapshots()
    {
      foreach (var commandInput in PredictedCommands)
      {
        ExecuteCommand(commandInput);
        WriteCurrentEntityState(commandInput.State);
      }
    }

    /// <summary>
    /// Determines if a rewind replay should happen
    /// </summary>
    protected virtual bool ShouldRewindReplayTrigger(PlayerInputCommand clientSnapshotToCompare)
    {
      // ClearOldClientSnapshots can return an earlier frame when the server's frame is not queued;
      // such snapshots are not compared.
      if (clientSnapshotToCompare.Input.Frame != LatestServerState.State.Frame)
      {
        Debug.LogWarning("Tried comparing two different frames!");
        return false;
      }

      if (CheckForCooldownDifferences(clientSnapshotToCompare) || CheckForCapacityDifferences(clientSnapshotToCompare))
      {
        return true;
      }

      if (CheckForTemporalStatModifierDifference(clientSnapshotToCompare))
      {
        return true;
      }

      //check if deltas are low enough to ignore correction
      var deltaPositionMagnitude = (LatestServerState.State.Position - clientSnapshotToCompare.State.Position).magnitude;
      return deltaPositionMagnitude >= _rewindDeltaTreshold;
    }

    /// <summary>
    /// Determines if a rewind replay should be triggered due to ability cooldown difference
    /// </summary>
    private bool CheckForCooldownDifferences(PlayerInputCommand clientSnapshotToCompare)
    {
      var clientCooldownValuesDoesntExist = clientSnapshotToCompare.State.AbilityCooldowns == null;
      // The server counts as having no cooldowns when its array is null or sums to zero; the
      // client counts only when its array is null.
      var serverCooldownValuesDoesntExist = LatestServerState.State.AbilityCooldowns == null || LatestServerState.State.AbilityCooldowns.Sum() == 0;
      if (clientCooldownValuesDoesntExist && serverCooldownValuesDoesntExist)
      {
        return false;
      }

      if (clientCooldownValuesDoesntExist != serverCooldownValuesDoesntExist)
      {
        return true;
      }

      for (var i = 0; i < clientSnapshotToCompare.State.AbilityCooldowns.Length; i++)
      {
        // If a server slot is 0 and the client slot is positive, the ratio is infinite and forces
        // a rewind. If both slots are 0, the result is NaN, which never exceeds the threshold.
        var offsetPercentage = 1f - (clientSnapshotToCompare.State.AbilityCooldowns[i] / LatestServerState.State.AbilityCooldowns[i]);

        if (Mathf.Abs(offsetPercentage) > _cooldownOffsetTresholdToRewind)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines if a rewind replay should be triggered due to ability capacity difference
    /// </summary>
    private bool CheckForCapacityDifferences(PlayerInputCommand clientSnapshotToCompare)
    {
      var clientCapacityValuesDoesntExist = clientSnapshotToCompare.State.AbilityCapacities == null;
      // The server counts as having no capacities when its array is null or every entry is
      // PositiveInfinity.
      var serverCapacityValuesDoesntExist = LatestServerState.State.AbilityCapacities == null || !LatestServerState.State.AbilityCapacities.Any(f => f < float.PositiveInfinity);

      if (clientCapacityValuesDoesntExist && serverCapacityValuesDoesntExist)
      {
        return false;
      }

      if (clientCapacityValuesDoesntExist != serverCapacityValuesDoesntExist)
      {
        return true;
      }

      for (var i = 0; i < clientSnapshotToCompare.State.AbilityCapacities.Length; i++)
      {
        // An infinite server slot matches only a client value that is not positive.
        if (LatestServerState.State.AbilityCapacities[i] == float.PositiveInfinity)
        {
          if (clientSnapshotToCompare.State.AbilityCapacities[i] > 0)
          {
            return true;
          }

          continue;
        }

        var offsetPercentage = 1f - (clientSnapshotToCompare.State.AbilityCapacities[i] / LatestServerState.State.AbilityCapacities[i]);

        if (Mathf.Abs(offsetPercentage) > _capacityOffsetTresholdToRewind)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines if a rewind replay should be triggered due to a temporal stat modifier
    /// difference
    /// </summary>
    private bool CheckForTemporalStatModifierDifference(PlayerInputCommand clientSnapshotToCompare)
    {
      // A rewind is needed when exactly one side has modifiers, when the counts differ, or when
      // any client modifier has no Equals match on the server. Matching ignores order.
      if (clientSnapshotToCompare.State.TemporalStatModifiers == null && LatestServerState.State.TemporalStatModifiers != null
          || clientSnapshotToCompare.State.TemporalStatModifiers != null && LatestServerState.State.TemporalStatModifiers == null)
      {
        return true;
      }

      if (clientSnapshotToCompare.State.TemporalStatModifiers != null && LatestServerState.State.TemporalStatModifiers != null)
      {
        if (clientSnapshotToCompare.State.TemporalStatModifiers.Length != LatestServerState.State.TemporalStatModifiers.Length)
        {
          return true;
        }

        for (var i = 0; i < clientSnapshotToCompare.State.TemporalStatModifiers.Length; i++)
        {
          var cachedTemporalStatModifier = clientSnapshotToCompare.State.TemporalStatModifiers[i];
          var foundTemporalStatModifier = false;
          foreach (var networkClientModifier in LatestServerState.State.TemporalStatModifiers)
          {
            if (cachedTemporalStatModifier.Equals(networkClientModifier))
            {
              foundTemporalStatModifier = true;
              break;
            }
          }
          if (!foundTemporalStatModifier)
          {
            return true;
          }
        }
      }

      return false;
    }

    private void OnDestroy()
    {
      // Clears subscribers so listeners are not kept referenced after destruction.
      InternalSimulationPerformed = null;
    }
  }
}
