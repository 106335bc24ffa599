namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// The internal communicator's form of the game-session-ended report.
    /// </summary>
    public class ProcessTerminatedRequest
    {
    }
}
