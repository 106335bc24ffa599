namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Upgrades an owned item, named by its ability name.
    /// </summary>
    public class UpgradeItemRequest : BaseUserRequest
    {
        public string ItemId { get; set; }

        public UpgradeItemRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
