namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Asks what a chest kind (a ChestType number) may hold.
    /// </summary>
    public class GetChestDetailsRequest : BaseUserRequest
    {
        public int ChestType { get; set; }

        public GetChestDetailsRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
