using Assets.Scripts.Messages;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    [Collection("PlayerLoop")]
    public class NetworkingTests
    {
        private const short HandshakeMessageId = 56;

        [Fact]
        public void ServerHandshakeReachesTheClientHandlerAsBytesOnTheNextFrame()
        {
            NetworkConnection toClient = null;
            string received = null;
            NetworkServer.Listen(7777);
            NetworkServer.RegisterHandler(MsgType.Connect, msg => toClient = msg.conn);
            var client = new NetworkClient();
            client.Connect("127.0.0.1", 7777);
            client.connection.RegisterHandler(HandshakeMessageId, msg => received = msg.ReadMessage<HandshakeMessage>().Version);

            PlayerLoop.RunFrame(0.02f);
            Assert.True(client.isConnected);
            toClient.SendByChannel(HandshakeMessageId, new HandshakeMessage("1.4.2"), 4);
            Assert.Null(received);
            PlayerLoop.RunFrame(0.02f);
            NetworkServer.Shutdown();

            Assert.Equal("1.4.2", received);
        }
    }
}
