using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Phases.Game_Phase_1;
using Assets.Scripts.Tutorial.Phases.Lobby_Phase_1;
using Assets.Scripts.Tutorial.Types;
using Host;
using Tutorial.Phases.Game_Phase_2;
using Tutorial.Phases.Lobby_Phase_2;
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
    public class TutorialTests : FreshProcess
    {
        [Fact]
        public void ANewPlayerIsTakenIntoTheFirstGamePhaseAndPlaysItByTheSticksAndButtonsToItsCompletion()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");

                // The soldier has landed (the spawn cinematic handed the camera back) and no unit selection covers the HUD.
                Assert.Equal(GameTutorialPhase.PlaySoldier, TutorialFlowManager.CurrentTutorialGamePhase);
                Assert.IsType<GamePhaseWelcomeToGamePopupStep>(TutorialStepBehaviour.Instance);
                string welcome = HostCommands.Execute("screen");
                Assert.Contains("Training Monster", welcome);
                Assert.DoesNotContain("SELECT", welcome);

                HostCommands.Execute("click Narrator");
                HostCommands.Execute("wait 1.5");
                HostCommands.Execute("click Narrator");
                HostCommands.Execute("wait 1.5");
                Assert.IsType<GamePhaseIntroduceJoystickAndMoveToWaypointStep>(TutorialStepBehaviour.Instance);

                // To the waypoint, then firing while walking on to the next one: the monster comes in range.
                HostCommands.Execute("stick MovementJoystick -1 0");
                HostCommands.Execute("wait 1.8");
                HostCommands.Execute("stick MovementJoystick 0 0");
                HostCommands.Execute("wait 0.5");
                Assert.IsType<GamePhaseIntroduceMainAbilityAndDamageMonsterStep>(TutorialStepBehaviour.Instance);
                // The grenade's button is hidden until its step.
                Assert.Equal("Ability2 takes no press", HostCommands.Execute("press Ability2"));
                HostCommands.Execute("press Ability1");
                HostCommands.Execute("wait 0.5");
                HostCommands.Execute("stick MovementJoystick -1 0");
                HostCommands.Execute("wait 0.5");
                HostCommands.Execute("stick MovementJoystick 0 0");
                for (int i = 0; i < 15 && TutorialStepBehaviour.Instance is GamePhaseIntroduceMainAbilityAndDamageMonsterStep; i++)
                {
                    HostCommands.Execute("wait 1");
                }
                HostCommands.Execute("release Ability1");

                Assert.IsType<GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep>(TutorialStepBehaviour.Instance);
                Assert.True(UnitManager.MonsterUnits[0].Damageable.LifeRatio <= 0.5f);
                Assert.Contains("(hand pointer)", HostCommands.Execute("screen"));

                // The main gun no longer hurts: the grenade, armed by its button, lands where the hand points at the monster.
                for (int i = 0; i < 10 && TutorialStepBehaviour.Instance is GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep; i++)
                {
                    HostCommands.Execute("press Ability2");
                    HostCommands.Execute("wait 0.1");
                    HostCommands.Execute("release Ability2");
                    HostCommands.Execute("wait 0.1");
                    HostCommands.Execute("click Handpointer");
                    HostCommands.Execute("wait 3");
                }
                Assert.IsType<GamePhaseCompletedFirstPhasePopupStep>(TutorialStepBehaviour.Instance);
                var exceptions = new System.Collections.Generic.List<string>();
                Application.LogCallback onLog = (condition, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(condition + stackTrace); };
                Application.logMessageReceived += onLog;
                HostCommands.Execute("click Narrator");
                HostCommands.Execute("wait 3");
                Application.logMessageReceived -= onLog;

                // The phase's completion is recorded on the meta server; the game's teardown made no blank singleton.
                Assert.Equal((int)GameTutorialPhase.PlaySoldier, server.State.PlayersById.Values.Single(player => player.FixedStatus == null).TutorialGamePhase);
                Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Game).isLoaded);
                Assert.Empty(exceptions);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<Assets.Scripts.UI.RoundEnd.RoundEndUiController>());
            }
        }

        [Fact]
        public void APlayerPastTheFirstGamePhaseFliesTheHelicopterThroughTheSecondByTheSticksAndButtonsToItsCompletion()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                player.TutorialGamePhase = (int)GameTutorialPhase.PlaySoldier;
                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");
                HostCommands.Execute("click Play");
                HostCommands.Execute("wait 8");
                Assert.IsType<GamePhaseHelicopterPromptUnitSelectionAndSelectHelicopter>(TutorialStepBehaviour.Instance);
                HostCommands.Execute("click UnitButton#2");
                HostCommands.Execute("wait 0.5");
                HostCommands.Execute("click Select");
                HostCommands.Execute("wait 6");
                Assert.IsType<GamePhaseHelicopterMoveToWaypoint>(TutorialStepBehaviour.Instance);

                // Past the waypoint the laser aims itself at the monster; then the main gun no longer hurts and the bombs do.
                HostCommands.Execute("stick MovementJoystick -1 0");
                HostCommands.Execute("wait 0.5");
                HostCommands.Execute("stick MovementJoystick 0 0");
                Assert.IsType<GamePhaseHelicopterMonsterMoveToWaypointAndUseMainAbility>(TutorialStepBehaviour.Instance);
                // The laser's auto-aim keeps scanning, so once it finds the monster the hand points at the main gun's button.
                HostCommands.Execute("wait 0.5");
                Assert.Contains("Ability1:\n    Container [press]\n    Handpointer", HostCommands.Execute("screen"));
                HostCommands.Execute("press Ability1");
                HostCommands.Execute("wait 2");
                HostCommands.Execute("release Ability1");
                Assert.IsType<GamePhaseHelicopterUseSecondaryAbilityAndHitMonster>(TutorialStepBehaviour.Instance);
                HostCommands.Execute("wait 8");
                Assert.Contains("(hand pointer)", HostCommands.Execute("screen"));
                BaseUnit monster = UnitManager.MonsterUnits[0];
                float life = monster.Damageable.LifeRatio;
                HostCommands.Execute("press Ability2");
                HostCommands.Execute("wait 0.1");
                HostCommands.Execute("release Ability2");
                HostCommands.Execute("wait 5");
                Assert.True(monster.Damageable.IsAlive && monster.Damageable.LifeRatio < life);
                Assert.IsType<GamePhaseHelicopterMonsterHitHelicopter>(TutorialStepBehaviour.Instance);

                // The monster hits back, then the laser, whole again, kills it where it stands under the helicopter.
                for (int i = 0; i < 15 && TutorialStepBehaviour.Instance is GamePhaseHelicopterMonsterHitHelicopter; i++)
                {
                    HostCommands.Execute("wait 1");
                }
                Assert.IsType<GamePhaseHelicopterKillMonster>(TutorialStepBehaviour.Instance);
                HostCommands.Execute("press Ability1");
                HostCommands.Execute("wait 8");
                HostCommands.Execute("release Ability1");
                Assert.False(monster.Damageable.IsAlive);
                Assert.Equal((int)GameTutorialPhase.PlayHelicopter, player.TutorialGamePhase);
            }
        }

        [Fact]
        public void ALobbyPhaseLeftToPlayStartsWhenTheLobbyOpensAndTheStepsAdvanceOnThePlayersActionsToTheNameAndTheTutorialsEnd()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                // Past the game phases and the tutorial chest: the armory upgrade is next.
                var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                player.TutorialGamePhase = (int)GameTutorialPhase.Completed;
                player.TutorialLobbyPhase = (int)LobbyTutorialPhase.UnlockTutorialChest;
                server.State.AddItem(player, "Minigun", 3); // the tutorial chest's cards
                player.MonsterWins = 1; // the last game phase's win as the monster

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

                // The upgrade leads to the monster-chest phase: back to the lobby, where the player names himself.
                HostCommands.Execute("click Change");
                HostCommands.Execute("click Upgrade");
                HostCommands.Execute("click ConfirmUpgrade");
                HostCommands.Execute("wait 1");
                Assert.IsType<LobbyPhaseReturnToLobbyScreen>(TutorialStepBehaviour.Instance);
                // The upgraded screen shows the new level and the cards left toward the next; its OK closes it.
                string upgraded = HostCommands.Execute("screen");
                Assert.Contains("Level \"Level 2\"\n    ProgressText \"1/4\"", upgraded);
                // Its bar runs down to the cards left over the next level's need.
                HostCommands.Execute("wait 0.5");
                Assert.Equal(0.25f, UnityEngine.Object.FindObjectOfType<UpgradedScreen>().GetComponentInChildren<UnityEngine.UI.Slider>().value, 3);
                Assert.Equal("", HostCommands.Execute("click UpgradedOk"));
                HostCommands.Execute("wait 0.1");
                Assert.DoesNotContain("UpgradedOk", HostCommands.Execute("screen"));
                HostCommands.Execute("click Lobby");
                HostCommands.Execute("wait 0.2");
                HostCommands.Execute("type Name Rookie");
                HostCommands.Execute("click SaveName");
                HostCommands.Execute("wait 1");
                Assert.Equal("Rookie", player.Name);
                Assert.Equal((int)LobbyTutorialPhase.Completed, player.TutorialLobbyPhase);
                Assert.False(TutorialFlowManager.IsTutorialActive);
            }
        }
    }
}
