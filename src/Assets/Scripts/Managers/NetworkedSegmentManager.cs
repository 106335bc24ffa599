/*
 * Keeps a level built from segments of blocks in step between the server and its clients. On the
 * server, a segment spawn runs through SegmentManager in a coroutine. It then recomputes the
 * bounds, raises PostSegmentSpawnServer and sends clients the segment name by RPC; block
 * destructions and resets are forwarded the same way. A joining or reconnecting client gets a
 * targeted snapshot (active segment names, dead building indices, first block index, building
 * offset, round id), and from it either rebuilds the level or replays the missing destructions.
 * While a client is loading, IsClientLoadingSegment is true, and incoming destructions and spawns
 * are queued in _awaitingDestroyedBlocksIndexes and _awaitingSegmentToSpawnName; the queues are
 * drained when loading completes, and UpdateBounds then republishes ActiveGameBounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

// ReSharper disable once CheckNamespace

namespace Assets.Scripts.Managers
{
	/// <summary>
	/// Every RPC in the class is sent on channel 4, the same channel set here; sendInterval caps
	/// how often the synced segment name is sent to clients.
	/// </summary>
	[NetworkSettings(channel = 4, sendInterval = 0.1f)]
	public class NetworkedSegmentManager : NetworkBehaviour
	{
		/// <summary>
		/// Passed to SegmentManager.Init only on a pure client in OnStartClient; a host keeps the
		/// server initialisation and does not use this value.
		/// </summary>
		[SerializeField] [Range(0, 100)]
		[Tooltip("The number of elements the segment should spawn per frame on the Client")]
        private int _numberOfElementsToSpawnPerFrameClient = 10;

        /// <summary>
        /// Passed to SegmentManager.Init in OnStartServer.
        /// </summary>
        [SerializeField]
		[Range(0, 100)]
		[Tooltip("The number of elements the segment should spawn per frame on the Server")]
		private int _numberOfElementsToSpawnPerFrameServer = 30;
		/// <summary>
		/// Written on the server through Network_currentSyncedSegmentName so the dirty bit is set;
		/// clients also assign the field directly when they start loading, so
		/// PostSegmentSpawnClient reports the segment they loaded.
		/// </summary>
		[SyncVar] private string _currentSyncedSegmentName;

        /// <summary>
        /// Set in Awake; the first instance to wake keeps it.
        /// </summary>
        public static NetworkedSegmentManager Instance { get; private set; }

		/// <summary>
		/// Name from an RpcSpawnSegment that arrived while the client was loading; empty or null
		/// means nothing is queued. It holds one name only, so a second spawn RPC during the same
		/// load replaces the first.
		/// </summary>
		string _awaitingSegmentToSpawnName = string.Empty;
		/// <summary>
		/// Block indices from RpcDestroyBlock that arrived while loading;
		/// TryCheckIfShouldDestroyBlocks destroys them in arrival order and then clears the list.
		/// </summary>
		readonly List<byte> _awaitingDestroyedBlocksIndexes = new List<byte>();
        /// <summary>
        /// Raised once a client that joined during a running round has loaded all segments, before
        /// queued destructions are replayed.
        /// </summary>
        public static event System.Action ClientJoinedActiveRound;
        public static event System.Action ClientReconnectedDuringSameRound;
		/// <summary>
		/// Raised on the server after a spawned segment is fully in place and the bounds are
		/// updated, before clients are told by RPC.
		/// </summary>
		public static event System.Action PostSegmentSpawnServer;
		/// <summary>
		/// Raised at the end of each successful UpdateBounds with the new bounds.
		/// </summary>
		public static event Action<Bounds> GameBoundsChanged;

		/// <summary>
		/// Carries the current segment name plus the centre and extents of ActiveGameBounds after a
		/// client finishes loading.
		/// </summary>
		public delegate void PostSegmentSpawnClientDelegate(string segmentName, Vector3 center, Vector3 extents);
		public static event PostSegmentSpawnClientDelegate PostSegmentSpawnClient;

		/// <summary>
		/// True from the start of a client spawn until OnCompletedLoadingSegment or
		/// OnCompletedLoadingAllSegments; ResetSegmentClient also clears it.
		/// </summary>
		public bool IsClientLoadingSegment { get; private set; }
		/// <summary>
		/// Recomputed by UpdateBounds from the first and last blocks.
		/// </summary>
		public Bounds ActiveGameBounds { get; set; }

        /// <summary>
        /// A duplicate removes only this component, not its GameObject, and returns before touching
        /// Instance.
        /// </summary>
        void Awake()
		{
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}
			Instance = this;
		}

		#region Server
		/// <summary>
		/// Initialises SegmentManager in server mode, then subscribes to block destruction and
		/// player login or reconnection so those events can be mirrored to clients.
		/// </summary>
		public override void OnStartServer()
		{
			base.OnStartServer();

			SegmentManager.Init(isServer:true, numberOfElementsPerFrame:_numberOfElementsToSpawnPerFrameServer);
            ScorchedEarthManager.Instance.BlockDestroyed += OnBlockDestroyed;
			PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
            PlayerControllerServer.PlayerReconnected += OnPlayerReconnected;
		}

		[Server]
		private void OnBlockDestroyed(byte blockIndex)
		{
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::OnBlockDestroyed(System.Byte)' called on client");
                return;
            }

			// Index 0 is rejected and never forwarded.
			if (blockIndex == 0)
			{
				Debug.LogError("Tried to destroy block with index 0. block doesn't exist.");
				return;
			}
			// Clients are told first; the server then recomputes its own bounds from
			// SegmentManager.
			CallRpcDestroyBlock(blockIndex);
			UpdateBounds();
		}

		[Server]
		private void OnPlayerLoggedIn(PlayerControllerServer playerController)
		{
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::OnPlayerLoggedIn(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
                return;
            }

            // Bots are skipped; only human players receive the snapshot.
            if (playerController.IsBot)
            {
				return;
            }

			NetworkConnection connectionToClient = playerController.connectionToClient;
			// Gathers the server's current level state so the client can rebuild it, for example
			// segment names ["A","B"], first block 4 and building offset 12.
			ushort[] deadBuildingsIndexArray = BuildingManager.Instance.GetDeadBuildingsIndexArray();

			var activeSegmentsNames = SegmentManager.ActiveSegmentsNames.ToArray();
			var lastDestroyedBlockIndex = SegmentManager.LastDestroyedBlockIndex;
			var segmentManagerBuildingOffset = SegmentManager.BuildingIndexOffset;

			// A TargetRPC goes only to this player's connection, not to every client.
			CallTargetPlayerLoggedIn(connectionToClient, activeSegmentsNames, deadBuildingsIndexArray, lastDestroyedBlockIndex, segmentManagerBuildingOffset, RoundData.RoundId);
		}

		/// <summary>
		/// Sends the same snapshot as OnPlayerLoggedIn, but the client handler compares round ids
		/// to choose between a full rebuild and replaying destructions.
		/// </summary>
		[Server]
		private void OnPlayerReconnected(PlayerControllerServer playerController)
		{
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::OnPlayerReconnected(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
                return;
            }

            if (playerController.IsBot)
            {
                return;
            }

            NetworkConnection connectionToClient = playerController.connectionToClient;
			ushort[] deadBuildingsIndexArray = BuildingManager.Instance.GetDeadBuildingsIndexArray();

			var activeSegmentsNames = SegmentManager.ActiveSegmentsNames.ToArray();
			var lastDestroyedBlockIndex = SegmentManager.LastDestroyedBlockIndex;
			var segmentManagerBuildingOffset = SegmentManager.BuildingIndexOffset;

            CallTargetPlayerReconnected(connectionToClient, activeSegmentsNames, deadBuildingsIndexArray, lastDestroyedBlockIndex, segmentManagerBuildingOffset, RoundData.RoundId);
        }

		/// <summary>
		/// With no name given, the segment is chosen by RoundData.CurrentSegmentDifficulty. Returns
		/// null when the server is not active; otherwise the promise resolves only after the whole
		/// spawn sequence in the coroutine has run.
		/// </summary>
		[Server]
        public IPromise SpawnSegmentServerPromise(string segmentName = "")
		{
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'RSG.IPromise Assets.Scripts.Managers.NetworkedSegmentManager::SpawnSegmentServerPromise(System.String)' called on client");
                return default(IPromise);
            }

            var promise = new Promise();
			var segmentData = !segmentName.IsNullOrEmpty() ? SegmentManager.GetSegment(segmentName) : SegmentManager.GetSegment(RoundData.CurrentSegmentDifficulty);
			// Assigning through the property marks the SyncVar dirty so clients receive the new
			// name.
			Network_currentSyncedSegmentName = segmentData.name;
			StartCoroutine(SpawnSegmentServerCoroutine(segmentData, promise));
			Debug.Log("Spawning new segment: " + segmentData.name);
			return promise;
		}

		/// <summary>
		/// Waits for SegmentManager.SpawnSegment to finish across frames, then updates bounds,
		/// raises the server event, tells clients, and only then resolves. On a host the RPC
		/// reaches RpcSpawnSegment, which completes the host client's load directly.
		/// </summary>
		[Server]
        private System.Collections.IEnumerator SpawnSegmentServerCoroutine(SegmentData segmentData, Promise promise)
		{
            yield return SegmentManager.SpawnSegment(segmentData);
			UpdateBounds();
			PostSegmentSpawnServer.SafeInvoke();
            CallRpcSpawnSegment(segmentData.name);
			promise.Resolve();
		}

		/// <summary>
		/// Clears round data, segments and buildings on the server, then tells pure clients to do
		/// the same; bounds are not recomputed here.
		/// </summary>
		[Server]
		public void ResetSegmentServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::ResetSegmentServer()' called on client");
                return;
            }

            RoundData.Reset();
			SegmentManager.DestroyAllSegments();
			BuildingManager.Instance.Cleanup();
			CallRpcResetSegment();
		}

		#endregion

		#region Client

		/// <summary>
		/// A host adds a ClientOnly spawn authority to the SegmentManager already initialised by
		/// OnStartServer, while a pure client initialises it in client mode with the client spawn
		/// rate.
		/// </summary>
		public override void OnStartClient()
		{
			base.OnStartClient();

            if (isServer) //Is Host
            {
                //Register host client as a segment node if IsHost
                SegmentManager.AddSpawnAuthority(SpawnAuthorityType.ClientOnly);
            }
            else
            {
                SegmentManager.Init(false, _numberOfElementsToSpawnPerFrameClient);
            }
		}

		/// <summary>
		/// Host clients return early because OnBlockDestroyed already ran on the server side.
		/// During a load the index is queued instead, so it is applied after the segment's blocks
		/// exist.
		/// </summary>
		[ClientRpc(channel = 4)]
		[Client]
		private void RpcDestroyBlock(byte blockIndex)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::RpcDestroyBlock(System.Byte)' called on server");
                return;
            }

            if (isServer)
			{
				return;
			}

			if (IsClientLoadingSegment)
			{
				_awaitingDestroyedBlocksIndexes.Add(blockIndex);
				return;
			}

			SegmentManager.DestroyBlock(blockIndex);
            UpdateBounds();
        }

		/// <summary>
		/// The loading flag is set before the coroutine starts so any RPC arriving during the load
		/// is queued. Returns null when no client is active; callers attach
		/// OnCompletedLoadingSegment with Done.
		/// </summary>
		[Client]
        private IPromise InternalSpawnSegmentClient(string segmentName)
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'RSG.IPromise Assets.Scripts.Managers.NetworkedSegmentManager::InternalSpawnSegmentClient(System.String)' called on server");
                return default(IPromise);
            }

            var promise = new Promise();
			IsClientLoadingSegment = true;
			_currentSyncedSegmentName = segmentName;
			StartCoroutine(SpawnSegmentClientCoroutine(segmentName, promise));
			Debug.Log("Client is spawning a segment");
			return promise;
		}

		/// <summary>
		/// The promise resolves once SegmentManager.SpawnClientSegment has finished yielding.
		/// </summary>
		[Client]
        IEnumerator SpawnSegmentClientCoroutine(string segmentName, Promise promise)
		{
            yield return SegmentManager.SpawnClientSegment(segmentName);
			promise.Resolve();
		}

		/// <summary>
		/// Wipes the client level first (which also clears the loading flag and both queues), then
		/// marks loading again. segmentsNames must hold at least one name; its last entry becomes
		/// the current segment name.
		/// </summary>
		[Client]
        private IPromise InternalSpawnSegmentsClient(string[] segmentsNames, byte firstBlockIndex, ushort buildingIndexOffset)
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'RSG.IPromise Assets.Scripts.Managers.NetworkedSegmentManager::InternalSpawnSegmentsClient(System.String[],System.Byte,System.UInt16)' called on server");
                return default(IPromise);
            }

            var promise = new Promise();
			ResetSegmentClient();
			IsClientLoadingSegment = true;
			_currentSyncedSegmentName = segmentsNames[segmentsNames.Length - 1];
			StartCoroutine(SpawnSegmentsClientCoroutine(segmentsNames, firstBlockIndex, buildingIndexOffset, promise));
            return promise;
		}

		/// <summary>
		/// Builds all listed segments starting from the server's first block index and building
		/// offset, then resolves.
		/// </summary>
		[Client]
        private IEnumerator SpawnSegmentsClientCoroutine(string[] segmentsNames, byte firstBlockIndex, ushort buildingIndexOffset, Promise promise)
		{
            yield return SegmentManager.SpawnClientSegments(segmentsNames, firstBlockIndex, buildingIndexOffset);
			promise.Resolve();
		}

		/// <summary>
		/// Brings an already loaded level up to date without rebuilding. It destroys every block
		/// between the client's current first block and the server's first block, then applies the
		/// building offset and dead buildings, recomputes bounds and raises
		/// ClientReconnectedDuringSameRound.
		/// </summary>
		[Client]
		private void ClientReconnectedDuringSameRoundAndSegment(ushort[] deadBuildingIndexArray, byte serverFirstBlockIndex, ushort buildingIndexOffset)
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::ClientReconnectedDuringSameRoundAndSegment(System.UInt16[],System.Byte,System.UInt16)' called on server");
                return;
            }

            // A local list, so the shared queue of blocks destroyed during loading is left alone.
            var awaitingDestroyedBlocksIndexes = new List<byte>();

			SegmentManager.Block? firstBlock = SegmentManager.GetFirstBlock();

			if (firstBlock == null)
			{
				Debug.LogError("No first block in segment manager on user reconnection!");
				return;
			}

			byte lastDestroyedBlockIndex = firstBlock.Value.Index;

			// Example: client first block 3 and server first block 6 queues 3, 4 and 5; if the
			// client is already at or past the server index, the loop adds nothing.
			for (byte i = lastDestroyedBlockIndex; i < serverFirstBlockIndex; i++)
				awaitingDestroyedBlocksIndexes.Add(i);

			TryCheckIfShouldDestroyBlocks(awaitingDestroyedBlocksIndexes);

			BuildingManager.Instance.SetClientBuildingIndexOffset(buildingIndexOffset);

			if (deadBuildingIndexArray.IsNullOrEmpty() == false)
			{
				BuildingManager.Instance.DestroyClientBuildingsOnLogin(deadBuildingIndexArray);
			}

			UpdateBounds();

			ClientReconnectedDuringSameRound.SafeInvoke();
		}

		/// <summary>
		/// Completion path for a multi-segment load. The order is: clear the flag, hide the loading
		/// UI, replay queued destructions, destroy dead buildings, start any queued segment,
		/// recompute bounds and notify listeners. A host reaches it directly from
		/// TargetPlayerLoggedIn.
		/// </summary>
		[Client]
		private void OnCompletedLoadingAllSegments(ushort[] deadBuildingIndexArray)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::OnCompletedLoadingAllSegments(System.UInt16[])' called on server");
                return;
            }

            //Loading ended
            IsClientLoadingSegment = false;
            MonoSingleton<GameUIManager>.instance.HideLoading();

            TryCheckIfShouldDestroyBlocks(_awaitingDestroyedBlocksIndexes);

			if (deadBuildingIndexArray.IsNullOrEmpty() == false)
			{
				BuildingManager.Instance.DestroyClientBuildingsOnLogin(deadBuildingIndexArray);
			}

			// May start a new load and set IsClientLoadingSegment back to true; the bounds below
			// then reflect the blocks present at this moment.
			TryCheckIfShouldSpawnAnotherSegment();

			UpdateBounds();

			// PostSegmentSpawnClient is null when no listener has subscribed.
			if (PostSegmentSpawnClient != null) //Null when Client alone
            {
				PostSegmentSpawnClient(_currentSyncedSegmentName, ActiveGameBounds.center, ActiveGameBounds.extents);
			}
		}

		/// <summary>
		/// Completion path for a single segment; unlike the multi-segment path it has no
		/// dead-building array and instead asks BuildingManager to destroy buildings already
		/// awaiting destruction.
		/// </summary>
		[Client]
		private void OnCompletedLoadingSegment()
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::OnCompletedLoadingSegment()' called on server");
                return;
            }

            MonoSingleton<GameUIManager>.instance.HideLoading();

            IsClientLoadingSegment = false;
			TryCheckIfShouldDestroyBlocks(_awaitingDestroyedBlocksIndexes);
			BuildingManager.Instance.TryDestroyBuildingsAwaitingDestruction();
			TryCheckIfShouldSpawnAnotherSegment();
			UpdateBounds();

            if (PostSegmentSpawnClient != null) //Null when Client alone
            {
				PostSegmentSpawnClient(_currentSyncedSegmentName, ActiveGameBounds.center, ActiveGameBounds.extents);
			}
		}

		[ClientRpc(channel = 4)]
		[Client]
		private void RpcSpawnSegment(string segmentName)
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::RpcSpawnSegment(System.String)' called on server");
                return;
            }

            // The host spawned this segment through the server coroutine: its client has it loaded.
            if (isServer)
			{
				// Runs the completion steps without loading, so the host still replays queues,
				// updates bounds and raises PostSegmentSpawnClient.
				OnCompletedLoadingSegment();
				return;
			}

			// Only the latest name is kept; it is spawned from TryCheckIfShouldSpawnAnotherSegment
			// once the current load completes.
			if (IsClientLoadingSegment)
			{
				_awaitingSegmentToSpawnName = segmentName;
				return;
			}
			InternalSpawnSegmentClient(segmentName).Done(OnCompletedLoadingSegment);
		}

		[ClientRpc(channel = 4)]
		[Client]
		private void RpcResetSegment()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::RpcResetSegment()' called on server");
                return;
            }

            // A host returns because ResetSegmentServer already cleared the shared state.
            if (isServer)
			{
				return;
			}

			ResetSegmentClient();
		}

		/// <summary>
		/// Destroys the given indices in list order and then clears the list passed in; given
		/// _awaitingDestroyedBlocksIndexes, this empties the shared queue. A null or empty list
		/// does nothing.
		/// </summary>
		[Client]
		private void TryCheckIfShouldDestroyBlocks(List<byte> awaitingDestroyedBlocksIndexes)
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::TryCheckIfShouldDestroyBlocks(System.Collections.Generic.List`1<System.Byte>)' called on server");
                return;
            }

            if (awaitingDestroyedBlocksIndexes.IsNullOrEmpty())
				return;

			foreach (var baby in awaitingDestroyedBlocksIndexes)
			{
				SegmentManager.DestroyBlock(baby);
			}
			awaitingDestroyedBlocksIndexes.Clear();
		}

		[Client]
		private void TryCheckIfShouldSpawnAnotherSegment()
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::TryCheckIfShouldSpawnAnotherSegment()' called on server");
                return;
            }

            // Runs only while the game state is running; otherwise a queued name stays until a
            // later completion or a reset clears it.
            if (!CobraStateMachine.Instance.GameState.IsRunningState() || string.IsNullOrEmpty(_awaitingSegmentToSpawnName))
				return;
			var nameCopy = _awaitingSegmentToSpawnName;
			// Cleared before the spawn starts so the same name is not started twice; null and
			// empty both read as nothing queued.
			_awaitingSegmentToSpawnName = null;
			InternalSpawnSegmentClient(nameCopy).Done(OnCompletedLoadingSegment);
		}

		/// <summary>
		/// Drops both queues, destroys all client segments and buildings, and ends any loading
		/// state.
		/// </summary>
		[Client]
		private void ResetSegmentClient()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.NetworkedSegmentManager::ResetSegmentClient()' called on server");
                return;
            }

            _awaitingDestroyedBlocksIndexes.Clear();
			_awaitingSegmentToSpawnName = string.Empty;
			SegmentManager.DestroyAllSegments();
			BuildingManager.Instance.Cleanup();
			IsClientLoadingSegment = false;
		}

		/// <summary>
		/// A host's client already has the server's segments, so it only runs the completion steps
		/// with the dead buildings. A pure client loads the snapshot only when the game is running;
		/// otherwise it returns with nothing loaded.
		/// </summary>
		[TargetRpc(channel = 4)]
		private void TargetPlayerLoggedIn(NetworkConnection connectionToClient, string[] activeSegmentNames, ushort[] deadBuildingsIndexArray, byte firstBlockIndex, ushort buildingIndexOffset, string roundId)
		{
			//Server Enters too: the host's client shares the server's segments, loaded already
            if (isServer)
            {
                OnCompletedLoadingAllSegments(deadBuildingsIndexArray);
                return;
            }

            //Client is joining an ongoing session

            //Check if joining ongoing session
            if (!TryCheckIfClientIsJoiningOngoingSession()) return;

            // Stored before loading so a later reconnect in this round compares equal in
            // TargetPlayerReconnected.
            RoundData.SetRoundId(roundId); //Update RoundData.RoundId to the session RoundId

            // ClientJoinedActiveRound fires before OnCompletedLoadingAllSegments, so its listeners
            // run while IsClientLoadingSegment is still true and before queued destructions are
            // replayed.
            InternalSpawnSegmentsClient(activeSegmentNames, firstBlockIndex, buildingIndexOffset).Done(() =>
			{
				ClientJoinedActiveRound.SafeInvoke();

				OnCompletedLoadingAllSegments(deadBuildingsIndexArray);
			});
		}
		
		/// <summary>
		/// The host returns without changes. A pure client that finds a different round id rebuilds
		/// fully as on login; with the same round id it only replays the missing destructions.
		/// </summary>
		[TargetRpc(channel = 4)]
		private void TargetPlayerReconnected(NetworkConnection connectionToClient, string[] activeSegmentNames, ushort[] deadBuildingsIndexArray, byte firstBlockIndex, ushort buildingIndexOffset, string roundId)
		{
			//Server Enters too , just return
            if (isServer)
            {
                return;
            }

            //Check if joining ongoing session
            if (!TryCheckIfClientIsJoiningOngoingSession()) return;

            if (roundId != RoundData.RoundId) //If Reconnected on the next round
            {
				RoundData.SetRoundId(roundId); //Update RoundData.RoundId to the session RoundId

				InternalSpawnSegmentsClient(activeSegmentNames, firstBlockIndex, buildingIndexOffset).Done(() =>
				{
					ClientJoinedActiveRound.SafeInvoke();

					OnCompletedLoadingAllSegments(deadBuildingsIndexArray);
				});
			}
			else //Reconnected in the same round
			{
				ClientReconnectedDuringSameRoundAndSegment(deadBuildingsIndexArray, firstBlockIndex, buildingIndexOffset);
			}
			
        }


        #endregion

        /// <summary>
        /// Returns true only when a client is active and the game state is running.
        /// </summary>
        [Client]
        private bool TryCheckIfClientIsJoiningOngoingSession()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Boolean Assets.Scripts.Managers.NetworkedSegmentManager::TryCheckIfClientIsJoiningOngoingSession()' called on server");
                return false;
            }

            if (CobraStateMachine.Instance.GameState.IsRunningState()) //If joining ongoing session
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Static events are cleared only by the singleton, so destroying a duplicate leaves them
        /// in place. Every instance unsubscribes; removing a handler that was never added changes
        /// nothing, which also covers pure clients that never subscribed to server events.
        /// </summary>
        void OnDestroy()
		{
			if (Instance == this)
			{
				PostSegmentSpawnServer = null;
				PostSegmentSpawnClient = null;
				ClientJoinedActiveRound = null;
				ClientReconnectedDuringSameRound = null;
				GameBoundsChanged = null;
			}
			ScorchedEarthManager.Instance.BlockDestroyed -= OnBlockDestroyed;
			PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
			PlayerControllerServer.PlayerReconnected -= OnPlayerReconnected;
        }

		/// <summary>
		/// Spans the bounds from the left edge of the first block to the right edge of the last.
		/// Example: first block at x 0 width 10 and last at x 40 width 10 give min -5 and max 45,
		/// so centre 20 and size 50. The y centre is 0 and the height is the segment depth. If
		/// either block is missing the bounds are left unchanged and nothing is notified.
		/// </summary>
		private void UpdateBounds()
		{
			Debug.Log("Updating bounds");
			var lastBlock = SegmentManager.GetLastBlock();
			var firstBlock = SegmentManager.GetFirstBlock();
			if (lastBlock == null || firstBlock == null)
			{
				Debug.LogError("Failed to get block data from SegmentManager");
				return;
			}

			var min = firstBlock.Value.Position.x - firstBlock.Value.Width / 2f;
			var max = lastBlock.Value.Position.x + lastBlock.Value.Width / 2f;

            var center = ((min + max) / 2);
			var size = max - min;

			Vector2 centerVector =  new Vector2(center, 0);
			Vector2 sizeVector = new Vector2(size, SegmentManager.GetSegmentDepth());

			Bounds activeGameBounds = new Bounds(Vector2Extensions.AsVector3(centerVector), Vector2Extensions.AsVector3(sizeVector));
            ActiveGameBounds = activeGameBounds;

            MonoSingleton<WallsController>.instance.WallsBounds = ActiveGameBounds;

			// CameraManager's singleton is read only when one is in the scene.
			if (FindObjectOfType<CameraManager>() != null)
			{
                MonoSingleton<CameraManager>.instance.Bounds = ActiveGameBounds;
            }

			GameBoundsChanged.SafeInvoke(ActiveGameBounds);
		}

		#region Code Generation

		/// <summary>
		/// Ids that identify each RPC in a message; the Call methods write them and the static
		/// constructor maps them to the matching Invoke handler.
		/// </summary>
		private static int kRpcRpcDestroyBlock = 1927726972;
		private static int kRpcRpcSpawnSegment = -709670044;
		private static int kRpcRpcResetSegment = -1814681953;
		private static int kTargetRpcTargetPlayerLoggedIn = -1139110864;
		private static int kTargetRpcTargetPlayerReconnected = 116700582;

		/// <summary>
		/// Registers each id with its handler so incoming messages reach the right Invoke method on
		/// this type.
		/// </summary>
		static NetworkedSegmentManager()
		{
			RegisterRpcDelegate(typeof(NetworkedSegmentManager), kRpcRpcDestroyBlock, InvokeRpcRpcDestroyBlock);
			RegisterRpcDelegate(typeof(NetworkedSegmentManager), kRpcRpcSpawnSegment, InvokeRpcRpcSpawnSegment);
			RegisterRpcDelegate(typeof(NetworkedSegmentManager), kRpcRpcResetSegment, InvokeRpcRpcResetSegment);
			RegisterRpcDelegate(typeof(NetworkedSegmentManager), kTargetRpcTargetPlayerLoggedIn, InvokeRpcTargetPlayerLoggedIn);
			RegisterRpcDelegate(typeof(NetworkedSegmentManager), kTargetRpcTargetPlayerReconnected, InvokeRpcTargetPlayerReconnected);
			NetworkCRC.RegisterBehaviour("NetworkedSegmentManager", 0);
		}

		/// <summary>
		/// The setter goes through SetSyncVar with dirty bit 1, which OnSerialize tests; writing
		/// the field directly does not mark it dirty.
		/// </summary>
		public string Network_currentSyncedSegmentName
		{
			get
			{
				return _currentSyncedSegmentName;
			}
			[param: System.Runtime.InteropServices.In] set
			{
				SetSyncVar(value, ref _currentSyncedSegmentName, 1u);
			}
		}

		/// <summary>
		/// Reads the index as a packed uint and narrows it back to byte, matching
		/// CallRpcDestroyBlock.
		/// </summary>
		protected static void InvokeRpcRpcDestroyBlock(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcDestroyBlock called on server.");
				return;
			}
			((NetworkedSegmentManager)obj).RpcDestroyBlock((byte)reader.ReadPackedUInt32());
		}

		protected static void InvokeRpcRpcSpawnSegment(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcSpawnSegment called on server.");
				return;
			}
			((NetworkedSegmentManager)obj).RpcSpawnSegment(reader.ReadString());
		}

		protected static void InvokeRpcRpcResetSegment(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcResetSegment called on server.");
				return;
			}
			((NetworkedSegmentManager)obj).RpcResetSegment();
		}

		/// <summary>
		/// Reads the arguments in the order CallTargetPlayerLoggedIn writes them; the connection
		/// argument is the local ready connection, not read from the message.
		/// </summary>
		protected static void InvokeRpcTargetPlayerLoggedIn(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("TargetRPC TargetPlayerLoggedIn called on server.");
				return;
			}
			((NetworkedSegmentManager)obj).TargetPlayerLoggedIn(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadArrayString_None(reader), Unity.GeneratedNetworkCode._ReadArrayUInt16_None(reader), (byte)reader.ReadPackedUInt32(), (ushort)reader.ReadPackedUInt32(), reader.ReadString());
		}

		/// <summary>
		/// Same read order as CallTargetPlayerReconnected writes.
		/// </summary>
		protected static void InvokeRpcTargetPlayerReconnected(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("TargetRPC TargetPlayerReconnected called on server.");
				return;
			}
			((NetworkedSegmentManager)obj).TargetPlayerReconnected(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadArrayString_None(reader), Unity.GeneratedNetworkCode._ReadArrayUInt16_None(reader), (byte)reader.ReadPackedUInt32(), (ushort)reader.ReadPackedUInt32(), reader.ReadString());
		}

		/// <summary>
		/// Writes a header, the RPC id, this object's netId and then the packed index, and sends
		/// the message on channel 4. It logs and sends nothing when no server is active.
		/// </summary>
		public void CallRpcDestroyBlock(byte blockIndex)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcDestroyBlock called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcDestroyBlock);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.WritePackedUInt32((uint)blockIndex);
			SendRPCInternal(networkWriter, 4, "RpcDestroyBlock");
		}

		/// <summary>
		/// Same layout as CallRpcDestroyBlock, with the segment name as the only argument.
		/// </summary>
		public void CallRpcSpawnSegment(string segmentName)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcSpawnSegment called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcSpawnSegment);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(segmentName);
			SendRPCInternal(networkWriter, 4, "RpcSpawnSegment");
		}

		/// <summary>
		/// Header, id and netId only; the reset carries no arguments.
		/// </summary>
		public void CallRpcResetSegment()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcResetSegment called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcResetSegment);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			SendRPCInternal(networkWriter, 4, "RpcResetSegment");
		}

		/// <summary>
		/// The argument order here must match the read order in InvokeRpcTargetPlayerLoggedIn; the
		/// message goes only to connectionToClient.
		/// </summary>
		public void CallTargetPlayerLoggedIn(NetworkConnection connectionToClient, string[] activeSegmentNames, ushort[] deadBuildingsIndexArray, byte firstBlockIndex, ushort buildingIndexOffset, string roundId)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("TargetRPC Function TargetPlayerLoggedIn called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kTargetRpcTargetPlayerLoggedIn);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			Unity.GeneratedNetworkCode._WriteArrayString_None(networkWriter, activeSegmentNames);
			Unity.GeneratedNetworkCode._WriteArrayUInt16_None(networkWriter, deadBuildingsIndexArray);
			networkWriter.WritePackedUInt32((uint)firstBlockIndex);
			networkWriter.WritePackedUInt32((uint)buildingIndexOffset);
			networkWriter.Write(roundId);
			SendTargetRPCInternal(connectionToClient, networkWriter, 4, "TargetPlayerLoggedIn");
		}

		/// <summary>
		/// Must stay in the same order as InvokeRpcTargetPlayerReconnected reads.
		/// </summary>
		public void CallTargetPlayerReconnected(NetworkConnection connectionToClient, string[] activeSegmentNames, ushort[] deadBuildingsIndexArray, byte firstBlockIndex, ushort buildingIndexOffset, string roundId)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("TargetRPC Function TargetPlayerReconnected called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kTargetRpcTargetPlayerReconnected);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			Unity.GeneratedNetworkCode.___WriteArrayString_None(networkWriter, activeSegmentNames);
			Unity.GeneratedNetworkCode.___WriteArrayUInt16_None(networkWriter, deadBuildingsIndexArray);
			networkWriter.WritePackedUInt32((uint)firstBlockIndex);
			networkWriter.WritePackedUInt32((uint)buildingIndexOffset);
			networkWriter.Write(roundId);
			SendTargetRPCInternal(connectionToClient, networkWriter, 4, "TargetPlayerReconnected");
		}

		/// <summary>
		/// A full send writes just the name with no mask. Otherwise the dirty mask is written once,
		/// followed by the name if bit 1 is set, and the return value tells whether anything
		/// changed.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			if (forceAll)
			{
				writer.Write(_currentSyncedSegmentName);
				return true;
			}
			bool result = false;
			if ((base.syncVarDirtyBits & 1u) != 0)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				writer.Write(_currentSyncedSegmentName);
				result = true;
			}
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return result;
		}

		/// <summary>
		/// Mirrors OnSerialize: the initial state holds the bare name, while later updates hold a
		/// mask and carry the name only when bit 1 is set.
		/// </summary>
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (initialState)
			{
				_currentSyncedSegmentName = reader.ReadString();
				return;
			}
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0)
			{
				_currentSyncedSegmentName = reader.ReadString();
			}
		}

		#endregion

	}
}
