/*
 * Waits for the network manager's server-start event, then starts SQSLogSender with this
 * component's buffer size and dump interval plus the configured queue URL and minimum log level.
 * The subscription is made in Awake and the handler removes itself on its first call, so the
 * sender is set up at most once per component.
 */
using System;
using UnityEngine;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Utils;
using Assets.Scripts.Networking;

namespace Assets.Scripts.Managers
{
    public class ServerLogDumperManager : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("How many logs to buffer before dumping")]
        [Range(10, 150f)]
        private int _maxLogBuffer = 50;

        [Tooltip("How much time to wait before dumping buffer even if not full")]
        [SerializeField]
        [Range(30f, 300f)]
        private float _dumpTimeInterval = 60f;

        void Awake()
        {
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
        }

        private void OnServerStarted()
        {
            WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            GameServerConfiguration gameServerConfiguration = StaticConfigurationManager.GameServerConfiguration;

            // Queue logging is skipped when there is no configuration, the flag is off, or the
            // queue URL is null or empty.
            if (gameServerConfiguration == null || !gameServerConfiguration.LogToSqs || string.IsNullOrEmpty(gameServerConfiguration.SqsLogUrl))
            {
                return;
            }

            SQSLogSender.Init(gameServerConfiguration.SqsLogUrl, _maxLogBuffer, _dumpTimeInterval, gameServerConfiguration.MinSqsLogLevel);
        }
    }
}
