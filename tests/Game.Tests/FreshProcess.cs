using System;
using System.Reflection;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// A test class that boots scenes or the game: each of its tests starts and ends with the process as a new one
    /// would have it (<see cref="Reset"/>), whatever ran before.
    /// </summary>
    public abstract class FreshProcess : IDisposable
    {
        private const int Empty = 99;

        protected FreshProcess()
        {
            Reset();
        }

        public virtual void Dispose()
        {
            Reset();
        }

        /// <summary>
        /// No network, no scene but an empty one, no object but the coroutine helper the game's static timers and
        /// session checks tick on for the process's life (a leaving object may ask a gone singleton back: a few
        /// passes), the host's scenes and assets registered, and the game's process-wide state as it starts.
        /// </summary>
        public static void Reset()
        {
            NetworkClient.ShutdownAll();
            NetworkServer.Shutdown();
            Host.HostScenes.RegisterAll();
            SceneManager.RegisterSceneLoader(Empty, "Empty", () => { });
            var probe = new GameObject("probe");
            UnityEngine.Object.DontDestroyOnLoad(probe);
            Scene kept = probe.scene;
            for (int pass = 0; pass < 3; pass++)
            {
                SceneManager.LoadScene(Empty);
                PlayerLoop.RunFrame(0.02f);
                foreach (GameObject root in kept.GetRootGameObjects())
                {
                    if (root.GetComponent<JBMonoHelper>() == null)
                    {
                        UnityEngine.Object.Destroy(root);
                    }
                }
                PlayerLoop.RunFrame(0.02f);
            }
            PlayerLoop.QuitRequested = false;
            Time.timeScale = 1f;

            MetaServerWrapper.LoginResponse = null;
            PlayerMetaStateClientManager.ClientInstance = null;
            TutorialFlowManager.InitializeTutorialPhases(LobbyTutorialPhase.New, GameTutorialPhase.New);
            TutorialFlowManager.SetTutorial(false);
            MonsterSpawnManager.OverrideMonsterAmount(-1);
            ServerPlayerManager.Clear();
            // No public way back for these: set as the process starts them.
            SetStatic(typeof(MetaServerWrapper), "_isNewSession", true);
            SetStatic(typeof(MetaServerWrapper), "_sessionToken", null);
            SetStatic(typeof(ClientSessionManager), "_shouldStartNewSession", true);
            SetStatic(typeof(ClientSessionManager), "_didLoseConnection", false);
            typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsServer)).SetValue(null, false);
            typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsClient)).SetValue(null, false);
            typeof(MetaServerWrapper).GetProperty(nameof(MetaServerWrapper.IsConnectingToGameServer)).SetValue(null, false);
        }

        private static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }
    }
}
