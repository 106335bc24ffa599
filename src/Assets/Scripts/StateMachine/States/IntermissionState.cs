/*
 * Runs the server side of the intermission between rounds and hides the respawn UI on clients. On
 * server entry it subscribes to the all-monsters-dead event and then starts a promise. That
 * promise gathers monsters at the defense point, clears units, waits a configured delay and spawns
 * a segment. When the promise completes, the state machine moves to Running, unless the monsters
 * all died first and already moved it to RoundOver. Server exit unsubscribes and offers unit
 * selection to army units. Each [Server] or [Client] method first checks that the matching network
 * role is active, and otherwise logs a warning and returns.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    public class IntermissionState : BaseNetworkedGameState
    {
        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.Intermission;
            }
        }

        [Server]
        protected override void OnServerExit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnServerExit()' called on client");
                return;
            }
            MonsterSpawnManager.Instance.AllMonstersDead -= AllMonstersDied;
            UnitSelectionControllerServer.TryShowUnitSelectionToArmyUnits();
        }

        [Server]
        protected override void OnServerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnServerEnter()' called on client");
                return;
            }
            // Subscribed before the intermission promise starts so that a wipe during the
            // intermission can still end the round; OnServerExit removes this handler, so it fires
            // only while this state is active.
            MonsterSpawnManager.Instance.AllMonstersDead += AllMonstersDied;
            IntermissionPhasePromise().Done(delegate
            {
                // Guards against a late resolve: if AllMonstersDied already switched to RoundOver,
                // or any other transition happened, the delayed completion must not force the game
                // back to Running.
                if (CobraStateMachine.Instance.CurrentGameState != this)
                {
                    return;
                }
                CobraStateMachine.Instance.SetGlobalState(GameStateType.Running);
            });
        }

        [Server]
        private void AllMonstersDied()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::AllMonstersDied()' called on client");
                return;
            }
            CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundOver);
        }

        [Client]
        protected override void OnClientEnter()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnClientEnter()' called on server");
                return;
            }
            GameUIManager.instance.HideRespawn();
        }

        [Client]
        protected override void OnClientExit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnClientExit()' called on server");
                return;
            }
        }

        [Server]
        private IPromise IntermissionPhasePromise()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'RSG.IPromise Assets.Scripts.StateMachine.States.IntermissionState::IntermissionPhasePromise()' called on client");
                return default(IPromise);
            }
            Promise promise = new Promise();
            // The defense point position is read once and shared by the teleport and revive calls,
            // so alive and revived monsters end up at the same spot.
            Vector3 position = DefensePoint.Instance.transform.position;
            MonsterSpawnManager.Instance.TryTeleportAliveMonstersToDefensePoint(position);
            MonsterSpawnManager.Instance.TryReviveMonsters(position);
            MonsterSpawnManager.Instance.HandleMonsterHealthReward();
            UnitManager.DestroyAllUnits(true, true);
            StartCoroutine(CompleteIntermissionPhase(GlobalConfigManager.instance.DefensePointDestructionAnimationDelay, promise));
            // Promise.All resolves only when both the delay promise and the segment spawn have
            // resolved, so the phase lasts as long as the slower one: with a 2 s delay and a spawn
            // that takes 5 s, Running is entered after about 5 s.
            return Promise.All(new IPromise[]
			{
				promise,
				NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(string.Empty)
			});
        }

        [Server]
        private IEnumerator CompleteIntermissionPhase(float intermissionDuration, Promise promise)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Collections.IEnumerator Assets.Scripts.StateMachine.States.IntermissionState::CompleteIntermissionPhase(System.Single,RSG.Promise)' called on client");
                return default(IEnumerator);
            }
            // The role check runs here once, when the coroutine is created; the routine below
            // carries none, and StartCoroutine drives the enumerator returned here.
            return CompleteIntermissionPhaseRoutine(intermissionDuration, promise);
        }

        private IEnumerator CompleteIntermissionPhaseRoutine(float intermissionDuration, Promise promise)
        {
            yield return new WaitForSeconds(intermissionDuration);
            promise.Resolve();
            yield break;
        }

        private void UNetVersion()
        {
        }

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
