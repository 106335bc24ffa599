namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Social settings of the login reply.
    /// </summary>
    public class SocialData
    {
        public string InviteFriendUrl { get; set; }
    }
}
