using System;
using Assets.Scripts.Social.Data;
using Newtonsoft.Json;
using RealtimeChannel;
using UnityEngine;

namespace Assets.Scripts.Social
{
    /// <summary>
    /// Listens to the player's channel on the realtime service and raises each message it pushes (squad invites and
    /// answers, matchmaking results, errors).
    /// </summary>
    public static class RealtimeMessageManager
    {
        private static string _channel;

        public static event Action<RealtimeMessage> RealtimeMessageReceived;

        /// <summary>
        /// Listens to the player's channel, instead of any channel listened to before.
        /// </summary>
        public static void ListenToChannel(string playerId)
        {
            if (_channel != null)
            {
                RealtimeClient.Unsubscribe(_channel);
            }
            _channel = playerId;
            RealtimeClient.Subscribe(playerId, OnMessage);
        }

        private static void OnMessage(string json)
        {
            RealtimeMessage message;
            try
            {
                message = JsonConvert.DeserializeObject<RealtimeMessage>(json);
            }
            catch (JsonException e)
            {
                Debug.LogWarningFormat("Unreadable realtime message {0}: {1}", json, e.Message);
                return;
            }
            RealtimeMessageReceived.SafeInvoke(message, true);
        }
    }
}
