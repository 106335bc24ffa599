/*
 * Waiting room before a round. The server sets up analytics, spawns bots, and waits for
 * MonsterSpawnManager to report enough players, then moves to RestartRound. Clients hide the game
 * and armory UI and show a waiting-for-players screen until the state ends.
 */
using Assets.Scripts.Analytics;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    /// <summary>
    /// This is called on Both client and server
    /// </summary>
    public class GameStartingGameServerState : Base.BaseStartingGameServerState
    {
        [Server]
        private void OnHaveEnoughPlayers()
        {
            // Unsubscribing first makes the handler act once, even if the event is raised again.
            MonsterSpawnManager.Instance.HaveEnoughPlayers -= OnHaveEnoughPlayers;
            CobraStateMachine.Instance.SetGlobalState(Types.GameStateType.RestartRound, false);
        }

        [Server]
        protected override void OnServerEnter()
        {
            MonsterSpawnManager.Instance.HaveEnoughPlayers += OnHaveEnoughPlayers;
            ServerAnalyticsManager.Init();
            GameDirector.Instance.SpawnBots(true);
        }

        [Server]
        protected override void OnServerExit()
        {
            // Covers leaving the state before the event fires; removing an already removed handler
            // does nothing.
            MonsterSpawnManager.Instance.HaveEnoughPlayers -= OnHaveEnoughPlayers;
        }

        [Client]
        protected override void OnClientEnter()
        {
            GameUIManager.instance.SetActive(false);
            GameUIManager.instance.ShowWaitingForPlayers();
            ArmoryUiManager.instance.Hide();
        }

        [Client]
        protected override void OnClientExit()
        {
            GameUIManager.instance.HideWaitingForPlayers();
        }
    }
}
