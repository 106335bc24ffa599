/*
 * Maps each monster type to the unit type with the same name: a Bruiser becomes UnitType.Bruiser.
 * Any other value throws ArgumentOutOfRangeException.
 */
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using System;

namespace Assets.Scripts.Utils
{
    public static class MonsterTypeExentsions
    {
        /// <summary>
        /// Translates a monster type to the corresponding unit type
        /// </summary>
        public static UnitType GetAsUnitType(this MonsterType monsterType)
        {
            switch (monsterType)
            {
                case MonsterType.Bruiser:
                    return UnitType.Bruiser;
                case MonsterType.Crawler:
                    return UnitType.Crawler;
                default:
                    throw new ArgumentOutOfRangeException("monsterType", monsterType, null);
            }
        }
    }
}
