/*
 * Adds score on the server each time the unit absorbs damage: the absorbed amount times
 * ArmyAbsorbedDamageScoreModifier. For example, absorbing 50 scores 50 × that modifier.
 * Serialization only defers to the base class.
 */
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

public class DamageAbsorbedScoreHandler : BaseScoreHandler
{
	public override void OnStartServer()
	{
		base.OnStartServer();
		Unit.DamageAbsorbed += OnDamageAbsorbed;
	}

    private void OnDamageAbsorbed(BaseAbility baseAbility, float absorbedDamageAmount)
	{
		IncreaseScore(absorbedDamageAmount*ScoreManager.ArmyAbsorbedDamageScoreModifier, baseAbility);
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
