/*
 * Drives the running phase of a round. On entering, the server starts the round timer and scorched
 * earth, makes monsters vulnerable, and listens for three events. Time running out or all monsters
 * dying ends the round. A destroyed defense point either ends it or sends play to intermission,
 * depending on the monster victory check. Both exits unsubscribe first. Clients only raise
 * RoundStartedClient on entry.
 */
using System;
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    public class GameRunningState : Base.BaseRunningState
    {
        /// <summary>
        /// Static, so it is shared by all instances; OnDestroy clears every subscriber.
        /// </summary>
        public static event Action RoundStartedClient;

        private Bounds _activeGameBounds;

        [Client]
        protected override void OnClientEnter()
        {
            Debug.Log("Game started on client");
            RoundStartedClient.SafeInvoke(true);
        }

        [Client]
        protected override void OnClientExit()
        {
        }

        [Server]
        protected override void OnServerEnter()
        {
            SubscribeToServerEventListeners();
            GameStartedServer();
        }

        [Server]
        protected override void OnServerExit()
        {
        }

        [Server]
        private void GameStartedServer()
        {
            Debug.Log("Started game");
            RoundTimeManager.Instance.StartTimer();
            ScorchedEarthManager.Instance.ActiveScorchedEarth();
            // Monsters can be hurt only while the round runs; both exit paths make them
            // invulnerable again.
            MonsterSpawnManager.Instance.SetAliveMonstersInvulnerable(false);
        }

        [Server]
        private void GameEndedServer()
        {
            RoundTimeManager.Instance.StopTimer();
            ScorchedEarthManager.Instance.DisableScorchedEarth();
            MonsterSpawnManager.Instance.SetAliveMonstersInvulnerable(true);
            // Unsubscribing before the state change means a second trigger cannot end the round
            // twice, for example all monsters dying after time ran out.
            ClearServerEventListeners();
            // RoundOver is set on the next frame, not inside the event handler that ended the
            // round.
            StartCoroutine(DelayedRoundOverState());
        }

        [Server]
        private void IntermissionStateServer()
        {
            ScorchedEarthManager.Instance.DisableScorchedEarth();
            MonsterSpawnManager.Instance.SetAliveMonstersInvulnerable(true);
            ClearServerEventListeners();
            CobraStateMachine.Instance.SetGlobalState(Types.GameStateType.Intermission, false);
        }

        [Server]
        private void DefensePointOnServerDestroyed()
        {
            Debug.Log("Defense point destroyed");
            // Both counters advance before the victory check runs.
            RoundData.IncrementPassedSegments();
            RoundData.IncrementCurrentSegmentDifficulty();
            if (RoundData.CheckMonstersVictory())
            {
                GameEndedServer();
            }
            else
            {
                IntermissionStateServer();
            }
        }

        [Server]
        private IEnumerator DelayedRoundOverState()
        {
            yield return null;
            CobraStateMachine.Instance.SetGlobalState(Types.GameStateType.RoundOver, false);
        }

        [Server]
        private void ClearServerEventListeners()
        {
            RoundTimeManager.TimeEndedOnServer -= GameEndedServer;
            MonsterSpawnManager.Instance.AllMonstersDead -= GameEndedServer;
            DefensePoint.ServerDestroyed -= DefensePointOnServerDestroyed;
        }

        [Server]
        private void SubscribeToServerEventListeners()
        {
            RoundTimeManager.TimeEndedOnServer += GameEndedServer;
            MonsterSpawnManager.Instance.AllMonstersDead += GameEndedServer;
            DefensePoint.ServerDestroyed += DefensePointOnServerDestroyed;
        }

        private void OnDestroy()
        {
            // Nulls the static event, which drops every subscriber, not only those added by this
            // object.
            RoundStartedClient = null;
            // Only the server subscribed to these events. Removing a handler that is no longer
            // attached has no effect, so this also works after an exit path already cleared them.
            if (WelrenexNetworkManager.IsServer)
            {
                ClearServerEventListeners();
            }
        }
    }
}
