using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Phases.Lobby_Phase_1;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using LocalNotifications;
using MetaServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests : FreshProcess
    {
        [Fact]
        public void ChestNotificationEventsResolveToTheirTriggerTimesAndSameMinuteOnesMerge()
        {
            NotificationManager.Initialize();
            Assert.NotNull(NotificationManager.DeviceToken);

            var registeredAt = DateTime.Now;
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(0, 600f));

            var fireTimes = LocalNotificationService.Scheduled.Select(n => n.FireTime).OrderBy(t => t).ToArray();
            Assert.Equal(2, fireTimes.Length);
            Assert.InRange((fireTimes[0] - registeredAt).TotalSeconds, 599, 601);
            Assert.InRange((fireTimes[1] - registeredAt).TotalSeconds, 4 * 3600 + 599, 4 * 3600 + 601);

            // A ready army chest and a stored free chest both remind after a minute: one notification tells both.
            NotificationManager.RegisterNotificationEvent(new ArmyChestNotificationEvent(ChestType.None, 0f, 0, 1));
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(1, 600f));
            var reminder = LocalNotificationService.Scheduled.Single(n => (n.FireTime - registeredAt).TotalSeconds < 120);
            Assert.Equal(new[] { "You forgot to open your free chest!", "You have an army chest ready to open!" },
                reminder.Text.Split('\n').OrderBy(line => line));
        }

        [Fact]
        public void ArmoryPointerStepAdvancesTheTutorialOnlyWhenTheArmoryOpens()
        {
            InLoggedInLobby(lobby =>
            {
                var flow = TutorialFlowManager.instance;
                flow.StartLobbyFlow();
                var flowAnimator = flow.GetComponent<Animator>();
                int advance = TutorialFlowManager.TutorialStepTriggerAnimatorHashes[TutorialTriggerType.Advance];
                var step = ScriptableObject.CreateInstance<LobbyPhaseMetaArmoryPointerStep>();
                step.OnStateEnter(flowAnimator, default(AnimatorStateInfo), 0);
                Assert.Same(step, TutorialStepBehaviour.Instance);
                Assert.False(lobby.transform.Find("LobbyCanvas/Play").gameObject.activeSelf);
                Assert.NotNull(lobby.transform.Find("ArmoryButton/HandContainer"));

                MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.LeaderBoard);
                Assert.False(flowAnimator.GetBool(advance));

                MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.Armory);
                Assert.True(flowAnimator.GetBool(advance));
                Assert.Null(TutorialStepBehaviour.Instance);
            });
        }

        /// <summary>
        /// Logs in through the game's login against the meta server stand-in, loads the lobby scene with the top bar,
        /// the lobby, the leaderboard and the tutorial's objects, runs the body, then leaves.
        /// </summary>
        private static void InLoggedInLobby(Action<GameObject> body)
        {
            var metaServer = MetaServerApp.Start();
            GameObject lobby = null;
            try
            {
                // The game's ability table is an asset the host registers; none of these units has abilities.
                if (Resources.Load<TextAsset>("Data/abilities") == null)
                {
                    Resources.Register("Data/abilities", new TextAsset("{\"Abilities\":[{\"Id\":\"Minigun\",\"UnitType\":\"Soldier\"}]}"));
                }
                MetaServerWrapper.Login("push-token", null);
                RunUntil(() => MetaServerWrapper.LoginResponse != null);
                Assert.NotNull(PlayerMetaStateClientManager.ClientInstance);

                SceneManager.RegisterSceneLoader((int)SceneIndexEnum.MetaScene, "Meta", () => lobby = BuildLobby());
                SceneManager.LoadScene((int)SceneIndexEnum.MetaScene, LoadSceneMode.Additive);
                for (int frame = 0; frame < 3; frame++)
                {
                    PlayerLoop.RunFrame(0.1f); // loads the scene; its pointables register once it is loaded
                }
                body(lobby);
            }
            finally
            {
                metaServer.Dispose();
                SceneManager.UnloadSceneAsync((int)SceneIndexEnum.MetaScene);
                PlayerLoop.RunFrame(0.1f);
                TutorialFlowManager.InitializeTutorialPhases(LobbyTutorialPhase.New, GameTutorialPhase.New);
                MetaServerWrapper.LoginResponse = null;
                PlayerMetaStateClientManager.ClientInstance = null;
            }
        }

        private static GameObject BuildLobby()
        {
            var lobby = new GameObject("MetaLobby");
            GameObject Child(string name, params Type[] components)
            {
                var child = new GameObject(name, components);
                child.transform.SetParent(lobby.transform);
                return child;
            }
            var lobbyCanvas = Child("LobbyCanvas");
            var play = new GameObject("Play", typeof(Button));
            play.transform.SetParent(lobbyCanvas.transform);
            Set(lobbyCanvas.AddComponent<LobbyUI>(), "_playButton", play.GetComponent<Button>());
            Set(Child("Lobby").AddComponent<LobbyUiManager>(), "_lobbyCanvas", lobbyCanvas.GetComponent<LobbyUI>());
            var leaderboards = Child("Leaderboards", typeof(Text));
            Set(leaderboards.AddComponent<GlobalLeaderboards>(), "_leaderboardTemporaryText", leaderboards.GetComponent<Text>());

            Child("Tutorial", typeof(Animator), typeof(TutorialFlowManager));
            Set(Child("ArmoryButton", typeof(RectTransform)).AddComponent<TutorialUiPointable>(), "_handpointerPositionType",
                HandpointerPositionType.MetaArmoryButton);
            var pointers = Child("HandPointers", typeof(RectTransform)).AddComponent<TutorialUiPointers>();
            var handContainer = new GameObject("HandContainer", typeof(RectTransform), typeof(Canvas), typeof(Animator));
            handContainer.transform.SetParent(pointers.transform);
            var hand = new GameObject("Hand", typeof(RectTransform));
            hand.transform.SetParent(handContainer.transform);
            Set(pointers, "_container", pointers.transform);
            Set(pointers, "_handpointerContainer", handContainer.transform);
            Set(pointers, "_handpointer", hand.transform);
            Set(pointers, "_handpointerAnimator", handContainer.GetComponent<Animator>());
            Set(pointers, "_handpointerCanvas", handContainer.GetComponent<Canvas>());
            // The singletons come last: the others ask for them while the scene unloads.
            Child("MetaTopBar", typeof(MetaTopBarUIManager));
            return lobby;
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static void RunUntil(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(10);
                PlayerLoop.RunFrame(0.02f);
            }
            Assert.True(condition());
        }
    }
}
