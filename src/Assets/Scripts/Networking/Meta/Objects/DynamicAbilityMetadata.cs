using Assets.Scripts.Types;
using Assets.Scripts.Units;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Per-ability data loaded with the game's resources: owning unit, slot (0 is the main
    /// slot), index among the slot's choices (0 is the default), rarity and whether every player has it.
    /// </summary>
    public class DynamicAbilityMetadata
    {
        public AbilityType Id { get; set; }

        public UnitType UnitType { get; set; }

        public int Slot { get; set; }

        public int Index { get; set; }

        public AbilityRarityType Rarity { get; set; }

        public bool IsBuiltin { get; set; }
    }
}
