/*
 * Shows another player's unit on a client and relays that unit's events from the server. On a
 * client, each frame while the game runs, Update snaps the unit to the latest snapshot for its
 * netId, keeps start/stop abilities running according to the set the server reported, and reports
 * movement and yaw to the unit. On the server, Init hooks ability registration and animator
 * triggers, and OnStartServer hooks state changes; each of these broadcasts through a Call method.
 * The static constructor registers the matching Invoke method under the same id.
 * WriteStateToNetworkWriter packs position and yaw into a snapshot.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network.Remote
{
	/// <summary>
	/// Unit that shows a player's unit as it moves in the network time space
	/// </summary>
	[Beebyte.Obfuscator.NoNeedToSkip]
	public class RemoteNetworkedUnit : BaseNetworkedUnit
	{
		/// <summary>
		/// Tracks abilities and whether they were active
		/// </summary>
		private readonly Dictionary<byte, bool> _abilityActiveTracker = new Dictionary<byte, bool>();

		/// <summary>
		/// Indices of StartEndSync abilities reported as started and not yet stopped;
		/// RpcStartStopAbilityActivated fills it and HandleUnitAbilities reads it each frame.
		/// </summary>
		private readonly HashSet<byte> _activatedStartStopAbilities = new HashSet<byte>();
		/// <summary>
		/// Position at the end of the previous HandleRemoteUnitCallbacks; it starts at zero, so the
		/// first reported delta is the whole position.
		/// </summary>
		private Vector3 _previousPosition;
		/// <summary>
		/// Yaw of the most recent snapshot, handed to RemoteUnitRotatedOnClient each frame.
		/// </summary>
		private float _targetAngle;

		[ClientRpc(channel = 5)]
		private void RpcAnimatorTriggered(string trigger)
		{
			// A missing animator is logged, but a disabled one drops the trigger silently; the
			// trigger is not queued for later.
			if (BaseUnit.Animator == null)
			{
				Debug.LogErrorFormat("Received RpcAnimatorTriggered for baseunit {0} which has no animator!", gameObject.name);
				return;
			}

			if (!BaseUnit.Animator.isActiveAndEnabled)
			{
				return;
			}

			BaseUnit.Animator.SetTrigger(trigger);
		}

		/// <summary>
		/// This and RpcImportantAbilityActivated do the same thing and differ only in channel (1
		/// against 4), matching the RegularSync and ImportantSync hooks in OnAbilityRegistered.
		/// </summary>
		[ClientRpc(channel = 1)]
		private void RpcAbilityActivated(byte abilityIndex)
		{
			ForceActivateAbility(abilityIndex);
		}

		[ClientRpc(channel = 4)]
		private void RpcImportantAbilityActivated(byte abilityIndex)
		{
			ForceActivateAbility(abilityIndex);
		}

		[ClientRpc(channel = 0)]
		public void RpcActivateSpawnEffect(bool shouldDelaySpawn)
		{
			// The message may arrive while the object is inactive, so the spawn animation waits on
			// the promise that resolves once it is active.
			gameObject.WaitForGameObjectActive()
				.Done(() => ActivateSpawnEffect(shouldDelaySpawn));
		}

		[ClientRpc(channel = 4)]
		private void RpcStartStopAbilityActivated(byte abilityIndex, bool didStart)
		{
			// Set Add and Remove are idempotent, so a repeated start or stop message leaves the
			// same state.
			if (didStart)
			{
				_activatedStartStopAbilities.Add(abilityIndex);
			}
			else
			{
				_activatedStartStopAbilities.Remove(abilityIndex);
			}
		}

		[Client]
		private void ForceActivateAbility(byte abilityIndex)
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::ForceActivateAbility(System.Byte)' called on server");
				return;
			}

			// On a host this object is also the server, where the ability already fired and raised
			// this message, so it is not forced a second time.
			if (isServer)
			{
				return;
			}

			// Until abilities are synced, the index is not looked up and the message is dropped.
			if (!BaseUnit.AreAbilitiesSynced())
			{
				return;
			}

			BaseUnit.GetAbilityByIndex(abilityIndex).ForceActivate();
		}

		[Client]
		private void ActivateSpawnEffect(bool shouldDelaySpawn)
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::ActivateSpawnEffect(System.Boolean)' called on server");
				return;
			}

			// The delay is the configured delay scaled by a random factor around 1; with delay 0.5
			// and percentage 0.2 the factor is in 0.8..1.2, giving 0.4..0.6.
			float delay = shouldDelaySpawn
				? (MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelay *
				   UnityEngine.Random.Range(1 - MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelayRandomPercentage,  1 + MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelayRandomPercentage))
				: 0f;

			BaseUnit.TryAnimateSpawn(delay);
		}

		protected override void InitSyncVars()
		{
			base.InitSyncVars();
			// The base runs first so the synced values are in place before the unit is told it is
			// synced.
			BaseUnit.OnSynced();
		}

		private void Update()
		{
			// Servers, including hosts, skip this, since they own the real unit; the order matters
			// because the callbacks measure movement from the position just snapped.
			if (!BaseUnit || WelrenexNetworkManager.IsServer)
			{
				return;
			}

			if (CobraStateMachine.Instance.GameState != GameStateType.Running)
			{
				return;
			}

			InterpolateRemotePlayer();
			HandleUnitAbilities();
			HandleRemoteUnitCallbacks();
		}

		private void HandleUnitAbilities()
		{
			if (!BaseUnit.AreAbilitiesSynced())
			{
				return;
			}

			// Every registered ability is driven every frame: TryActivate while its index is in
			// the started set, NoActivation otherwise.
			for (byte i = 0; i < BaseUnit.RegisteredAbilitiesCount; i++)
			{
				bool started = _activatedStartStopAbilities.Contains(i);

				if (started)
				{
					BaseUnit.GetAbilityByIndex(i).TryActivate(true);
				}
				else
				{
					BaseUnit.GetAbilityByIndex(i).NoActivation(true);
				}
			}
		}

		[Client]
		protected override void InternalUpdate()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::InternalUpdate()' called on server");
				return;
			}

			// Client ticks of stat modifiers and abilities run only on pure clients while the game
			// runs, like Update.
			if (!BaseUnit || WelrenexNetworkManager.IsServer)
			{
				return;
			}

			if (CobraStateMachine.Instance.GameState != GameStateType.Running)
			{
				return;
			}
			
			BaseUnit.TemporalStatModifiers.Tick();
			BaseUnit.TickAbilities(true);
		}

		/// <summary>
		/// Only a hidden unit is handled: it is shown and snapped once; a visible unit is left to
		/// the per-frame snapping in Update.
		/// </summary>
		public void HandleReceivedUnitState(RemotePlayerStateSnapshot snapshot)
		{
			if (BaseUnit.IsVisible)
			{
				return;
			}

			BaseUnit.SetVisibility(true);
			SnapToSnapshot(snapshot);
		}

		private void SnapToSnapshot(RemotePlayerStateSnapshot snapshot)
		{
			// Only yaw is replaced; pitch and roll keep their current values.
			BaseUnit.transform.position = snapshot.Position.AsVector3();
			Vector3 rotation = BaseUnit.transform.eulerAngles;
			rotation.y = snapshot.YRotation;

			BaseUnit.transform.eulerAngles = rotation;
			_targetAngle = snapshot.YRotation;
		}

		[Client]
		private void InterpolateRemotePlayer()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::InterpolateRemotePlayer()' called on server");
				return;
			}

			RemotePlayerStateSnapshot snapshot = NetworkedPlayerStateManager.Instance.GetCurrentUnitRemotePlayerState(netId.Value);
			// Null means no state has arrived yet for this netId, and the unit stays where it is.
			if (snapshot == null)
			{
				return;
			}

			SnapToSnapshot(snapshot);
		}

		[Client]
		private void HandleRemoteUnitCallbacks()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::HandleRemoteUnitCallbacks()' called on server");
				return;
			}

			if (BaseUnit == null || WelrenexNetworkManager.IsServer)
			{
				return;
			}

			// The delta is the motion since the last frame; for example, previous (1,0,2) and
			// current (1.5,0,2) report (0.5,0,0).
			BaseUnit.RemoteUnitMovedOnClient(BaseUnit.transform.position - _previousPosition);
			BaseUnit.RemoteUnitRotatedOnClient(_targetAngle);

			_previousPosition = BaseUnit.transform.position;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Teardown runs only on a connected pure client for a unit not owned locally.
			if (WelrenexNetworkManager.Instance == null ||
			    !WelrenexNetworkManager.Instance.IsConnected ||
			    !WelrenexNetworkManager.IsClient ||
			    WelrenexNetworkManager.IsServer ||
			    BaseUnit == null ||
			    BaseUnit.IsMine)
			{
				return;
			}

			// The loop always takes index 0, so it ends only if UnitStateChangedCalled removes
			// that state from UnitStates on each call.
			while (BaseUnit.UnitStates.Count > 0)
			{
				UnitState state = BaseUnit.UnitStates[0];
				BaseUnit.UnitStateChangedCalled(state, false, true);
			}

			BaseUnit.UnitStates.Clear();

			// The unit is hidden afterwards; HandleReceivedUnitState shows it again when it next
			// receives a state while hidden.
			BaseUnit.SetVisibility(false);
		}

		#region Server Methods

		public override void OnStartServer()
		{
			base.OnStartServer();
			BaseUnit.UnitStateChanged += OnUnitStateChanged;
		}

		private void OnUnitStateChanged(bool didAdd, UnitState unitState)
		{
			// The change goes to every client, unlike LocalNetworkedUnit, which targets only the
			// owner's connection.
			CallRpcUnitStateChanged(didAdd, unitState);
		}

		[ClientRpc(channel = 0)]
		private void RpcUnitStateChanged(bool didAdd, UnitState unitState)
		{
			BaseUnit.UnitStateChangedCalled(unitState, didAdd, false);
		}

		public void WriteStateToNetworkWriter(NetworkWriter networkWriter)
		{
			RemotePlayerStateSnapshot snapshot = new RemotePlayerStateSnapshot();
			snapshot.Position = BaseUnit.transform.position.ToVector2();
			// The cast drops the fraction: a yaw of 271.8 is sent as 271; eulerAngles.y stays
			// below 360, so it fits a short.
			snapshot.YRotation = (short)BaseUnit.transform.eulerAngles.y;
			snapshot.NetId = netId;

			snapshot.Write(networkWriter);
		}

		[Server]
		private void OnAbilityRegistered(BaseAbility ability, int index)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::OnAbilityRegistered(Assets.Scripts.Abilities.BaseAbility,System.Int32)' called on client");
				return;
			}

			// The index travels as a byte, so it is valid only in 0–255; Dictionary.Add throws if
			// the same index is registered twice.
			byte byteIndex = (byte)index;
			_abilityActiveTracker.Add(byteIndex,false);

			switch (ability.AbilitySyncType)
			{
				case AbilitySyncType.RegularSync:
					ability.Activated += () =>
					{
						// Unity's bool on this is false once the component is destroyed; a
						// destroyed or inactive object sends nothing.
						if (!this || gameObject == null || transform == null || !gameObject.activeInHierarchy)
						{
							return;
						}

						CallRpcAbilityActivated(byteIndex);
					};
					break;
				case AbilitySyncType.ImportantSync:
					ability.Activated += () =>
					{
						if (!this || gameObject == null || transform == null || !gameObject.activeInHierarchy)
						{
							return;
						}

						CallRpcImportantAbilityActivated(byteIndex);
					};
					break;
				case AbilitySyncType.StartEndSync:
					ability.Activated += () =>
					{
						if (!this || gameObject == null || transform == null || !gameObject.activeInHierarchy)
						{
							return;
						}

						// While an activation span is open, repeated Activated events send
						// nothing, so clients get one start per span; Deactivated always sends a
						// stop.
						if (_abilityActiveTracker[byteIndex])
						{
							return;
						}

						_abilityActiveTracker[byteIndex] = true;
						CallRpcStartStopAbilityActivated(byteIndex,true);
					};
					ability.Deactivated += () =>
					{
						if (!this || gameObject == null || transform == null || !gameObject.activeInHierarchy)
						{
							return;
						}

						_abilityActiveTracker[byteIndex] = false;

						CallRpcStartStopAbilityActivated(byteIndex, false);
					};
					break;
				case AbilitySyncType.NoSync:
					break;
				default:
					// An unhandled sync type throws instead of leaving the ability silently
					// unsynced.
					throw new ArgumentOutOfRangeException();
			}
		}

		protected override bool Init()
		{
			if (!base.Init())
			{
				return false;
			}

			// Clients return success without hooks, because only the server raises these relays.
			if (!BaseUnit.isServer)
			{
				return true;
			}

			BaseUnit.AbilityRegisteredHandler(OnAbilityRegistered);
			BaseUnit.UnitNetworkedAnimatorTriggered += BaseUnitNetworkedOnUnitNetworkedAnimatorTriggered;

			return true;
		}

		private void BaseUnitNetworkedOnUnitNetworkedAnimatorTriggered(string trigger)
		{
			CallRpcAnimatorTriggered(trigger);
		}

		#endregion

		#region Code Generation

		/// <summary>
		/// Each id is written by its Call method and used as the dispatch key for its Invoke
		/// method, so a pair must keep the same value.
		/// </summary>
		static int kRpcRpcAnimatorTriggered = 1451400559;
		static int kRpcRpcAbilityActivated = -1663737944;
		static int kRpcRpcImportantAbilityActivated = -1954144952;
		static int kRpcRpcActivateSpawnEffect = -1197176200;
		static int kRpcRpcStartStopAbilityActivated = -687722326;
		static int kRpcRpcUnitStateChanged = -1930353560;

		private void UNetVersion()
		{
		}

		static RemoteNetworkedUnit()
		{
			RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcAnimatorTriggered, InvokeRpcRpcAnimatorTriggered);
			RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcAbilityActivated, InvokeRpcRpcAbilityActivated);
			RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcImportantAbilityActivated, InvokeRpcRpcImportantAbilityActivated);
			RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcActivateSpawnEffect, InvokeRpcRpcActivateSpawnEffect);
			RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcStartStopAbilityActivated, InvokeRpcRpcStartStopAbilityActivated);
			RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcUnitStateChanged, InvokeRpcRpcUnitStateChanged);
			NetworkCRC.RegisterBehaviour("RemoteNetworkedUnit", 0);
		}

		/// <summary>
		/// Each Invoke method reads its arguments in the exact order its Call method writes them;
		/// ability indices come back from packed uints and are cast to byte.
		/// </summary>
		protected static void InvokeRpcRpcAnimatorTriggered(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcAnimatorTriggered called on server.");
				return;
			}

			((RemoteNetworkedUnit)obj).RpcAnimatorTriggered(reader.ReadString());
		}

		protected static void InvokeRpcRpcAbilityActivated(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcAbilityActivated called on server.");
				return;
			}

			((RemoteNetworkedUnit)obj).RpcAbilityActivated((byte) reader.ReadPackedUInt32());
		}

		protected static void InvokeRpcRpcImportantAbilityActivated(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcImportantAbilityActivated called on server.");
				return;
			}

			((RemoteNetworkedUnit)obj).RpcImportantAbilityActivated((byte)reader.ReadPackedUInt32());
		}

		protected static void InvokeRpcRpcActivateSpawnEffect(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcActivateSpawnEffect called on server.");
				return;
			}

			((RemoteNetworkedUnit)obj).RpcActivateSpawnEffect(reader.ReadBoolean());
		}

		protected static void InvokeRpcRpcStartStopAbilityActivated(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcStartStopAbilityActivated called on server.");
				return;
			}

			((RemoteNetworkedUnit)obj).RpcStartStopAbilityActivated((byte) reader.ReadPackedUInt32(), reader.ReadBoolean());
		}

		protected static void InvokeRpcRpcUnitStateChanged(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcUnitStateChanged called on server.");
				return;
			}

			((RemoteNetworkedUnit)obj).RpcUnitStateChanged(reader.ReadBoolean(), Unity.GeneratedNetworkCode._ReadUnitState_None(reader));
		}

		/// <summary>
		/// Each Call method writes the same header (two shorts, packed id, netId) before its
		/// arguments; the channel passed to SendRPCInternal equals the channel on the matching
		/// attribute.
		/// </summary>
		public void CallRpcAnimatorTriggered(string trigger)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcAnimatorTriggered called on client.");
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcAnimatorTriggered);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(trigger);
			SendRPCInternal(networkWriter, 5, "RpcAnimatorTriggered");
		}

		public void CallRpcAbilityActivated(byte abilityIndex)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcAbilityActivated called on client.");
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcAbilityActivated);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.WritePackedUInt32((uint)abilityIndex);
			SendRPCInternal(networkWriter, 1, "RpcAbilityActivated");
		}

		public void CallRpcImportantAbilityActivated(byte abilityIndex)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcImportantAbilityActivated called on client.");
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcImportantAbilityActivated);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.WritePackedUInt32((uint)abilityIndex);
			SendRPCInternal(networkWriter, 4, "RpcImportantAbilityActivated");
		}

		public void CallRpcActivateSpawnEffect(bool shouldDelaySpawn)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcActivateSpawnEffect called on client.");
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcActivateSpawnEffect);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(shouldDelaySpawn);
			SendRPCInternal(networkWriter, 0, "RpcActivateSpawnEffect");
		}

		public void CallRpcStartStopAbilityActivated(byte abilityIndex, bool didStart)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcStartStopAbilityActivated called on client.");
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcStartStopAbilityActivated);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.WritePackedUInt32((uint)abilityIndex);
			networkWriter.Write(didStart);
			SendRPCInternal(networkWriter, 4, "RpcStartStopAbilityActivated");
		}

		public void CallRpcUnitStateChanged(bool didAdd, UnitState unitState)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcUnitStateChanged called on client.");
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kRpcRpcUnitStateChanged);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(didAdd);
			Unity.GeneratedNetworkCode._WriteUnitState_None(networkWriter, unitState);
			SendRPCInternal(networkWriter, 0, "RpcUnitStateChanged");
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool flag = false;
			// No sync variables are declared here, so only the base decides whether anything was
			// written.
			return base.OnSerialize(writer, forceAll) || flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}

		#endregion
	}
}
