namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The seconds until the army chest whose unlock started opens.
    /// </summary>
    public class UnlockArmyChestResponse : BaseResponse
    {
        public int OpenEndTime { get; set; }
    }
}
