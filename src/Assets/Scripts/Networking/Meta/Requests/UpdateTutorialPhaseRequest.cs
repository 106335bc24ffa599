namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Reports a finished tutorial phase; either phase may be left out.
    /// </summary>
    public class UpdateTutorialPhaseRequest : BaseUserRequest
    {
        public int? GamePhase { get; set; }

        public int? LobbyPhase { get; set; }

        public UpdateTutorialPhaseRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
