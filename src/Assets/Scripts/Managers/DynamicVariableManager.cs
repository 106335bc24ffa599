/*
 * Holds inspector-tuned values for global balancing: a base speed that scales any speed amount,
 * separate base damages for army and monster units, and a heal fraction for monsters at a segment
 * end. Callers pass raw amounts and get them back multiplied by the matching base value.
 */
using System;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class DynamicVariableManager : MonoSingleton<DynamicVariableManager>
    {
        [Tooltip("The monster base damage used throughout the game for dynamic balancing")]
        [Range(1, 100)]
        [SerializeField] private float _monsterBaseDamage = 1;

        [Tooltip("The army base damage used throughout the game for dynamic balancing")]
        [Range(1, 100)]
        [SerializeField] private float _armyBaseDamage = 1;

        [Tooltip("All unit base speed used throughout the game for dynamic balancing")]
        [Range(0.1f, 20)]
        [SerializeField]
        private float _unitsBaseSpeed = 1f;

        [Tooltip("The percentage of health restored to living monsters when the defense point is destroyed")]
        [Range(0, 1)]
        [SerializeField] private float _segmentEndMonsterHealPercent = 0.5f;

        #region Monobehaviour

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }
        #endregion

        /// <summary>
        /// E.g. a base speed of 1.5 and an amount of 4 give 6.
        /// </summary>
        public float GetCalculatedSpeed(float speedAmount)
        {
            return _unitsBaseSpeed * speedAmount;
        }

        public float GetCalculatedDamage(UnitMetaType unitMetaType,float amount)
        {
            switch (unitMetaType)
            {
                case UnitMetaType.Army:
                    return _armyBaseDamage * amount;
                case UnitMetaType.Monster:
                    return _monsterBaseDamage * amount;
                default:
                    // Meta types other than Army and Monster throw instead of returning the raw
                    // amount.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public float GetSegmentEndMonsterHealPercent()
        {
            return _segmentEndMonsterHealPercent;
        }
    }
}
