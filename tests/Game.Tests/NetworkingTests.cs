/*
 * Sends a HandshakeMessage from a listening NetworkServer to a connected NetworkClient in one
 * process. The test checks that the handler registered on the client connection runs only on the
 * frame after the send and reads the version back from the message bytes.
 */
using Assets.Scripts.Messages;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The player loop is one static loop: tests that step it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class NetworkingTests : FreshProcess
    {
        /// <summary>
        /// The same id is used for the handler and the send; a different id would leave the handler
        /// unused.
        /// </summary>
        private const short HandshakeMessageId = 56;

        [Fact]
        public void ServerHandshakeReachesTheClientHandlerAsBytesOnTheNextFrame()
        {
            string received = null;
            NetworkServer.Listen(7777);
            var client = new NetworkClient();
            client.Connect("127.0.0.1", 7777);
            client.connection.RegisterHandler(HandshakeMessageId, msg => received = msg.ReadMessage<HandshakeMessage>().Version);

            // One frame completes the connection before the server side can be reached.
            PlayerLoop.RunFrame(0.02f);
            Assert.True(client.isConnected);
            NetworkServer.connections[NetworkServer.connections.Count - 1].SendByChannel(HandshakeMessageId, new HandshakeMessage("1.4.2"), 4);
            // Sending does not call the client handler on the same call; delivery waits for the
            // next frame.
            Assert.Null(received);
            PlayerLoop.RunFrame(0.02f);
            NetworkServer.Shutdown();

            Assert.Equal("1.4.2", received);
        }
    }
}
