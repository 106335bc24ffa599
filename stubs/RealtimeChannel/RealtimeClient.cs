// Stand-in for the realtime publish/subscribe service that pushes messages to a player's channel, written from
// this project's callers (RealtimeMessageManager): a push service, so it keeps each channel's subscriber; no service
// is reached and nothing is published here.
using System;
using System.Collections.Generic;

namespace RealtimeChannel
{
    public static class RealtimeClient
    {
        private static readonly Dictionary<string, Action<string>> Subscribers = new Dictionary<string, Action<string>>();

        public static void Subscribe(string channel, Action<string> onMessage) => Subscribers[channel] = onMessage;

        public static void Unsubscribe(string channel) => Subscribers.Remove(channel);
    }
}
