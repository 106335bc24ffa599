using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A match in the host's game scene: the server's intermission.
    /// </summary>
    public class MatchJoinTests : IDisposable
    {
        private const int Empty = 98;

        private static void RunUntil(Func<bool> done, float seconds, float frameSeconds = 1f / 30f)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                PlayerLoop.RunFrame(frameSeconds);
                System.Threading.Thread.Sleep(2);
            }
        }

        /// <summary>The game scene as the program loads it, its network manager awake and started.</summary>
        private static void LoadGameScene()
        {
            HostScenes.RegisterAll();
            NetworkClient.ShutdownAll();
            SceneManager.LoadScene(Scenes.Game);
            RunUntil(() => WelrenexNetworkManager.Instance != null && SceneManager.GetSceneByBuildIndex(Scenes.SharedElements).isLoaded, 5);
            PlayerLoop.RunFrame(1f / 30f);
            PlayerLoop.RunFrame(1f / 30f);
        }

        /// <summary>Each test starts, as a new program would, with no scene objects left by another (singletons made on demand included).</summary>
        public MatchJoinTests()
        {
            DestroySceneObjects();
        }

        private static void DestroySceneObjects()
        {
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (GameObject left in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && g.scene.name != "DontDestroyOnLoad"))
                {
                    UnityEngine.Object.Destroy(left);
                }
                PlayerLoop.RunFrame(0.02f);
            }
        }

        public void Dispose()
        {
            NetworkServer.Shutdown();
            NetworkClient.ShutdownAll();
            SceneManager.RegisterSceneLoader(Empty, "Empty", () => { });
            SceneManager.LoadScene(Empty);
            PlayerLoop.RunFrame(0.02f);
            DestroySceneObjects();
            ServerPlayerManager.Clear();
            MetaServerWrapper.LoginResponse = null;
            typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsServer)).SetValue(null, false);
            typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsClient)).SetValue(null, false);
        }

        [Fact]
        public void TheDefensePointFallingWithAMonsterDeadAndOneAliveLeadsThroughIntermissionBackToRunning()
        {
            var states = new List<GameStateType>();
            Action<GameStateType> onState = states.Add;
            CobraStateMachine.GameStateChanged += onState;
            try
            {
                // A dedicated server in the game scene, with its bots: two monsters and the army.
                LoadGameScene();
                GlobalConfigManager.instance.InitialUnitSelectionTime = 1;
                WelrenexNetworkManager.Instance.SimpleServer();
                Func<BaseUnit[]> monsters = () => ServerPlayerManager.AllBotPlayers.Select(bot => bot.Unit).Where(unit => unit != null && unit.IsMonster).ToArray();
                RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && monsters().Count(unit => unit.Damageable.IsAlive) == 2, 20, 0.1f);

                // One monster dies, then the defense point falls to the other: the next segment comes during the
                // intermission and the round runs on.
                monsters()[0].Damageable.Kill();
                PlayerLoop.RunFrame(0.1f);
                DefensePoint.Instance.GetComponent<Damageable>().Kill();
                RunUntil(() => states.Count(state => state == GameStateType.Running) == 2, 30, 0.25f);

                Assert.Equal(new[] { GameStateType.Running, GameStateType.Intermission, GameStateType.Running }, states.SkipWhile(state => state != GameStateType.Running));
                Assert.Equal(2, RoundData.CurrentSegmentDifficulty);
                Assert.True(monsters().Single(unit => unit.Damageable.IsAlive) != null);
            }
            finally
            {
                CobraStateMachine.GameStateChanged -= onState;
            }
        }
    }
}
