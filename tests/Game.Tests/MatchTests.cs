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
    public class MatchTests
    {
        private static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>An inactive scene object, so its scripts wake only once every field is set.</summary>
        private static GameObject Inactive(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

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
            try
            {
                // One segment of the first difficulty, with one empty city block.
                var segment = ScriptableObject.CreateInstance<SegmentData>();
                segment.name = "MatchTestSegment";
                segment.Difficulty = 1;
                segment.BlockDataList = new List<BlockData> { ScriptableObject.CreateInstance<BlockData>() };
                segment.BlockDataList[0].CellDataArray = new CellData[0];
                Resources.Register("Segments/MatchTestSegment", segment);

                // Bots fill the army: a soldier each.
                MonsterSpawnManager.OverrideMonsterAmount(0);
                GameObject soldier = Inactive("Soldier", typeof(NetworkIdentity), typeof(Soldier), typeof(UnitScoreManager));
                Set(soldier.GetComponent<Soldier>(), "_type", UnitType.Soldier);
                Set(soldier.GetComponent<Damageable>(), "_dynamicLifeAmount", new DynamicDamageAmount(UnitMetaType.Army, 100f));
                Resources.Register("Units/Soldier", soldier);
                soldier.SetActive(true);
                if (Resources.Load<TextAsset>("Data/abilities") == null)
                {
                    Resources.Register("Data/abilities", new TextAsset("{\"Abilities\":[]}"));
                }

                GameObject controllerPrefab = Inactive("BotController", typeof(NetworkIdentity), typeof(PlayerControllerServer), typeof(BotController), typeof(BotSelectionController));
                GameObject proxyPrefab = Inactive("BotProxy", typeof(NetworkIdentity), typeof(PlayerProxy));
                Set(proxyPrefab.GetComponent<PlayerProxy>(), "_controllerPrefab", controllerPrefab);
                // Registered as assets, so they stay out of the scene and only serve as originals.
                Resources.Register("MatchTests/BotController", controllerPrefab);
                Resources.Register("MatchTests/BotProxy", proxyPrefab);
                controllerPrefab.SetActive(true);
                proxyPrefab.SetActive(true);

                new GameObject("NetworkManager", typeof(WelrenexNetworkManager));
                GameObject holder = Inactive("GameStates", typeof(NetworkIdentity), typeof(GameStartingGameServerState), typeof(GameRestartRoundState),
                    typeof(GameRoundInitializationState), typeof(GameUnitSelectionState), typeof(GameRunningState), typeof(GameRoundOverState), typeof(StatesHolder));
                Set(holder.GetComponent<StatesHolder>(), "_states", holder.GetComponents<BaseNetworkedGameState>());
                GameObject machine = Inactive("StateMachine", typeof(NetworkIdentity), typeof(CobraStateMachine));
                Set(machine.GetComponent<CobraStateMachine>(), "_gameStatesHolder", holder.GetComponent<StatesHolder>());
                GameObject managers = Inactive("Managers", typeof(NetworkIdentity), typeof(MonsterSpawnManager), typeof(GameDirector),
                    typeof(RoundTimeManager), typeof(ScorchedEarthManager), typeof(NetworkedSegmentManager), typeof(BuildingManager),
                    typeof(SegmentUnitSpawnManager), typeof(ScoreManager), typeof(PortalsManager), typeof(NetworkedPlayerStateManager));
                Set(managers.GetComponent<GameDirector>(), "_botAmount", 2);
                Set(managers.GetComponent<GameDirector>(), "_botPlayerPrefab", proxyPrefab.GetComponent<PlayerProxy>());
                holder.SetActive(true);
                machine.SetActive(true);
                managers.SetActive(true);
                GlobalConfigManager.instance.InitialUnitSelectionTime = 3;
                GlobalConfigManager.instance.RoundTime = 5;
                CobraStateMachine.GameStateChanged += onState;
                global::StateMachine.Base.BaseRoundOverState.RoundOverServer += onRoundOver;

                // Two bots make enough players; the meta server's reply to round_started (here its failure)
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

                // Each bot logged in as a bot and got the soldier it selected (army units spawn a moment into the round), bound to its controller.
                PlayerControllerServer[] bots = ServerPlayerManager.AllBotPlayers.ToArray();
                Assert.Equal(2, bots.Length);
                foreach (PlayerControllerServer bot in bots)
                {
                    Assert.True(bot.IsLoggedIn);
                    Assert.IsType<Soldier>(bot.Unit);
                    Assert.Same(bot, bot.Unit.PlayerController.ServerController);
                }
            }
            finally
            {
                CobraStateMachine.GameStateChanged -= onState;
                global::StateMachine.Base.BaseRoundOverState.RoundOverServer -= onRoundOver;
                MonsterSpawnManager.OverrideMonsterAmount(-1);
                foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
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
