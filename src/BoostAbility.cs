/*
 * On activation, adds a forward booster stat modifier with value _boostForce for _boostTime
 * seconds. On clients, the while-active particle systems and a looping sound are timed to the same
 * _boostTime. The particles get a small extra buffer from the model.
 */
using Newtonsoft.Json;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class BoostAbility : BaseAbility
{
	[JsonProperty]
	[SerializeField]
	private float _boostForce = 3f;
	[JsonProperty]
	[SerializeField]
	private float _boostTime = 3f;

	protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
	{
		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.ForwardBoosters, _boostTime, _boostForce);
	}

	protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
		if (BaseAbilityModel != null)
		{
			BaseAbilityModel.SetLifetimeWhileActiveParticleSystems(_boostTime);
		}
		
		TryPlaySound(AbilitySoundType.StartLoop, _boostTime);
	}
}
