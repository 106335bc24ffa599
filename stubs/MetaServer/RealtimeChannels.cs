// Stand-in for the game's meta server, written from the game's calls: the realtime service's side of the
// player channels (stubs/RealtimeChannel polls them). Each channel keeps what was published on it, in order;
// a poll returns what came after the last message its poller has, waiting a while for something new.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MetaServer
{
    public class RealtimeChannels
    {
        private readonly Dictionary<string, Channel> _channels = new Dictionary<string, Channel>();

        private class Channel
        {
            public readonly List<string> Messages = new List<string>();
            public int Pollers;
            public TaskCompletionSource<bool> Published = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private Channel Get(string name)
        {
            Channel channel;
            if (!_channels.TryGetValue(name, out channel))
            {
                channel = _channels[name] = new Channel();
            }
            return channel;
        }

        public void Publish(string channelName, string message)
        {
            lock (_channels)
            {
                var channel = Get(channelName);
                channel.Messages.Add(message);
                channel.Published.TrySetResult(true);
                channel.Published = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>Someone waits on the channel right now.</summary>
        public bool IsListening(string channelName)
        {
            lock (_channels)
            {
                Channel channel;
                return _channels.TryGetValue(channelName, out channel) && channel.Pollers > 0;
            }
        }

        /// <summary>
        /// The messages after the first <paramref name="after"/> ones, and how many there are then. A negative
        /// <paramref name="after"/> starts listening from now (answers at once, with no message).
        /// </summary>
        public async Task<(int next, List<string> messages)> Poll(string channelName, int after, TimeSpan wait)
        {
            Task published;
            lock (_channels)
            {
                var channel = Get(channelName);
                if (after > channel.Messages.Count)
                {
                    // the poller heard a stand-in that ran before this one: all of this one's messages are new to it
                    after = 0;
                }
                if (after < 0 || channel.Messages.Count > after)
                {
                    return (channel.Messages.Count, after < 0 ? new List<string>() : channel.Messages.Skip(after).ToList());
                }
                channel.Pollers++;
                published = channel.Published.Task;
            }
            await Task.WhenAny(published, Task.Delay(wait)).ConfigureAwait(false);
            lock (_channels)
            {
                var channel = Get(channelName);
                channel.Pollers--;
                return (channel.Messages.Count, channel.Messages.Skip(after).ToList());
            }
        }
    }
}
