using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// What an opened chest gave: coins, gems and copies of each item.
    /// </summary>
    public class ChestData
    {
        public ChestType Type { get; set; }

        public int Coins { get; set; }

        public int Gems { get; set; }

        public Dictionary<AbilityType, int> Items { get; set; }
    }
}
