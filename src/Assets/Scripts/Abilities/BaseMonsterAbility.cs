/*
 * On Start, resolves the owning unit as a BaseMonster so subclasses can use it through
 * OwnerMonster. For minions the cast is skipped and OwnerMonster stays null. A non-minion owner
 * that is not a BaseMonster logs a warning and this component is destroyed.
 */
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class BaseMonsterAbility : BaseAbility
	{
		protected BaseMonster OwnerMonster { get; private set; }

		protected override void Start()
		{
			base.Start();

			if (OwningBaseUnit.IsMinion)
			{
				return;
			}

			OwnerMonster = OwningBaseUnit as BaseMonster;
			if (OwnerMonster == null)
			{
				Debug.LogWarning("BaseMonsterAbility expects to be placed on a monster!", gameObject);
				Destroy(this);
				return; // no need to continue execution - this component is doomed
			}
		}
	}
}
