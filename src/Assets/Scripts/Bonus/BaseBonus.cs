/*
 * Base for bonus components whose type and amount come from subclasses, with a modifier that
 * scales with object size.
 */
using UnityEngine;

namespace Assets.Scripts.Bonus
{
	public abstract class BaseBonus : MonoBehaviour, IBonus
	{
		[SerializeField]
		private Vector2 _defaultBoxSize = new Vector2(20f, 20f);

		public abstract BonusType Type { get; }

		public abstract float Amount { get; }

		protected float SizeModifier
		{
			get
			{
				var size = transform.localScale;
				var localSize = size.x + size.z;
				// The default 20x20 box gives (20+20)*2/20 = 4, so a local scale of x=2, z=2
				// yields a factor of 1.
				var originalSize = (_defaultBoxSize.x + _defaultBoxSize.y) * 2 / 20;
				var factor = localSize / originalSize;
				return factor;
			}
		}
	}
}
