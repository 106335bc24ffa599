using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Units;
using Host;
using Tutorial.Phases.Game_Phase_3;
using Tutorial.Phases.Game_Phase_4;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tutorial's city and monster phases as a player meets them after the lobby's phases: the program's boot
    /// against the meta server stand-in, Play from the lobby, the player's console commands. The game runs frames
    /// as fast as it can (<see cref="MatchJoinTests.RunUntil"/>) while the player waits on the game.
    /// </summary>
    public class TutorialLaterPhasesTests : FreshProcess
    {
        private static bool Step<T>() => TutorialStepBehaviour.Instance is T;

        private static Vector3 Me => PlayerControllerClient.Me.Unit.transform.position;

        /// <summary>The stick held toward the target until the player's unit is within reach of it.</summary>
        private static void WalkTo(Func<Vector3> target, float reach)
        {
            Vector3 direction = (target() - Me).normalized;
            HostCommands.Execute(FormattableString.Invariant($"stick MovementJoystick {direction.x} {direction.z}"));
            MatchJoinTests.RunUntil(() => Vector3.Distance(Me, target()) < reach, 10);
            HostCommands.Execute("stick MovementJoystick 0 0");
        }

        /// <summary>The unit's abilities fired at the target, walking back to it when it drifts away, while the step lasts.</summary>
        private static void Attack<T>(Func<Vector3> target, params string[] buttons)
        {
            for (int i = 0; i < 200 && Step<T>(); i++)
            {
                if (Vector3.Distance(Me, target()) > 3) WalkTo(target, 2.5f);
                foreach (string button in buttons) HostCommands.Execute("press " + button);
                MatchJoinTests.RunUntil(() => false, 0.1f);
                foreach (string button in buttons) HostCommands.Execute("release " + button);
                MatchJoinTests.RunUntil(() => !Step<T>(), 0.2f);
            }
        }

        [Fact]
        public void AfterTheLobbyPhasesTheCityPhaseIsPlayedToItsEndAndTheGameRollsOnIntoTheMonsterPhaseUpToTheTutorialsCompletion()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                // Past the helicopter phase and the lobby's armory phases.
                var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                player.TutorialGamePhase = (int)GameTutorialPhase.PlayHelicopter;
                player.TutorialLobbyPhase = (int)LobbyTutorialPhase.WaitingForGamePhaseCompletion;

                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");
                HostCommands.Execute("click Play");
                MatchJoinTests.RunUntil(() => Step<GamePhaseDefendCitySelectUnit>(), 10);
                for (int i = 0; i < 5 && Step<GamePhaseDefendCitySelectUnit>(); i++)
                {
                    HostCommands.Execute("click Select");
                    MatchJoinTests.RunUntil(() => !Step<GamePhaseDefendCitySelectUnit>(), 1);
                }
                string city = HostCommands.Execute("screen");
                Assert.DoesNotContain("RESPAWN", city);
                Assert.DoesNotContain("ReturnToLobby", city);

                // To the waypoint, then the dummy falls to the minigun; the stronger monster kills the soldier.
                HostCommands.Execute("stick MovementJoystick -1 0");
                MatchJoinTests.RunUntil(() => Step<GamePhaseDefendCityDestroyDummyMonster>(), 10);
                HostCommands.Execute("stick MovementJoystick 0 0");
                HostCommands.Execute("press Ability1");
                MatchJoinTests.RunUntil(() => Step<GamePhaseDefendCityMonsterSpawnsAndKillsPlayer>(), 20);
                HostCommands.Execute("release Ability1");
                WalkTo(() => UnitManager.MonsterUnits[0].transform.position, 6);
                MatchJoinTests.RunUntil(() => Step<GamePhaseDefendCitySpectateMonster>(), 30);
                Assert.False(PlayerControllerClient.Me.Unit.Damageable.IsAlive);

                // Back in the city, the monster goes for the turret and falls to the respawned soldier.
                MatchJoinTests.RunUntil(() => Step<GamePhaseDefendCityDestroyMonsterAttackingDefensePoint>(), 40);
                HostCommands.Execute("press Ability1");
                MatchJoinTests.RunUntil(() => !Step<GamePhaseDefendCityDestroyMonsterAttackingDefensePoint>(), 30);
                HostCommands.Execute("release Ability1");
                HostCommands.Execute("wait 1");
                Assert.Equal((int)GameTutorialPhase.DefendCity, player.TutorialGamePhase);

                // The round is over and the next round is the monster phase, played as the Bruiser.
                MatchJoinTests.RunUntil(() => Step<GamePhasePlayMonsterReachWaypoint>(), 15);
                Assert.Equal(UnitType.Bruiser, PlayerControllerClient.Me.Unit.Type);
                HostCommands.Execute("stick MovementJoystick 1 0");
                MatchJoinTests.RunUntil(() => Step<GamePhasePlayMonsterDestroyHelicopter>(), 10);
                Attack<GamePhasePlayMonsterDestroyHelicopter>(() => UnitManager.ArmyUnits[0].transform.position, "Ability1");
                Attack<GamePhasePlayMonsterDestroyArmyUsingAbility>(() => UnitManager.ArmyUnits.OrderBy(unit => Vector3.Distance(unit.transform.position, Me)).First().transform.position, "Ability2", "Ability1");
                Assert.True(Step<GamePhasePlayMonsterDestroyBuildings>());
                HostCommands.Execute("stick MovementJoystick 1 0");
                MatchJoinTests.RunUntil(() => !Step<GamePhasePlayMonsterDestroyBuildings>(), 10);
                Attack<GamePhasePlayMonsterDestroyDefensePoint>(() => DefensePoint.Instance.transform.position, "Ability1", "Ability2");
                HostCommands.Execute("wait 1");

                Assert.Equal((int)GameTutorialPhase.Completed, player.TutorialGamePhase);

                // The device's back key takes the player to the lobby, where the lobby tutorial goes on to the monster chest.
                HostCommands.Execute("key Escape");
                Assert.Equal("", HostCommands.Execute("click Yes"));
                MatchJoinTests.RunUntil(() => TutorialFlowManager.CurrentTutorialLobbyPhase == LobbyTutorialPhase.UnlockMonsterChest, 20);
                Assert.Equal(LobbyTutorialPhase.UnlockMonsterChest, TutorialFlowManager.CurrentTutorialLobbyPhase);
            }
        }
    }
}
