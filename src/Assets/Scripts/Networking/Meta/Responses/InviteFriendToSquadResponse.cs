namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The seconds the squad invite waits for an answer.
    /// </summary>
    public class InviteFriendToSquadResponse : BaseResponse
    {
        public int Timeout { get; set; }
    }
}
