/*
 * Tutorial version of the running state: on the server it starts the tutorial game flow, and on
 * clients it turns the game UI on and hides the loading screen. The exit hooks do nothing past the
 * role check.
 */
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Tutorial;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialRunningState : BaseRunningState
	{
		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnServerEnter()' called on client");
				return;
			}
			// Runs only on the server after the role check; clients get their UI changes in
			// OnClientEnter instead.
			TutorialFlowManager.instance.StartGameFlow();
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnServerExit()' called on client");
				return;
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnClientEnter()' called on server");
				return;
			}
			// The game UI is enabled before the loading screen is hidden, so it is already active
			// when the loading overlay goes away.
			GameUIManager.instance.SetActive(true);
			GameUIManager.instance.HideLoading();
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnClientExit()' called on server");
				return;
			}
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// Serialization adds nothing of its own and passes the base result through.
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
