namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Buys a package with the game's currency.
    /// </summary>
    public class BuyInnerPackageRequest : BaseUserRequest
    {
        public string PackageId { get; set; }

        public BuyInnerPackageRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
