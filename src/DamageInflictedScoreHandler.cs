/*
 * Adds score on the server each time the unit inflicts damage: the damage times
 * ArmyDamageScoreModifier. The target is ignored, so every hit counts the same way. Serialization
 * adds nothing beyond the base class.
 */
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

public class DamageInflictedScoreHandler : BaseScoreHandler
{
	public override void OnStartServer()
	{
		base.OnStartServer();
		Unit.DamageInflicted += OnDamageInflicted;
	}

    private void OnDamageInflicted(BaseAbility ability, float inflictedDamage, Damageable target)
	{
		IncreaseScore(inflictedDamage*ScoreManager.ArmyDamageScoreModifier, ability);
	}

	#region UNET Version
	public override bool OnSerialize( NetworkWriter writer, bool forceAll )
	{
		bool dirty = false;
		bool baseDirty = base.OnSerialize( writer, forceAll );

		return dirty | baseDirty;
	}

	public override void OnDeserialize( NetworkReader reader, bool initialState )
	{
		base.OnDeserialize( reader, initialState );

	}
	#endregion
}
