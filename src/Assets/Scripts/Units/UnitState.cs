using Beebyte.Obfuscator;

namespace Assets.Scripts.Units
{
    using System;
    using Types;

    /// <summary>
    /// Unit state object.
    /// </summary>
    [NoNeedToSkip]
    public struct UnitState
    {
        /// <summary>
        /// The type of the unit's state
        /// </summary>
        public UnitStateType Type;

        /// <summary>
        /// The ability type affecting the unit state
        /// </summary>
        public AbilityType AffectingAbility;

        /// <summary>
        /// The unit id of the unit that put the affected unit into this state
        /// </summary>
        public uint AffectingUnitId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        public UnitState(UnitStateType type)
        {
            // AffectingAbility is None and AffectingUnitId is 0 here, so a state built this way
            // carries no source ability or unit.
            Type = type;
            AffectingAbility = AbilityType.None;
            AffectingUnitId = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="affectingAbility"></param>
        /// <param name="affectingUnitId"></param>
        public UnitState(UnitStateType type, AbilityType affectingAbility, uint affectingUnitId)
        {
            // The struct keeps no link to the unit; only its uint id is stored.
            Type = type;
            AffectingAbility = affectingAbility;
            AffectingUnitId = affectingUnitId;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Meant for logs and debugging; the field order in the text follows the declaration
            // order.
            return string.Format("Type: {0}, AffectingAbility: {1}, AffectingUnitId: {2}", Type, AffectingAbility, AffectingUnitId);
        }

    }
}
