/*
 * Lists eight ability attribute kinds, valued zero to seven by declaration order.
 */
using System;

namespace Assets.Abilities
{
	public enum SimpleAttributeType
	{
		Damage,
		Range,
		Speed,
		FireRate,
		Duration,
		Power,
		Amount,
		Cooldown
	}
}
