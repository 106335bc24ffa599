// Stand-in for the realtime publish/subscribe service that pushes messages to a player's channel, written from
// this project's callers (RealtimeMessageManager): a subscriber hears what is published on its channel, in this
// process; no service is reached. The host or a test publishes what the service would send.
using System;
using System.Collections.Generic;

namespace RealtimeChannel
{
    public static class RealtimeClient
    {
        private static readonly Dictionary<string, Action<string>> Subscribers = new Dictionary<string, Action<string>>();

        public static void Subscribe(string channel, Action<string> onMessage) => Subscribers[channel] = onMessage;

        public static void Unsubscribe(string channel) => Subscribers.Remove(channel);

        /// <summary>Delivers the message to the channel's subscriber, if there is one.</summary>
        public static void Publish(string channel, string message)
        {
            if (Subscribers.TryGetValue(channel, out Action<string> onMessage)) onMessage(message);
        }
    }
}
