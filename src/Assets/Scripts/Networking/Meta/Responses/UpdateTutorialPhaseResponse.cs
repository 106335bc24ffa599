namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// Reply to a tutorial phase update.
    /// </summary>
    public class UpdateTutorialPhaseResponse : BaseResponse
    {
    }
}
