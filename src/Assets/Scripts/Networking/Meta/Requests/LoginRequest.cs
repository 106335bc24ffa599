/*
 * A plain login body with settable fields and no base class, so unlike the other requests it
 * carries no session token. Its GameVersion is an int.
 */
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Logs a device in.
    /// </summary>
    public class LoginRequest
    {
        public IdType IdType { get; set; }

        public string ExternalId { get; set; }

        public PlatformType Platform { get; set; }

        public int GameVersion { get; set; }

        public int Timezone { get; set; }

        public string DeviceToken { get; set; }

        public bool IsNewSession { get; set; }
    }
}
