// Stand-in for the realtime publish/subscribe service that pushes messages to a player's channel, written from
// this project's callers (RealtimeMessageManager). The service is served by the meta server stand-in
// (stubs/MetaServer) at the client's meta server endpoint of the game's settings: each subscription polls
// GET <endpoint>realtime/<channel>?after=<n> and hands what it hears to its subscriber on the player loop.
// Publish hands a message to this process's subscriber at once (the host's or a test's input).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MideRel.Configuration.Data;
using MideRel.Utils;
using Newtonsoft.Json.Linq;

namespace RealtimeChannel
{
    public static class RealtimeClient
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);
        private static readonly Dictionary<string, Subscription> Subscribers = new Dictionary<string, Subscription>();

        private class Subscription
        {
            public Action<string> OnMessage;
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            public readonly CancellationTokenSource Stop = new CancellationTokenSource();
        }

        /// <summary>Listens to the channel (one subscriber per channel); its messages reach onMessage on the player loop.</summary>
        public static void Subscribe(string channel, Action<string> onMessage)
        {
            Unsubscribe(channel);
            var subscription = new Subscription { OnMessage = onMessage };
            Subscribers[channel] = subscription;
            var serviceUrl = ServiceUrl();
            if (serviceUrl != null)
            {
                Task.Run(() => Poll(serviceUrl + "realtime/" + Uri.EscapeDataString(channel), subscription));
            }
            JBMonoHelper.HelperGameObject.StartCoroutine(Deliver(subscription));
        }

        public static void Unsubscribe(string channel)
        {
            Subscription subscription;
            if (Subscribers.TryGetValue(channel, out subscription))
            {
                subscription.Stop.Cancel();
                Subscribers.Remove(channel);
            }
        }

        /// <summary>Delivers the message to the channel's subscriber, if there is one.</summary>
        public static void Publish(string channel, string message)
        {
            Subscription subscription;
            if (Subscribers.TryGetValue(channel, out subscription))
            {
                subscription.OnMessage(message);
            }
        }

        /// <summary>The client's meta server endpoint (ClientConfiguration.MetaServerEndpoint); null without one.</summary>
        private static string ServiceUrl()
        {
            JObject section;
            var configurations = ConfigurationSettings.Instance.Data.Configurations;
            if (configurations == null || !configurations.TryGetValue("ClientConfiguration", out section))
            {
                return null;
            }
            var endpoint = (string)section["MetaServerEndpoint"];
            return string.IsNullOrEmpty(endpoint) ? null : endpoint.TrimEnd('/') + "/";
        }

        /// <summary>Asks for what came after the messages heard so far, again and again; waits a moment after a failure.</summary>
        private static async Task Poll(string url, Subscription subscription)
        {
            var after = -1;
            while (!subscription.Stop.IsCancellationRequested)
            {
                try
                {
                    var reply = JObject.Parse(await Client.GetStringAsync(url + "?after=" + after, subscription.Stop.Token).ConfigureAwait(false));
                    foreach (var message in (JArray)reply["Messages"])
                    {
                        subscription.Received.Enqueue((string)message);
                    }
                    after = (int)reply["Next"];
                }
                catch (Exception)
                {
                    try
                    {
                        await Task.Delay(RetryDelay, subscription.Stop.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }
            }
        }

        private static IEnumerator Deliver(Subscription subscription)
        {
            while (!subscription.Stop.IsCancellationRequested)
            {
                string message;
                while (subscription.Received.TryDequeue(out message))
                {
                    subscription.OnMessage(message);
                }
                yield return null;
            }
        }
    }
}
