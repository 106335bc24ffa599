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
            GameObject network = Object("NetworkManager", typeof(WelrenexNetworkManager));
            var manager = network.GetComponent<WelrenexNetworkManager>();
            manager.playerPrefab = GamePrefabs.Get("Players/HumanPlayerProxy");
            manager.spawnPrefabs.AddRange(GamePrefabs.NetworkPrefabs.Where(prefab => prefab != manager.playerPrefab));
            manager.networkPort = 7777;

            GameObject states = Object("GameStates", typeof(NetworkIdentity), typeof(GameStartingGameServerState), typeof(GameRestartRoundState),
                typeof(GameRoundInitializationState), typeof(GameUnitSelectionState), typeof(GameRunningState), typeof(GameRoundOverState),
                typeof(IntermissionState), typeof(StatesHolder));
            Set(states.GetComponent<StatesHolder>(), "_states", states.GetComponents<BaseNetworkedGameState>());
            GameObject tutorialStates = Object("TutorialStates", typeof(NetworkIdentity), typeof(TutorialStartingGameServerState), typeof(TutorialRestartRoundState),
                typeof(TutorialRoundInitializationState), typeof(TutorialUnitSelectionState), typeof(TutorialRunningState), typeof(StatesHolder));
            Set(tutorialStates.GetComponent<StatesHolder>(), "_states", tutorialStates.GetComponents<BaseNetworkedGameState>());
            GameObject machine = Object("StateMachine", typeof(NetworkIdentity), typeof(CobraStateMachine));
            Set(machine.GetComponent<CobraStateMachine>(), "_gameStatesHolder", states.GetComponent<StatesHolder>());
            Set(machine.GetComponent<CobraStateMachine>(), "_tutorialStatesHolder", tutorialStates.GetComponent<StatesHolder>());

            GameObject managers = Object("Managers", typeof(NetworkIdentity), typeof(MonsterSpawnManager), typeof(GameDirector),
                typeof(RoundTimeManager), typeof(ScorchedEarthManager), typeof(NetworkedSegmentManager), typeof(BuildingManager),
                typeof(SegmentUnitSpawnManager), typeof(ScoreManager), typeof(PortalsManager), typeof(NetworkedPlayerStateManager),
                typeof(SessionFriendsManager), typeof(ServerLogDumperManager), typeof(EffectManager));
            var director = managers.GetComponent<GameDirector>();
            Set(director, "_botAmount", 4);
            Set(director, "_randomizeBots", true);
            Set(director, "_botPlayerPrefab", GamePrefabs.Get("Players/BotPlayerProxy").GetComponent<PlayerProxy>());
            Set(director, "_rankedBotTypes", new BotAIType[0]);
            Set(managers.GetComponent<EffectManager>(), "_effectPrefabs", new System.Collections.Generic.List<EffectManager.EffectContainer>());
            Set(managers.GetComponent<EffectManager>(), "_mechanicalUnitExplosionScales", new System.Collections.Generic.List<UnitTypeScale>());

            // The shared elements scene (popups, top bar, armory) joins the game scene.
            Set(Object("SharedElementsLoader").AddComponent<LoadSceneAdditiveIfNotLoaded>(), "_sceneToLoad", Scenes.SharedElements);

            BuildCamera();
            BuildUi();
        }
    }
}
