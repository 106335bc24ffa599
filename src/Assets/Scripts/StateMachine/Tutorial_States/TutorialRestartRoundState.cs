/*
 * Restarts a tutorial round on the server: it runs the base restart, then spawns the tutorial's
 * segment, then switches the global state to Running. The client hooks and the server exit do
 * nothing beyond the role check, which logs and returns when the matching network role is
 * inactive.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialRestartRoundState : BaseRestartRoundState
	{
		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnServerEnter()' called on client");
				return;
			}
			// Then with a promise-returning callback chains the spawn, so Running is set only
			// after both the base restart and the segment spawn resolve; a rejection at either
			// step skips the transition.
			base.InternalRestartGameServer().Then(delegate
			{
				return NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(TutorialFlowManager.GetTutorialSegment());
			}).Done(delegate
			{
				CobraStateMachine.Instance.SetGlobalState(GameStateType.Running);
			});
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnServerExit()' called on client");
				return;
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnClientEnter()' called on server");
				return;
			}
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnClientExit()' called on server");
				return;
			}
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// Adds no synced fields, so it reports whatever the base serialization reports.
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
