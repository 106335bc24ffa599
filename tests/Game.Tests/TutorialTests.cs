using System;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Phases.Lobby_Phase_1;
using Assets.Scripts.Tutorial.Types;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using LobbyPhaseUpgradeAbilityPopupStep = Tutorial.Phases.Lobby_Phase_1.LobbyPhaseUpgradeAbilityPopupStep;

namespace Game.Tests
{
    /// <summary>
    /// The tutorial as a player meets it: the program's boot against the meta server stand-in, the host's scenes
    /// (scene 5 with the flow's animator controller), the player's console commands.
    /// </summary>
    public class TutorialTests : IDisposable
    {
        public TutorialTests()
        {
            LeaveNothingBehind();
        }

        public void Dispose()
        {
            // The tutorial's phases are the process's; the next test's login sets them anew.
            TutorialFlowManager.SetTutorial(false);
            TutorialFlowManager.InitializeTutorialPhases(LobbyTutorialPhase.Completed, GameTutorialPhase.Completed);
            LeaveNothingBehind();
        }

        /// <summary>
        /// As a new process: every scene, kept object and login gone, and the objects a scene's teardown made
        /// in no scene that unloads (a hand pointer made by a lookup, say).
        /// </summary>
        private static void LeaveNothingBehind()
        {
            new BootTests().Dispose();
            foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                if (root.transform.parent == null)
                {
                    UnityEngine.Object.Destroy(root);
                }
            }
            PlayerLoop.RunFrame(0.02f);
        }

        [Fact]
        public void ALobbyPhaseLeftToPlayStartsWhenTheLobbyOpensAndItsStepAdvancesWhenThePlayerOpensTheArmory()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                // Past the game phases and the tutorial chest: the armory upgrade is next.
                var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                player.TutorialGamePhase = (int)GameTutorialPhase.Completed;
                player.TutorialLobbyPhase = (int)LobbyTutorialPhase.UnlockTutorialChest;

                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");

                Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
                Assert.Equal(LobbyTutorialPhase.UpgradeAbility, TutorialFlowManager.CurrentTutorialLobbyPhase);
                Assert.IsType<LobbyPhaseMetaArmoryPointerStep>(TutorialStepBehaviour.Instance);
                string lobby = HostCommands.Execute("screen");
                Assert.DoesNotContain("Play [click]", lobby);
                Assert.Contains("(hand pointer)", lobby);

                HostCommands.Execute("click Leaderboards");
                HostCommands.Execute("wait 0.2");
                Assert.IsType<LobbyPhaseMetaArmoryPointerStep>(TutorialStepBehaviour.Instance);

                HostCommands.Execute("click Armory");
                HostCommands.Execute("wait 0.2");
                Assert.IsType<LobbyPhaseUpgradeAbilityPopupStep>(TutorialStepBehaviour.Instance);
            }
        }
    }
}
