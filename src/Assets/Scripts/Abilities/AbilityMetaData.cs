/*
 * Plain value pair of an ability type and its level, filled by the constructor.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.Abilities
{
    public struct AbilityMetaData
    {
        public AbilityType Type;
        public int Level;

        public AbilityMetaData (AbilityType type, int level)
        {
            Type = type;
            Level = level;
        }
    }
}
