using System.Linq;
using Assets.Scripts.Units;

namespace Assets.Scripts.Networking.Meta.Objects
{
    public static class UnitEquippedItemsExtensions
    {
        /// <summary>
        /// Whether the list holds an entry for the unit type.
        /// </summary>
        public static bool Contains(this UnitEquippedItems[] equippedItems, UnitType unitType)
        {
            return equippedItems.Any(items => items.UnitType == unitType);
        }
    }
}
