/*
 * Starts the tutorial game on the server and strips the client HUD down for it. The server waits
 * for PlayerControllerClient.WhenLocalControllerAssigned, called with 10f, and once that promise
 * resolves it sets the global state to RestartRound. Clients hide the timer text, movement
 * joystick, fire controls, minimap, and the return-to-lobby and suicide buttons.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialStartingGameServerState : BaseStartingGameServerState
	{
		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialStartingGameServerState::OnServerEnter()' called on client");
				return;
			}
			// Done runs the transition only on resolve, so if the wait rejects, the game stays in
			// this state.
			PlayerControllerClient.WhenLocalControllerAssigned(10f).Done(delegate
			{
				CobraStateMachine.Instance.SetGlobalState(GameStateType.RestartRound);
			});
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialStartingGameServerState::OnServerExit()' called on client");
				return;
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialStartingGameServerState::OnClientEnter()' called on server");
				return;
			}
			MetaTopBarUIManager.instance.SetTimerTextVisibility(false);
			// GamePhaseIntroduceJoystickAndMoveToWaypointStep turns this joystick back on when
			// that step is entered.
			ControlManager.instance.SetMovementJoystick(false);
			ControlManager.instance.SetFireControls(false);
			GameUIManager.instance.SetMiniMap(false);
			GameUIManager.instance.SetReturnToLobbyButton(false);
			GameUIManager.instance.SetSuicideButton(false);
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialStartingGameServerState::OnClientExit()' called on server");
				return;
			}
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// Nothing of its own is serialized; the base result is returned unchanged.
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
