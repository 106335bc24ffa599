using System;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Unix times of the servers, and how far the server's clock is from this machine's.
    /// </summary>
    public static class DateTimeUtil
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The server's clock minus this machine's, as last told by <see cref="SetUnixDateTime"/>.
        /// </summary>
        public static TimeSpan ServerTimeOffset { get; private set; }

        public static DateTime FromUnixTimestamp(long unixTimestamp)
        {
            return UnixEpoch.AddSeconds(unixTimestamp);
        }

        /// <summary>
        /// Takes the server's current time, so the offset of the server's clock is known.
        /// </summary>
        public static void SetUnixDateTime(DateTime serverNow)
        {
            ServerTimeOffset = serverNow - DateTime.UtcNow;
        }
    }
}
