namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Cancels an app store transaction.
    /// </summary>
    public class CancelTransactionRequest : BaseUserRequest
    {
        public string TransactionId { get; set; }

        public CancelTransactionRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
