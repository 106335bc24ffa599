using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Data;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Score;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class MatchTests : FreshProcess
    {
        private static void RunUntil(Func<bool> done, float frameSeconds)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < 10)
            {
                PlayerLoop.RunFrame(frameSeconds);
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void ServerMatchRunsFromStartThroughSelectionWithBotsAndTheTimerEndsTheRound()
        {
            var before = new HashSet<GameObject>(SceneManager.GetActiveScene().GetRootGameObjects());
            var states = new List<GameStateType>();
            var stateTimes = new List<float>();
            bool? monstersWon = null;
            Action<GameStateType> onState = state =>
            {
                states.Add(state);
                stateTimes.Add(Time.time);
            };
            global::StateMachine.Base.BaseRoundOverState.RoundOver onRoundOver = (portalsLeft, didMonstersWin, players) => monstersWon = didMonstersWin;
            // A dedicated server: no client runs in its process (a test may have left one).
            NetworkClient.ShutdownAll();
            Scene previous = SceneManager.GetActiveScene();
            try
            {
                // The game scene and the game's prefabs as the program registers them; the match runs without monsters.
                Host.HostScenes.RegisterAll();
                if (Resources.Load<TextAsset>("Data/abilities") == null)
                {
                    Resources.Register("Data/abilities", new TextAsset("{\"Abilities\":[]}"));
                }
                MonsterSpawnManager.OverrideMonsterAmount(0);
                SceneManager.LoadScene(Scenes.Game, LoadSceneMode.Additive);
                RunUntil(() => WelrenexNetworkManager.Instance != null, 0.02f);
                SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Scenes.Game));
                GlobalConfigManager.instance.InitialUnitSelectionTime = 3;
                GlobalConfigManager.instance.RoundTime = 5;
                CobraStateMachine.GameStateChanged += onState;
                global::StateMachine.Base.BaseRoundOverState.RoundOverServer += onRoundOver;

                // The scene's bots make enough players; the meta server's reply to round_started (here its failure)
                // comes in real time and the round goes on either way.
                WelrenexNetworkManager.Instance.SimpleServer();
                GameStateType[] flow = { GameStateType.StartingGameServer, GameStateType.RestartRound, GameStateType.RoundInitialization,
                    GameStateType.UnitSelection, GameStateType.Running, GameStateType.RoundOver };
                RunUntil(() => states.Count == 4, 0.02f);
                Assert.Equal(flow.Take(4), states);
                RunUntil(() => states.Count == 5, 0.25f);
                Assert.Equal(flow.Take(5), states);
                Assert.InRange(stateTimes[4] - stateTimes[3], 2.99f, 3.26f);

                // The round ends when the round time runs out, with the army the winner while segments remain.
                RunUntil(() => states.Count == 6, 0.25f);
                Assert.Equal(flow, states);
                Assert.InRange(stateTimes[5] - stateTimes[4], 4.99f, 5.51f);
                Assert.Equal(0, RoundTimeManager.Instance.RemainingTimeSyncVar);
                Assert.False(monstersWon);

                // Each of the scene's bots logged in as a bot and got the army unit it selected (army units spawn a moment into the round), bound to its controller.
                PlayerControllerServer[] bots = ServerPlayerManager.AllBotPlayers.ToArray();
                Assert.Equal(4, bots.Length);
                foreach (PlayerControllerServer bot in bots)
                {
                    Assert.True(bot.IsLoggedIn);
                    Assert.True(bot.Unit.IsArmy);
                    Assert.Same(bot, bot.Unit.PlayerController.ServerController);
                }
            }
            finally
            {
                CobraStateMachine.GameStateChanged -= onState;
                global::StateMachine.Base.BaseRoundOverState.RoundOverServer -= onRoundOver;
                MonsterSpawnManager.OverrideMonsterAmount(-1);
                SceneManager.SetActiveScene(previous);
                SceneManager.UnloadSceneAsync(Scenes.Game);
                foreach (GameObject root in previous.GetRootGameObjects())
                {
                    if (!before.Contains(root))
                    {
                        UnityEngine.Object.Destroy(root);
                    }
                }
                PlayerLoop.RunFrame(0.02f);
                NetworkServer.Shutdown();
                typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsServer)).SetValue(null, false);
            }
        }
    }
}
