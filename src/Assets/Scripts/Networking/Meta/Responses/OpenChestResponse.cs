using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// What an opened chest gave and the items it unlocked.
    /// </summary>
    public class OpenChestResponse : BaseResponse
    {
        public ChestData ChestData { get; set; }

        public UnlockedItemData[] UnlockedItems { get; set; }
    }
}
