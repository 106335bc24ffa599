/*
 * Forwards Unity log output to an SQS queue in batches. Init takes effect only once, and only with
 * a non-empty URL and positive limits. It hooks Application.logMessageReceived, starts a repeating
 * coroutine on the shared helper object and registers a dump on application quit. Each received
 * log at or above the minimum severity becomes a LogSqsMessage in a static list. The list is sent
 * and cleared whenever it reaches the buffer size, whenever the interval elapses, and on quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Networking;
using Assets.Scripts.Types;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class SQSLogSender
    {
        /// <summary>
        /// One buffered log entry; Severity holds the LogSeverityLevel as an int, and Timestamp is
        /// UTC text with milliseconds followed by a literal Z.
        /// </summary>
        public class LogSqsMessage
        {
            public string ServerId { get; set; }
            public string Timestamp { get; set; }
            public int Port { get; set; }
            public int Severity { get; set; }
            public string Message { get; set; }
            public string Stacktrace { get; set; }
        }

        private static bool _isInit = false;
        private static int _maxLogBufferSize = -1;
        private static InfraClient.SQS.SqsCommunicator _communicator;

        private static List<LogSqsMessage> _queue;
        private static LogSeverityLevel _minSeverityLevel = LogSeverityLevel.Warning;
        /// <summary>
        /// Set while a send is in progress so that log lines raised meanwhile, including the dump's
        /// own announcement, are not buffered and cannot start another dump.
        /// </summary>
        private static bool _isDumping = false;

        public static void Init(string sqsUrl, int maxLogBufferSize, float dumpTimeInterval, LogSeverityLevel minSeverityLevel = LogSeverityLevel.Warning)
        {
            // Calls after a successful Init, and calls with bad arguments, return without logging
            // or changing any state.
            if (_isInit || maxLogBufferSize <= 0 || dumpTimeInterval <= 0 || string.IsNullOrEmpty(sqsUrl))
            {
                return;
            }

            Debug.LogFormat("SQS logger enabled, max buffer: {0}, dump interval: {1}, min severity: {2}", maxLogBufferSize, dumpTimeInterval, minSeverityLevel);

            _minSeverityLevel = minSeverityLevel;
            _maxLogBufferSize = maxLogBufferSize;
            _queue = new List<LogSqsMessage>(maxLogBufferSize * 2);
            _communicator = new InfraClient.SQS.SqsCommunicator(sqsUrl);

            Application.logMessageReceived += ApplicationOnLogMessageReceived;
            JBMonoHelper.HelperGameObject.StartCoroutine(TimeDumper(dumpTimeInterval));
            JBMonoHelper.HelperGameObject.ApplicationQuit += TryDumpLogQueue;

            _isInit = true;
        }

        private static IEnumerator TimeDumper(float dumpTimeInterval)
        {
            while (true)
            {
                yield return new WaitForSeconds(dumpTimeInterval);
                TryDumpLogQueue();
            }
        }

        private static void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (_isDumping)
            {
                return;
            }

            LogSeverityLevel severity;

            // Unity log types fold into three levels: Assert, Error and Exception map to Error,
            // Warning maps to Warning, and plain Log maps to Debug; any other value throws.
            switch (type)
            {
                case LogType.Assert:
                case LogType.Error:
                case LogType.Exception:
                    severity = LogSeverityLevel.Error;
                    break;

                case LogType.Warning:
                    severity = LogSeverityLevel.Warning;
                    break;

                case LogType.Log:
                    severity = LogSeverityLevel.Debug;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            // Entries whose level orders below _minSeverityLevel in the enum are dropped before
            // any message is built.
            if (severity < _minSeverityLevel)
            {
                return;
            }

            var message = new LogSqsMessage()
            {
                ServerId = WelrenexNetworkManager.ServerId,
                Message = condition,
                Stacktrace = stackTrace,
                Severity = (int) severity,
                Port = WelrenexNetworkManager.GameliftPort,
                Timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
            };

            _queue.Add(message);

            // With a buffer size of 50, the 50th accepted entry triggers a send of all 50 at once.
            if (_queue.Count >= _maxLogBufferSize)
            {
                TryDumpLogQueue();
            }
        }

        private static void InternalLog(string text, params object[] parameters)
        {
            Debug.LogFormat(text, parameters);
        }
        
        private static void TryDumpLogQueue()
        {
            if (_queue.Count == 0)
            {
                return;
            }
            
            _isDumping = true;

            InternalLog("Dumping SQS logs ({0} total)", _queue.Count);

            // The whole list goes out in one SendMessage call; any exception is caught and
            // ignored, and the list is cleared either way.
            try
            {
                // dump queue to SQS
                _communicator.SendMessage(string.Empty, _queue, "none", null);
            
            }
            catch { }

            _queue.Clear();

            _isDumping = false;
        }
    }
}
