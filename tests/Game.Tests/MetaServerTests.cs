/*
 * Runs the game's meta-server calls through MetaServerWrapper against an in-process MetaServerApp,
 * and reads the server's State both to set up each case and to check what the client built. Each
 * test instance starts its own server in a field initializer and disposes it before the
 * FreshProcess base cleanup. Replies reach the callbacks only while the player loop is stepped, so
 * every call is followed by RunFramesUntil, which pumps frames until the callback has stored its
 * reply. The upgrade and matchmaking tests log in first and wait for the client state before
 * making their own calls.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Social;
using Assets.Scripts.Social.Data;
using Assets.Scripts.Social.Data.Types;
using Assets.Scripts.Types;
using MetaServer;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Meta jobs through MetaServerWrapper against the meta server stand-in, started in this process at the shipped
    /// endpoint (loopback).
    /// </summary>
    public class MetaServerTests : FreshProcess
    {
        /// <summary>
        /// xUnit builds a new class instance for every fact, so each test talks to a server with
        /// fresh state.
        /// </summary>
        private readonly MetaServerApp _metaServer = MetaServerApp.Start();

        public override void Dispose()
        {
            // The server is disposed before base.Dispose runs, so it is gone before the base
            // cleanup starts.
            _metaServer.Dispose();
            base.Dispose();
        }

        [Fact]
        public void LoginKeepsNothingFromARefusedReplyAndBuildsTheClientStateFromAnOkOne()
        {
            // With the server one version ahead of the client, the login gets an answer whose
            // status is InvalidGameVersion. The wrapper must then leave LoginResponse and the
            // client state unset.
            _metaServer.State.Data.GameVersion = StaticConfigurationManager.SharedConfiguration.GameVersion + 1;
            Response<LoginResponse> reply = null;
            MetaServerWrapper.Login("push-1", response => reply = response);
            RunFramesUntil(() => reply != null);

            // IsOk on the reply and the StatusCode in its data are separate: the exchange succeeds
            // while the server refuses the login.
            Assert.True(reply.IsOk);
            Assert.Equal(StatusCodeType.InvalidGameVersion, reply.ResponseData.StatusCode);
            Assert.Null(MetaServerWrapper.LoginResponse);
            Assert.Null(PlayerMetaStateClientManager.ClientInstance);

            _metaServer.State.Data.GameVersion = StaticConfigurationManager.SharedConfiguration.GameVersion;
            // Cleared so that RunFramesUntil waits for the second reply instead of returning on
            // the first one.
            reply = null;
            MetaServerWrapper.Login("push-1", response => reply = response);
            RunFramesUntil(() => reply != null);

            Assert.True(reply.IsOk && reply.ResponseData.IsOk);
            // The session token the client received finds the player on the server. The ExternalId
            // shows the "0:" prefix and device identifier that the login sent.
            var player = _metaServer.State.PlayerBySession(MetaServerWrapper.LoginResponse.SessionToken);
            Assert.Equal("0:" + SystemInfo.deviceUniqueIdentifier, player.ExternalId);
            Assert.Equal(player.PlayerId, PlayerMetaStateClientManager.PlayerId);
            // The client's cash and armory come from the server's starting profile, with the
            // Minigun at level 1.
            Assert.Equal(_metaServer.State.Data.StartingProfile.Cash, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);
            Assert.Equal(1, PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(AbilityType.Minigun).Level);
        }

        [Fact]
        public void UpgradeSendsTheItemNameWithTheSessionAndOnlyAnAcceptedReplyChangesTheArmory()
        {
            // The login runs with a null argument and a null callback, so the wait below watches
            // for the client state instead of a reply.
            MetaServerWrapper.Login(null, null);
            RunFramesUntil(() => PlayerMetaStateClientManager.ClientInstance != null);
            // This reference is read again after the accepted upgrade, so the client must change
            // this same item object in place.
            var item = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(AbilityType.Minigun);
            var cash = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;

            // No copies yet: refused, nothing changes.
            Response<UpgradeItemResponse> reply = null;
            MetaServerWrapper.UpgradeItem(AbilityType.Minigun, response => reply = response);
            RunFramesUntil(() => reply != null);

            Assert.Equal(StatusCodeType.InsufficientAmountForLevelUp, reply.ResponseData.StatusCode);
            Assert.Equal(1, item.Level);
            Assert.Equal(cash, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);

            // The step's Amount and Cash are the copies and cash needed to go from level 1 to
            // level 2.
            var step = _metaServer.State.NextUpgrade(1);
            lock (_metaServer.State)
            {
                // Gives the server-side player one copy more than the step needs. After the
                // upgrade spends step.Amount copies, exactly 1 is left, as asserted below.
                _metaServer.State.PlayerBySession(MetaServerWrapper.LoginResponse.SessionToken).Items.Single(owned => owned.Id == "Minigun").Amount = step.Amount + 1;
            }
            reply = null;
            MetaServerWrapper.UpgradeItem(AbilityType.Minigun, response => reply = response);
            RunFramesUntil(() => reply != null);

            Assert.True(reply.ResponseData.IsOk);
            Assert.Equal(2, item.Level);
            Assert.Equal(1, item.Amount);
            // Cash falls by exactly the step's Cash, for example 1000 - 250 = 750.
            Assert.Equal(cash - step.Cash, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);
        }

        [Fact]
        public void MatchmakingTellsTheGameServersAddressOnThePlayersRealtimeChannel()
        {
            MetaServerWrapper.Login(null, null);
            RunFramesUntil(() => MetaServerWrapper.LoginResponse != null);
            RealtimeMessage heard = null;
            Action<RealtimeMessage> onMessage = message => heard = message;
            // The handler is attached to a static event before listening starts, and it is removed
            // in the finally block so it does not outlive this test.
            RealtimeMessageManager.RealtimeMessageReceived += onMessage;
            try
            {
                // The realtime channel is named by the player's id, so only this player's messages
                // are heard.
                RealtimeMessageManager.ListenToChannel(MetaServerWrapper.LoginResponse.PlayerId);
                Response<MatchmakingResponse> reply = null;
                MetaServerWrapper.GetGameServerToConnect(true, response => reply = response);
                // Waits for both the reply and the realtime message, which may arrive in either
                // order.
                RunFramesUntil(() => reply != null && heard != null);

                Assert.True(reply.IsOk);
                Assert.Equal(RealtimeMessageType.Matchmake, heard.Type);
                Assert.Equal(_metaServer.State.Data.DedicatedServer.Port, heard.Matchmake.Port);
                Assert.NotEmpty(heard.Matchmake.PlayerSessionId);
                // The player-session id sent in the message maps back on the server to the player
                // who asked for the match.
                Assert.Equal(MetaServerWrapper.LoginResponse.PlayerId, _metaServer.State.PlayerIdByPlayerSession[heard.Matchmake.PlayerSessionId]);
            }
            finally
            {
                RealtimeMessageManager.RealtimeMessageReceived -= onMessage;
            }
        }

        /// <summary>Replies reach the game's callbacks on the player loop.</summary>
        private static void RunFramesUntil(Func<bool> arrived)
        {
            // The predicate is checked before each frame. A frame advances 0.02 s of game time and
            // sleeps 5 ms, up to 500 frames (at least 2.5 s of sleeping).
            for (var frame = 0; frame < 500 && !arrived(); frame++)
            {
                PlayerLoop.RunFrame(0.02f);
                System.Threading.Thread.Sleep(5);
            }
            // Turns an exhausted frame budget into a test failure with a readable message.
            Assert.True(arrived(), "no reply reached the game");
        }
    }
}
