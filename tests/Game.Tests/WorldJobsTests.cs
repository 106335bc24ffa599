using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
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
    }
}
