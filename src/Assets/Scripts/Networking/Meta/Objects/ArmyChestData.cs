using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A chest in one of the player's army chest slots. OpenEndTime is the seconds left until it
    /// opens (0: not being unlocked); Gems is the price to open it now.
    /// </summary>
    public class ArmyChestData
    {
        public int Index { get; set; }

        public ChestType ChestType { get; set; }

        public int Arena { get; set; }

        public bool IsActive { get; set; }

        public int OpenEndTime { get; set; }

        public int Gems { get; set; }
    }
}
