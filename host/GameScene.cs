// Scene 2, the game scene, as the engine's scene file held it: the network manager, the game and tutorial state
// holders, the state machine, the match's managers, the camera, and the match's UI (GameSceneUi.cs). Objects built
// inside the loader wake only after it returns, so their fields are set as the inspector held them.
using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.StateMachine.Tutorial_States;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class HostScenes
    {
        static partial void RegisterGameScene()
        {
            GamePrefabs.RegisterAll();
            SceneManager.RegisterSceneLoader(Scenes.Game, "Game", GameScene.Build);
        }
    }

    internal static partial class GameScene
    {
        private static void Set(object target, string field, object value) => GamePrefabs.Set(target, field, value);

        private static GameObject Object(string name, params Type[] components) => new GameObject(name, components);

        internal static void Build()
        {
            BuildNetworkManager();

            GameObject states = Object("GameStates", typeof(NetworkIdentity), typeof(GameStartingGameServerState), typeof(GameRestartRoundState),
                typeof(GameRoundInitializationState), typeof(GameUnitSelectionState), typeof(GameRunningState), typeof(GameRoundOverState),
                typeof(IntermissionState), typeof(StatesHolder));
            Set(states.GetComponent<StatesHolder>(), "_states", states.GetComponents<BaseNetworkedGameState>());
            GameObject tutorialStates = Object("TutorialStates", typeof(NetworkIdentity), typeof(TutorialStartingGameServerState), typeof(TutorialRestartRoundState),
                typeof(TutorialRoundInitializationState), typeof(TutorialUnitSelectionState), typeof(TutorialRunningState), typeof(GameRoundOverState), typeof(StatesHolder));
            Set(tutorialStates.GetComponent<StatesHolder>(), "_states", tutorialStates.GetComponents<BaseNetworkedGameState>());
            GameObject machine = Object("StateMachine", typeof(NetworkIdentity), typeof(CobraStateMachine));
            Set(machine.GetComponent<CobraStateMachine>(), "_gameStatesHolder", states.GetComponent<StatesHolder>());
            Set(machine.GetComponent<CobraStateMachine>(), "_tutorialStatesHolder", tutorialStates.GetComponent<StatesHolder>());

            GameObject managers = Object("Managers", typeof(NetworkIdentity), typeof(MonsterSpawnManager), typeof(GameDirector),
                typeof(RoundTimeManager), typeof(ScorchedEarthManager), typeof(NetworkedSegmentManager), typeof(BuildingManager),
                typeof(SegmentUnitSpawnManager), typeof(ScoreManager), typeof(PortalsManager), typeof(NetworkedPlayerStateManager),
                typeof(SessionFriendsManager), typeof(ServerLogDumperManager), typeof(EffectManager), typeof(DynamicVariableManager));
            var director = managers.GetComponent<GameDirector>();
            // Every unit's speed is this base times its own multiplier (the tutorial's steps set multipliers near 1).
            Set(managers.GetComponent<DynamicVariableManager>(), "_unitsBaseSpeed", 5f);
            Set(director, "_botAmount", 4);
            Set(director, "_randomizeBots", true);
            Set(director, "_botPlayerPrefab", GamePrefabs.Get("Players/BotPlayerProxy").GetComponent<PlayerProxy>());
            Set(director, "_rankedBotTypes", new BotAIType[0]);
            Set(managers.GetComponent<EffectManager>(), "_effectPrefabs", GamePrefabs.Effects);
            // The machines' explosions, scaled by size.
            Set(managers.GetComponent<EffectManager>(), "_mechanicalUnitExplosionScales", new[] { UnitType.Helicopter, UnitType.JetFighter, UnitType.Mech, UnitType.Artillery,
                UnitType.Humvee, UnitType.HumveeGunner, UnitType.GatlingTurretGunner, UnitType.DummyHelicopter }
                .Select(type => new UnitTypeScale { UnitType = type, Scale = type == UnitType.Mech || type == UnitType.Humvee ? 6f : 5f }).ToList());

            // The ground under the level, which the player's taps on the screen meet (the tap abilities' targets).
            GameObject ground = Object("Ground", typeof(BoxCollider));
            ground.layer = Layers.Ground;
            ground.GetComponent<BoxCollider>().size = new Vector3(10000f, 1f, 10000f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);

            // The pathfinding graphs' holder the bots' influence maps lay their grids in.
            Object("A*", typeof(AstarPath));
            BuildCamera();
            BuildUi();
            GameObject offScreen = Object("OutOfScreenIndicators", typeof(RectTransform), typeof(Canvas), typeof(Assets.Scripts.UI.OutOfScreenIndicatorManager));
            Set(offScreen.GetComponent<Assets.Scripts.UI.OutOfScreenIndicatorManager>(), "_outOfScreenIndicatorPrefab", GamePrefabs.Get("UI/OutOfScreenIndicator").GetComponent<Assets.Scripts.UI.OutOfScreenIndicator>());

            LoadSharedElements(Scenes.Game);
        }

        /// <summary>The event system and the network manager, with the game's player and spawnable prefabs.</summary>
        internal static void BuildNetworkManager()
        {
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            GameObject network = Object("NetworkManager", typeof(WelrenexNetworkManager));
            var manager = network.GetComponent<WelrenexNetworkManager>();
            manager.playerPrefab = GamePrefabs.Get("Players/HumanPlayerProxy");
            manager.spawnPrefabs.AddRange(GamePrefabs.NetworkPrefabs.Where(prefab => prefab != manager.playerPrefab));
            manager.networkPort = 7777;
        }

        /// <summary>
        /// The shared elements scene (top bar, armory, art tables) joins the scene being built; where that scene
        /// comes first (-t), its scripts wake once the shared elements are there, so they find its singletons.
        /// </summary>
        internal static void LoadSharedElements(int scene)
        {
            GameObject loader = Object("SharedElementsLoader");
            Set(loader.AddComponent<LoadSceneAdditiveIfNotLoaded>(), "_sceneToLoad", Scenes.SharedElements);
            if (!SceneManager.GetSceneByBuildIndex(Scenes.SharedElements).isLoaded)
            {
                loader.AddComponent<WakeWithSharedElements>().Roots = SceneManager.GetSceneByBuildIndex(scene).GetRootGameObjects().Where(root => root != loader).ToArray();
                foreach (GameObject root in loader.GetComponent<WakeWithSharedElements>().Roots)
                {
                    root.SetActive(false);
                }
            }
        }
    }

    /// <summary>Wakes the game scene's objects once the shared elements scene has loaded.</summary>
    public class WakeWithSharedElements : MonoBehaviour
    {
        public GameObject[] Roots;

        private void Update()
        {
            if (!SceneManager.GetSceneByBuildIndex(Scenes.SharedElements).isLoaded)
            {
                return;
            }
            foreach (GameObject root in Roots)
            {
                root.SetActive(true);
            }
            Destroy(this);
        }
    }
}
