using System;
using System.Linq;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Newtonsoft.Json;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// The abilities a unit goes into battle with, one per slot (the index is the slot). A slot
    /// past the end of Abilities reads as None, and setting it grows the array, so a loadout sent
    /// with fewer slots than the unit has still fills and registers its other slots.
    /// </summary>
    public class UnitEquippedItems
    {
        public UnitEquippedItems()
        {
            Abilities = new AbilityType[0];
        }

        public UnitEquippedItems(UnitType unitType) : this()
        {
            UnitType = unitType;
        }

        public UnitEquippedItems(UnitType unitType, AbilityType[] abilities)
        {
            UnitType = unitType;
            Abilities = abilities;
        }

        /// <summary>
        /// Reads a selection sent as bytes by a client (see AbilitiesAsBytes).
        /// </summary>
        public UnitEquippedItems(UnitType unitType, byte[] abilities)
            : this(unitType, abilities.Select(ability => (AbilityType)ability).ToArray())
        {
        }

        /// <summary>
        /// Each metadata's ability goes to the metadata's slot.
        /// </summary>
        public UnitEquippedItems(UnitType unitType, DynamicAbilityMetadata[] abilities) : this(unitType)
        {
            foreach (var metadata in abilities)
            {
                this[metadata.Slot] = metadata.Id;
            }
        }

        public UnitType UnitType { get; set; }

        public AbilityType[] Abilities { get; set; }

        /// <summary>
        /// One byte per slot, the form the selection command carries to the server.
        /// </summary>
        [JsonIgnore]
        public byte[] AbilitiesAsBytes
        {
            get { return Abilities.Select(ability => (byte)ability).ToArray(); }
        }

        public AbilityType this[int slot]
        {
            get { return slot < Abilities.Length ? Abilities[slot] : AbilityType.None; }
            set
            {
                if (slot >= Abilities.Length)
                {
                    var abilities = Abilities;
                    Array.Resize(ref abilities, slot + 1);
                    Abilities = abilities;
                }
                Abilities[slot] = value;
            }
        }
    }
}
