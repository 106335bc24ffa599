using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Types;
using MideRel.ServerComms.GameServerComms;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Meta jobs through MetaServerWrapper against a meta server this test plays at the shipped endpoint (loopback).
    /// </summary>
    public class MetaServerTests : IDisposable
    {
        private const string LoginReply = "{\"SessionToken\":\"token-7\",\"PlayerId\":\"p1\",\"EquippedItems\":[]," +
            "\"PlayerData\":{\"Cash\":500},\"Items\":[{\"Id\":\"Minigun\",\"Level\":1,\"Amount\":10}]}";

        private static readonly int Port = new Uri(StaticConfigurationManager.ClientConfiguration.MetaServerEndpoint).Port;

        private readonly HttpListener _metaServer = new HttpListener();
        private ServerResponse _error;

        public MetaServerTests()
        {
            _metaServer.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _metaServer.Start();
            MetaServerCommunicator.Error += OnError;
            if (Resources.Load<TextAsset>("Data/abilities") == null)
            {
                Resources.Register("Data/abilities", new TextAsset("{\"Abilities\":[{\"Id\":\"Minigun\",\"UnitType\":\"Soldier\"}]}"));
            }
        }

        public void Dispose()
        {
            MetaServerCommunicator.Error -= OnError;
            _metaServer.Close();
            MetaServerWrapper.LoginResponse = null;
            // The session the login opened: no public way back, so its fields are reset as the process started them.
            typeof(MetaServerWrapper).GetField("_isNewSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            typeof(MetaServerWrapper).GetField("_sessionToken", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PlayerMetaStateClientManager.ClientInstance = null;
        }

        [Fact]
        public void LoginKeepsNothingFromAFailedReplyAndBuildsTheClientStateFromAnOkOne()
        {
            Response<LoginResponse> reply = null;
            MetaServerWrapper.Login("push-1", response => reply = response);
            Serve(500, LoginReply);
            RunFramesUntil(() => reply != null);

            Assert.False(reply.IsOk);
            Assert.Equal(500, _error.ResponseCode);
            Assert.Null(MetaServerWrapper.LoginResponse);

            reply = null;
            MetaServerWrapper.Login("push-1", response => reply = response);
            var request = Serve(200, LoginReply);
            RunFramesUntil(() => reply != null);

            Assert.Equal("/v1/login", (string)request["Path"]);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)request["ExternalId"]);
            Assert.Equal("push-1", (string)request["DeviceToken"]);
            // Only a successful login ends the new session, so the retry still reports a new one.
            Assert.True((bool)request["IsNewSession"]);
            Assert.True(reply.IsOk);
            Assert.Equal("token-7", MetaServerWrapper.LoginResponse.SessionToken);
            Assert.Equal(500, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);
            Assert.Equal(1, PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(AbilityType.Minigun).Level);
        }

        [Fact]
        public void UpgradeSendsTheItemNameWithTheSessionAndOnlyAnAcceptedReplyChangesTheArmory()
        {
            MetaServerWrapper.Login(null, null);
            Serve(200, LoginReply);
            RunFramesUntil(() => PlayerMetaStateClientManager.ClientInstance != null);

            Response<UpgradeItemResponse> reply = null;
            MetaServerWrapper.UpgradeItem(AbilityType.Minigun, response => reply = response);
            var request = Serve(200, "{\"Id\":\"Minigun\",\"CurrentLevel\":2,\"CurrentAmount\":4,\"PlayerData\":{\"Cash\":300}}");
            RunFramesUntil(() => reply != null);

            Assert.Equal("/v1/upgrade_item", (string)request["Path"]);
            Assert.Equal("token-7", (string)request["SessionToken"]);
            Assert.Equal("Minigun", (string)request["ItemId"]);
            var item = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(AbilityType.Minigun);
            Assert.Equal(2, item.Level);
            Assert.Equal(4, item.Amount);
            Assert.Equal(300, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);

            reply = null;
            MetaServerWrapper.UpgradeItem(AbilityType.Minigun, response => reply = response);
            Serve(200, "{\"StatusCode\":\"InsufficientCashForLevelUp\",\"CurrentLevel\":3,\"PlayerData\":{\"Cash\":0}}");
            RunFramesUntil(() => reply != null);

            Assert.False(reply.ResponseData.IsOk);
            Assert.Equal(2, item.Level);
            Assert.Equal(300, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);
        }

        private void OnError(ServerResponse serverResponse)
        {
            _error = serverResponse;
        }

        /// <summary>Answers the next request the game sends; returns its JSON fields and its path.</summary>
        private JObject Serve(int statusCode, string replyJson)
        {
            var pending = _metaServer.GetContextAsync();
            Assert.True(pending.Wait(TimeSpan.FromSeconds(10)), "the game sent no request");
            var context = pending.Result;
            JObject request;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                request = JObject.Parse(reader.ReadToEnd());
            }
            request["Path"] = context.Request.Url.AbsolutePath;
            var body = Encoding.UTF8.GetBytes(replyJson);
            context.Response.StatusCode = statusCode;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            return request;
        }

        /// <summary>Replies reach the game's callbacks on the player loop.</summary>
        private static void RunFramesUntil(Func<bool> arrived)
        {
            for (var frame = 0; frame < 500 && !arrived(); frame++)
            {
                PlayerLoop.RunFrame(0.02f);
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(arrived(), "no reply reached the game");
        }
    }
}
