namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Unlocks or opens the army chest in one slot.
    /// </summary>
    public class ArmyChestRequest : BaseUserRequest
    {
        public int Index { get; set; }

        public ArmyChestRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
