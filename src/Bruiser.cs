/*
 * A monster that plays its fire-breath animation whenever a flamethrower weapon ability shows its
 * client-side activation effects.
 */
using System;
using Beebyte.Obfuscator;
using Newtonsoft.Json;

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
[Skip]
public class Bruiser : BaseMonster
{

	protected override void OnAbilityRegistered(Assets.Scripts.Abilities.BaseAbility ability)
	{
		base.OnAbilityRegistered(ability);
		// Only DurationFlamethrowerWeapon abilities drive the animation; every other ability gets
		// just the base handling.
		if (!(ability is Assets.Scripts.Weapons.DurationFlamethrowerWeapon))
		{
			return;
		}
		ability.ActivatedClientEffects += this.TriggerMonsterFireBreathAnimation;
	}

	[UnityEngine.Networking.ClientAttribute]
	private void TriggerMonsterFireBreathAnimation()
	{
		// Where no client is active the call only logs a warning; otherwise it sets the Fire
		// trigger on the model animator.
		if (!UnityEngine.Networking.NetworkClient.active)
		{
			UnityEngine.Debug.LogWarning("[Client] function 'System.Void Bruiser::TriggerMonsterFireBreathAnimation()' called on server");
		}
		else
		{
			base.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Fire]);
		}
	}

	public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
	{
		bool flag = default(bool);
		return flag | base.OnSerialize(writer, forceAll);
	}

	private void UNetVersion()
	{
	}

	public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
