/*
 * Forwards each state change of the unit, on the server, to the client connection of the owning
 * player only, and on that client replays the change into the unit. OnStartServer subscribes
 * OnUnitStateChanged, which drops bots and players without a connection.
 * CallTargetUnitStateChanged then writes and sends the message. InvokeRpcTargetUnitStateChanged is
 * registered in the static constructor under the same id, reads the arguments back in the same
 * order and calls TargetUnitStateChanged.
 */
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network
{
	/// <summary>
	/// Observer of an unit.  A networked unit means that it will have a corresponding networked unit that is moving around at the same time.
	/// Anything that this unit does updates its networked unit.
	/// </summary>
	[Beebyte.Obfuscator.NoNeedToSkip]
	public class LocalNetworkedUnit : BaseNetworkedUnit
	{
		private void UNetVersion()
		{
		}

		public override void OnStartServer()
		{
			base.OnStartServer();
			// The subscription is made only when the server starts, so client copies never forward
			// anything.
			BaseUnit.UnitStateChanged += OnUnitStateChanged;
		}

		private void OnUnitStateChanged(bool didAdd, UnitState state)
		{
			PlayerControllerServer controller = BaseUnit.PlayerController.ServerController;

			// A bot or a missing connection leaves no client to target, so the change is not sent.
			if (controller == null ||
			    controller.IsBot || 
			    controller.connectionToClient == null
				)
			{
				return;
			}

			CallTargetUnitStateChanged(
				controller.connectionToClient,
				didAdd,
				state);
		}

		[TargetRpc(channel = 0)]
		private void TargetUnitStateChanged(NetworkConnection connection, bool didAdd, UnitState unitState)
		{
			// The false flag matches RemoteNetworkedUnit.RpcUnitStateChanged, while
			// RemoteNetworkedUnit.OnDestroy passes true when it tears states down.
			BaseUnit.UnitStateChangedCalled(unitState, didAdd, false);
		}

		protected override void InternalUpdate()
		{
		}

		#region Code Generation

		static int kTargetRpcTargetUnitStateChanged = -1975292878;
		static LocalNetworkedUnit()
		{
			// The id is the key that ties the sender to this reader, so it must stay identical on
			// both sides.
			RegisterRpcDelegate(typeof(LocalNetworkedUnit), kTargetRpcTargetUnitStateChanged, InvokeRpcTargetUnitStateChanged);
			NetworkCRC.RegisterBehaviour("LocalNetworkedUnit", 0);
		}
		
		protected static void InvokeRpcTargetUnitStateChanged(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("TargetRPC TargetUnitStateChanged called on server.");
				return;
			}
			((LocalNetworkedUnit)obj).TargetUnitStateChanged(ClientScene.readyConnection, reader.ReadBoolean(), Unity.GeneratedNetworkCode._ReadUnitState_None(reader));
		}
		
		public void CallTargetUnitStateChanged(NetworkConnection connection, bool didAdd, UnitState unitState)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("TargetRPC Function TargetUnitStateChanged called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			// Layout is two shorts, the packed id, the netId, didAdd, then the state;
			// InvokeRpcTargetUnitStateChanged reads didAdd and the state in this order, so both
			// must change together.
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)kTargetRpcTargetUnitStateChanged);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(didAdd);
			Unity.GeneratedNetworkCode._WriteUnitState_None(networkWriter, unitState);
			SendTargetRPCInternal(connection, networkWriter, 0, "TargetUnitStateChanged");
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
