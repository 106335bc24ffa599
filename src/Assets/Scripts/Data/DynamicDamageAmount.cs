using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// A configured damage (or life) amount, scaled by the dynamic balancing base of its side. The
    /// result is kept until it is recalculated, optionally from another amount.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DynamicDamageAmount
    {
        [SerializeField, JsonProperty]
        private UnitMetaType _unitMetaType;

        [SerializeField, JsonProperty]
        private float _amount;

        private float? _calculatedDamage;

        public DynamicDamageAmount(UnitMetaType unitMetaType, float amount)
        {
            _unitMetaType = unitMetaType;
            _amount = amount;
        }

        public float CalculatedDamage
        {
            get
            {
                if (!_calculatedDamage.HasValue)
                {
                    RecalculateDamage();
                }
                return _calculatedDamage.Value;
            }
        }

        /// <summary>
        /// Recalculates from overrideAmount when given, else from the configured amount.
        /// </summary>
        public void RecalculateDamage(float? overrideAmount = null)
        {
            float amount = overrideAmount ?? _amount;
            _calculatedDamage = DynamicVariableManager.instance != null
                ? DynamicVariableManager.instance.GetCalculatedDamage(_unitMetaType, amount)
                : amount;
        }
    }
}
