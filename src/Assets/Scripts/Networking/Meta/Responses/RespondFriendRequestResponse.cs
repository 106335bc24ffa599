namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// Reply to an answer to a friend request.
    /// </summary>
    public class RespondFriendRequestResponse : BaseResponse
    {
    }
}
