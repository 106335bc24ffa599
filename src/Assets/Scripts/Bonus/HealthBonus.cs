using UnityEngine;

namespace Assets.Scripts.Bonus
{
    /// <summary>
    /// Health object can be placed on destructable building to provide user with health refil when destroying it.
    /// </summary>
    public class HealthBonus : BaseBonus
    {
        #region Editor Serialized Fields

        /// <summary>
        /// Amount of health to add to the damaging BaseUnit when it successfully destroies this damageable
        /// </summary>
        [Range(0f, 1f)]
        [Tooltip("Amount of health to add to the damaging BaseUnit when it successfully destroies this damageable")]
        [SerializeField]
        private float _relativeHealAmount = 0.2f;

        #endregion

		#region Public properties

		public override BonusType Type
		{
			get
			{
				return BonusType.Health;
			}
		}

		public override float Amount
		{
			get
			{
				// With 0.2 and a size factor of 1.5 this gives 0.3; the product can exceed 1 for
				// large objects.
				return _relativeHealAmount * SizeModifier;
			}
		}
		#endregion
	}
}
