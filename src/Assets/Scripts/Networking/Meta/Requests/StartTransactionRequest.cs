using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Opens an app store transaction for a package.
    /// </summary>
    public class StartTransactionRequest : BaseUserRequest
    {
        public string InternalCode { get; set; }

        public PlatformType Platform { get; set; }

        public StartTransactionRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
