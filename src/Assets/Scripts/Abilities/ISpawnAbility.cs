/*
 * Contract for a spawning ability whose byte counts (0 to 255) are raised through an event and
 * shown in current and maximum texts.
 */
using System;
using UnityEngine.UI;

namespace Assets.Scripts.Abilities
{
	public interface ISpawnAbility
	{
		int MaxNumberOfObjects
		{
			get;
		}

		event Action<byte> SpawnCountChanged;

		void UpdateAbilityCounter(byte count);

		void SetupAbilityCounter(Text abilityCounterTextCurrent, Text abilityCounterTextMax);
	}
}
