/*
 * A request body whose constructor takes only the session token. The transaction id, receipt data,
 * signature and platform are set afterwards and keep their defaults until then.
 */
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Sends an app store receipt for verification.
    /// </summary>
    public class ProcessTransactionRequest : BaseUserRequest
    {
        public string TransactionId { get; set; }

        public string ReceiptData { get; set; }

        public string ReceiptSignature { get; set; }

        public PlatformType Platform { get; set; }

        public ProcessTransactionRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
