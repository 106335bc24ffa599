// Stand-in for the maker's queue-service client (InfraClient.SQS), written from this project's callers.
// No queue service is reached from here: each message is turned into JSON and kept as the last one sent.
using System;
using Newtonsoft.Json;

namespace InfraClient.SQS
{
    public class SqsCommunicator
    {
        public SqsCommunicator(string queueUrl)
        {
            QueueUrl = queueUrl;
        }

        public string QueueUrl { get; private set; }

        public string LastMessage { get; private set; }

        public void SendMessage<T>(string messageGroupId, T message, string deduplicationId, Action<bool> sent)
        {
            LastMessage = JsonConvert.SerializeObject(message);
            sent?.Invoke(true);
        }
    }
}
