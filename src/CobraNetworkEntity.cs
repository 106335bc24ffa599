using System;
using System.Collections.Generic;
using Assets.Scripts.Networking.V2;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// An object in the game that communicates with the server is tied with a CobraNetworkEntity
/// </summary>
/// <typeparam name="TInput">The input class that is used to control the object controlled by this entity (All of its attributes must inherit from <see cref="Assets.Scripts.Networking.V2.CobraNetworkSerializedObject"/></typeparam>
/// <typeparam name="TState">The state class that is used to reference the current object in attribute of the entity (All of its attributes must inherit from <see cref="Assets.Scripts.Networking.V2.CobraNetworkSerializedObject"/></typeparam>
/// <typeparam name="TCommand">
///     A message that is sent from the client so that it is executed on the server. The same command is executed
///     first on the client, after which its IsFirstExecution is set to false.
/// </typeparam>
public abstract class CobraNetworkEntity<TInput, TState, TCommand> : Assets.Scripts.Networking.V2.GenericNetworkBehaviour
    where
        TInput :
            CobraNetworkSerializedObject,
                new()
    where
        TState :
            CobraNetworkSerializedObject,
                new()
    where
        TCommand :
            Assets.Scripts.Networking.V2.CobraCommand<TInput, TState>, new() {
	#region Variables

	[Tooltip("Amount of input messages to send the server each second (A number lower than the amount of fixedupdates in a second will cause queueing)")]
	[Range(1, 60)]
	[SerializeField]
	private int _inputsSentToServerPerSecond = 40;
	[Range(1, 60)]
	[Tooltip("The amount of state updates of the unit to send to it's controlling client in a second")]
	[SerializeField]
	private int _statesSentToControllerPerSecond = 20;
	[Range(1, 50)]
	[Tooltip("The maximum amount of input commands that can be queued on the client before we begin dropping old inputs")]
	[SerializeField]
	private int _maxQueuedInputCommands = 10;
	[Tooltip("The amount of time to buffer client messages (globally for all players) before sorting and running them. Higher buffer time = Less problems with out of order packets + Input lag worth the buffer time")]
	[Range(0f, .5f)]
	[SerializeField]
	private float _serverInputBufferTime;

	private readonly Queue<TCommand> _sendCommandQueue = new Queue<TCommand>();
	protected readonly Queue<TCommand> PredictedCommands = new Queue<TCommand>();
	private readonly List<TCommand> _serverInputBuffer = new List<TCommand>();

	private float _nextTimeToSendStateToControllingClient;
	private float _nextTimeToSendQueuedInputsToServer;
	private float _nextTimeToProcessInputBufferOnServer;
	private int _lastConfirmedReceivedServerStateFrame;
	private int _lastProcessedClientInputFrame = -1;

	protected TCommand LatestServerState = new TCommand();

	#endregion

	#region Abstract / overridable members

	protected abstract TInput GetClientInput();
	protected abstract void ResetToCommandState(TState serverState);
	protected abstract void ExecuteCommand(TCommand command);
	protected abstract void WriteCurrentEntityState(TState stateToWriteTo);
	protected abstract GameNetworkMessageType HandledCommandType { get; }

	#endregion
	
	#region Public attributes

	protected int ClientFrame { get; private set; }

	#endregion
	
	#region Public methods

	/// <summary>
	/// Both updates run each fixed step; each one returns early when its role does not apply.
	/// </summary>
	private void FixedUpdate() {
		ClientFixedUpdate();
		ServerFixedUpdate();
	}

	#endregion

	#region Client methods

	private void InternalSimulateController() {
		// Simulate input
		var input = GetClientInput();
		if (input == null) {
			return;
		}

		// Client frames number the inputs, so the server can drop duplicates and sort inputs that
		// arrive out of order.
		var command = new TCommand {
			Input = input
		};
		command.Input.Frame = ClientFrame;
		ExecuteCommand(command);
		ClientFrame++;

		// Server performs the sending of all the states it has simulated manually in the server update loop
		if (isServer) {
			return;
		}

		WriteCurrentEntityState(command.State);
		// The stored command is marked as already run, so a later rerun can tell it is replaying.
		command.IsFirstExecution = false;
		_sendCommandQueue.Enqueue(command);
		PredictedCommands.Enqueue(command);
		// Only the send queue is capped, so the oldest unsent inputs are lost while the predicted
		// queue keeps growing.
		while (_sendCommandQueue.Count > _maxQueuedInputCommands) {
			Debug.LogWarning("Dropped queued command to send, buffer full.", gameObject);
			_sendCommandQueue.Dequeue();
		}
	}

	private void ClientHandleControllerStateChanged(NetworkMessage netMsg) {
		var serverState = LatestServerState.State;
		serverState.Read(netMsg.reader);

		// The state is read into the shared object before this check, so even an old state
		// overwrites its fields; the check only skips the notification.
		if (_lastConfirmedReceivedServerStateFrame != 0 && _lastConfirmedReceivedServerStateFrame >= LatestServerState.State.Frame) {
			return;
		}

		_lastConfirmedReceivedServerStateFrame = LatestServerState.State.Frame;
		OnLatestServerStateChanged(LatestServerState);
	}

	protected virtual void OnLatestServerStateChanged(TCommand latestServerState) {
		// it is meant to be overriden
	}

	protected virtual void ClientFixedUpdate() {
		if (!isClient || !isLocalPlayer) {
			return;
		}

		InternalSimulateController();

		// A zero time means sending has not been scheduled yet, because OnStartLocalPlayer arms
		// it.
		if (_nextTimeToSendQueuedInputsToServer > 0
			&& _nextTimeToSendQueuedInputsToServer < Time.time) {
			SendInputsToServer();
			SetNextSendQueuedInputsTime();
		}
	}

	private void SendInputsToServer() {
		if (!isClient || connectionToServer == null || _sendCommandQueue.Count == 0) {
			return;
		}

		var messageWriter = new NetworkWriter();
		messageWriter.StartMessage((short) HandledCommandType);
		// The count is written as one byte, so a queue above 255 would wrap; the range caps the
		// queue at 50.
		messageWriter.Write((byte) _sendCommandQueue.Count);
		while (_sendCommandQueue.Count > 0) {
			var command = _sendCommandQueue.Dequeue();
			var input = command.Input;
			input.Write(messageWriter);
		}

		messageWriter.FinishMessage();
		// Sent on an unreliable channel, which is why the server checks frames and buffers inputs
		// against loss and reordering.
		connectionToServer.SendWriter(messageWriter, Channels.DefaultUnreliable);
	}

	// Note: This function doesn't resolve with 'OnStartClient' on bots because only 'OnStartLocalPlayer' is supposed to be executed anyway
	public override void OnStartLocalPlayer() {
		if (isServer) {
			_nextTimeToSendStateToControllingClient = 0;
			return;
		}

		// Register the state handler
		connectionToServer.RegisterHandler((short)HandledCommandType, ClientHandleControllerStateChanged);
		SetNextSendQueuedInputsTime();
	}

	private void SetNextSendQueuedInputsTime() {
		// For example 40 per second gives one send every 0.025 s, so several fixed steps of input
		// are grouped into one message.
		_nextTimeToSendQueuedInputsToServer = Time.time + (1f / _inputsSentToServerPerSecond);
	}

	private void SetNextInputHandleTime() {
		_nextTimeToProcessInputBufferOnServer = Time.time + 1 * _serverInputBufferTime;
	}

	private void SetNextSendControllerStateTime() {
		_nextTimeToSendStateToControllingClient = Time.time + (1f / _statesSentToControllerPerSecond);
	}

	#endregion

	#region Server methods

	public override void OnStartServer() {
		// Listen for the player inputs - note this is not client rpc messages. This is client -> us (server).
		var connectionToClient = Network.connectionToClient;
		var handledCommandType = HandledCommandType;
		connectionToClient.RegisterHandler((short) handledCommandType, ServerHandlePlayerInput);
		SetNextSendControllerStateTime();

		// With a buffer time of 0, inputs run as soon as they arrive instead of being buffered.
		if (_serverInputBufferTime > 0) {
			SetNextInputHandleTime();
		}
	}

	private static void ServerHandlePlayerInput(NetworkMessage netMsg) {
		byte messageCount = netMsg.reader.ReadByte();
		if (messageCount == 0) {
			Debug.LogWarning("Received ServerHandlePlayerInput message without any queued inputs.");
			return;
		}

		// The entity is looked up from the sender's first player object, because the handler is
		// static and shared.
		GameObject player = netMsg.conn.playerControllers[0].gameObject;
		if (player == null) {
			return;
		}

		var controller = player.GetComponent<CobraNetworkEntity<TInput, TState, TCommand>>();
		try {
			for (int i = 0; i < messageCount; i++) {
				// We have to create the commands the same way we serialize them through the interface methods,
				// otherwise we e.g. can't access the input.Id property, because it will not be set yet in the read:
				var command = new TCommand();
				controller.PreprocessIncomingClientInputOnServer(command.Input);
				var input = command.Input;
				input.Read(netMsg.reader);

				// Frames at or below the last one processed are skipped, so repeated or late
				// inputs never run twice.
				if (controller._lastProcessedClientInputFrame != -1
					&& controller._lastProcessedClientInputFrame >= command.Input.Frame) {
					continue;
				}

				// This check compares with the last executed frame only, so the same frame
				// buffered twice before processing can still run twice.
				controller.PostprocessIncomingClientInputOnServer(command.Input);

				if (controller._serverInputBufferTime > 0) {
					controller._serverInputBuffer.Add(command);
				} else {
					controller.ExecuteCommandServer(command);
				}
			}
		} catch (Exception e) {
			controller.HandleInputException(e);
		}
	}

	private void ExecuteCommandServer(TCommand command) {
		_lastProcessedClientInputFrame = command.Input.Frame;
		// The state sent to the client carries this frame, so the client can match it to its
		// predictions.
		ClientFrame = command.Input.Frame;
		ExecuteCommand(command);
	}

	protected virtual void HandleInputException(Exception inputException) {
		Debug.LogError($"Received bad input: {inputException}");
	}

	protected virtual void PostprocessIncomingClientInputOnServer(TInput input) {
		// it is meant to be overriden
	}

	protected virtual void PreprocessIncomingClientInputOnServer(TInput input) {
		// it is meant to be overriden
	}

	protected virtual void SendStateToController() {
		if (!connectionToClient.isReady) {
			return;
		}

		var networkMessageWriter = new NetworkWriter();

		var currentState = new TState();
		WriteCurrentEntityState(currentState);
		// The frame tag lets the client ignore states that are older than ones it already has.
		currentState.Frame = ClientFrame;

		networkMessageWriter.StartMessage((short) HandledCommandType);
		currentState.Write(networkMessageWriter);
		networkMessageWriter.FinishMessage();

		// Channel 2 is used as given here.
		connectionToClient.SendWriter(networkMessageWriter, 2);
	}

	private void ServerFixedUpdate() {
		if (!isServer) {
			return;
		}

		if (_nextTimeToSendStateToControllingClient > 0
			&& _nextTimeToSendStateToControllingClient < Time.time) {
			SendStateToController();
			SetNextSendControllerStateTime();
		}

		//server input buffer
		if (_nextTimeToProcessInputBufferOnServer > 0
			&& _nextTimeToProcessInputBufferOnServer < Time.time) {
			ProcessInputQueueOnServer();
			SetNextInputHandleTime();
		}
	}

	private void ProcessInputQueueOnServer() {
		if (_serverInputBuffer.Count <= 0) {
			return;
		}

		//sort buffered commands by their frame
		_serverInputBuffer.Sort((command, command1) => command.Input.Frame.CompareTo(command1.Input.Frame));

		// execute buffered commands in the right order
		foreach (var command in _serverInputBuffer) {
			ExecuteCommandServer(command);
		}

		_serverInputBuffer.Clear();
	}

	#endregion
}
