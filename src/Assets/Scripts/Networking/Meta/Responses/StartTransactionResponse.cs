namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A store transaction the meta server opened.
    /// </summary>
    public class StartTransactionResponse : BaseResponse
    {
        public string TransactionId { get; set; }

        public string InternalCode { get; set; }

        public string ExternalCode { get; set; }
    }
}
