/*
 * Concrete round-restart state. On the server it tears the round down, spawns a new segment and
 * then moves the game to RoundInitialization. On clients it clears the unit play counters and
 * frees memory. Both exit hooks only run their guards.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    public class GameRestartRoundState : BaseRestartRoundState
    {
        [Server]
        protected override void OnServerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnServerEnter()' called on client");
                return;
            }
            // Then waits for the promise returned by SpawnSegmentServerPromise before continuing.
            // The switch to RoundInitialization happens in Done, so it runs only after the segment
            // spawn resolves; if any step rejects, the state is not changed.
            InternalRestartGameServer().Then(() => NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(string.Empty)).Done(()=> CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundInitialization, false));
        }

        [Server]
        protected override void OnServerExit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnServerExit()' called on client");
                return;
            }
        }

        [Client]
        protected override void OnClientEnter()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnClientEnter()' called on server");
                return;
            }

            // Clears the per-unit play counter dictionary, then runs the shared GC and asset
            // unload from the base class.
            UnitManager.ClearUnitPlayCounterDictionary();
            MemoryCleanup();
        }

        [Client]
        protected override void OnClientExit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnClientExit()' called on server");
                return;
            }
        }


        #region "UNET RAW"

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Adds no synced fields; returns the base class result.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = default(bool);
            bool result2 = base.OnSerialize(writer, forceAll);
            return result || result2;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
