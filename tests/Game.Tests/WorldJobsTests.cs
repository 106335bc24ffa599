using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.World;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The match's world as the program runs it: bots in the players' places, the city's objectives, the
    /// segment, the HUD and the server's analytics, in the host's game scene with the meta server stand-in.
    /// </summary>
    public class WorldJobsTests : FreshProcess
    {
        private readonly MetaServer.MetaServerApp _server = MetaServer.MetaServerApp.Start();
        private readonly bool _monsterOverride = StaticConfigurationManager.ClientConfiguration.MonsterOverride;

        public override void Dispose()
        {
            _server.Dispose();
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = _monsterOverride;
            base.Dispose();
        }

        [Fact]
        public void AHumanMonsterWhoLeavesMidRoundIsTakenOverByABotThatKeepsItsMonster()
        {
            // The player asks to play a monster next round (the armory's toggle with monster override on).
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = true;
            MatchJoinTests.NewPlayer(_server);
            MatchJoinTests.HostWithMetaLogin();
            MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);
            GlobalConfigManager.instance.InitialUnitSelectionTime = 2;
            GlobalConfigManager.instance.RoundTime = 3;
            Assert.Equal("", HostCommands.Execute("click MonsterOverride"));
            Assert.Equal("", HostCommands.Execute("click Select"));
            PlayerControllerServer human = ServerPlayerManager.AllHumanPlayers.Single();
            MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("UnitButton(Clone) [click] \"Bruiser\""), 30);
            GlobalConfigManager.instance.RoundTime = 60;
            Assert.Equal("", HostCommands.Execute("click Select"));
            MatchJoinTests.RunUntil(() => human.Unit != null && CobraStateMachine.Instance.GameState == GameStateType.Running, 20);
            BaseUnit monster = human.Unit;
            Assert.True(monster.IsMonster);

            // The player's connection drops mid-round: a bot takes the human's controller and its monster.
            WelrenexNetworkManager.Instance.client.Disconnect();
            MatchJoinTests.RunUntil(() => false, 1);

            Assert.True(human != null && human.IsBot);
            Assert.Same(monster, human.Unit);
            Assert.True(monster.Damageable.IsAlive);
            Assert.Contains(human, ServerPlayerManager.AllBotPlayers);
        }

        [Fact]
        public void AMonsterAloneOnACapturePointCapturesItWhileAnArmyUnitThereStallsItAndTheCitysPortalAndBuildingsFall()
        {
            // A dedicated server in the game scene with its bots and the city of the first segment.
            MatchJoinTests.LoadGameScene();
            GlobalConfigManager.instance.InitialUnitSelectionTime = 1;
            WelrenexNetworkManager.Instance.SimpleServer();
            Func<BaseUnit[]> units = () => ServerPlayerManager.AllBotPlayers.Select(bot => bot.Unit).Where(unit => unit != null).ToArray();
            MatchJoinTests.RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && units().Length == 4, 20, 0.1f);
            var point = UnityEngine.Object.FindObjectOfType<CapturePoint>();
            var captured = 0;
            point.Captured += capturePoint => captured++;
            BaseUnit monster = units().First(unit => unit.IsMonster);
            BaseUnit army = units().First(unit => unit.IsArmy);

            // A monster and an army unit on the point: contested, no progress.
            monster.transform.position = army.transform.position = point.transform.position;
            MatchJoinTests.RunUntil(() => false, 0.5f, 0.1f);
            Assert.True(point.Network_isContestedSyncVar);
            Assert.Equal(0f, point.Network_currentCaptureTimeSyncVar);

            // The army unit leaves: the monster alone captures the point in its capture time (10 s).
            army.transform.position = point.transform.position + new Vector3(30f, 0f, 0f);
            float start = Time.time;
            MatchJoinTests.RunUntil(() => captured > 0, 20, 0.1f);
            Assert.Equal(1, captured);
            Assert.InRange(Time.time - start, 10f, 11f);
            Assert.False(point.enabled);

            // The monster side's barricade (the portal) and a building fall to damage.
            Assert.Single(PortalsManager.Instance.AvailablePortals);
            Assert.True(PortalsManager.Instance.AvailablePortals[0].Building.Damageable.Damage(1000f, false, AbilityType.None, monster));
            Building building = UnityEngine.Object.FindObjectsOfType<Building>().First(candidate => candidate.name.StartsWith("Building1"));
            building.Damageable.Damage(1000f, false, AbilityType.None, monster);
            PlayerLoop.RunFrame(0.1f);
            Assert.Empty(PortalsManager.Instance.AvailablePortals);
            Assert.False(building.Damageable.IsAlive);
        }
    }
}
