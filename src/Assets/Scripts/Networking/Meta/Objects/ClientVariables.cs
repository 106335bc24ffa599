namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Game values of the login reply that the client shows.
    /// </summary>
    public class ClientVariables
    {
        public int CrownChestMaxPoints { get; set; }
    }
}
