namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Sets the player's name.
    /// </summary>
    public class SetNameRequest : BaseUserRequest
    {
        public string Name { get; set; }

        public SetNameRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
