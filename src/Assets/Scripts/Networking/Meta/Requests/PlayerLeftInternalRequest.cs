namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// The internal communicator's form of the player-left report.
    /// </summary>
    public class PlayerLeftInternalRequest
    {
    }
}
