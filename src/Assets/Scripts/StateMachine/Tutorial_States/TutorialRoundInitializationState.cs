/*
 * Tutorial version of the round-initialization state whose four enter and exit hooks override the
 * base ones with no work besides a role check. Each [Server] hook logs a warning and returns when
 * no server is active, and each [Client] hook does the same when no client is active, so on a
 * matching role the hooks simply return.
 */
using Assets.Scripts.StateMachine.Base;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialRoundInitializationState : BaseRoundInitializationState
	{
		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRoundInitializationState::OnServerEnter()' called on client");
				return;
			}
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRoundInitializationState::OnServerExit()' called on client");
				return;
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRoundInitializationState::OnClientEnter()' called on server");
				return;
			}
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRoundInitializationState::OnClientExit()' called on server");
				return;
			}
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// No fields of its own are written; the result is whatever base.OnSerialize returns, and
		/// OnDeserialize likewise defers to the base.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool result = default(bool);
			bool flag = base.OnSerialize(writer, forceAll);
			return result || flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}
	}
}
