using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The rules for a game server that started, the meta server's clock (unix seconds) and the
    /// content version to load.
    /// </summary>
    public class ServerStartedResponse : BaseResponse
    {
        public ServerParams ServerParams { get; set; }

        public long Timestamp { get; set; }

        public string Version { get; set; }
    }
}
