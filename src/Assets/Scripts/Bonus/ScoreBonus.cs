using UnityEngine;

namespace Assets.Scripts.Bonus
{
	/// <summary>
	/// Score object can be placed on destructable building to provide user with score when destroying it.
	/// </summary>
	public class ScoreBonus : BaseBonus
	{
		#region Editor Serialized Fields

		/// <summary>
		/// Base score granted before size scaling.
		/// </summary>
		[Tooltip("Amount of score to add to the damaging BaseUnit when it successfully destroies this damageable")]
		[SerializeField]
		private float _scoreAmount = 10f;

		#endregion

		#region Public properties

		public override BonusType Type
		{
			get
			{
				return BonusType.Score;
			}
		}

		public override float Amount
		{
			get
			{
				// With 10 and a size factor of 2 this gives 20 points.
				return _scoreAmount * SizeModifier;
			}
		}

		#endregion
	}
}
