using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.States;
using StateMachine.Base;

namespace Assets.Scripts.UI.RoundEnd
{
	/// <summary>
	/// The gameplay events that open and close the round-end screen and bring it the local player's
	/// results.
	/// </summary>
	public partial class RoundEndUiController
	{
		private void SubscribeToGameplayEvents()
		{
			BaseRoundOverState.RoundOverClient += OnClientRoundOver;
			GameRunningState.RoundStartedClient += OnClientRoundStarted;
			CobraStateMachine.GameStateChanged += OnGameStateChanged;
			PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
		}

		private void UnsubscribeFromGameplayEvents()
		{
			BaseRoundOverState.RoundOverClient -= OnClientRoundOver;
			GameRunningState.RoundStartedClient -= OnClientRoundStarted;
			CobraStateMachine.GameStateChanged -= OnGameStateChanged;
			PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
		}
	}
}
