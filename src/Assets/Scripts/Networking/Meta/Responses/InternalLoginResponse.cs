using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A player's data, given to the game server when the player joins it.
    /// </summary>
    public class InternalLoginResponse : BaseResponse
    {
        public string Name { get; set; }

        public string PlayerId { get; set; }

        public string PublicId { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }
    }
}
