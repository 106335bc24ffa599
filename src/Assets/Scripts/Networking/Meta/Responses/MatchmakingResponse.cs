namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// Reply to a request for a game server.
    /// </summary>
    public class MatchmakingResponse : BaseResponse
    {
    }
}
