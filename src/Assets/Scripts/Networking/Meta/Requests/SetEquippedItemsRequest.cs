/*
 * A request body built from the session token alone. The unit type and its Equipment array are set
 * afterwards, and the array stays null until then.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Units;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Stores a unit's equipped items.
    /// </summary>
    public class SetEquippedItemsRequest : BaseUserRequest
    {
        public UnitType UnitType { get; set; }

        public Equipment[] Equipments { get; set; }

        public SetEquippedItemsRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
