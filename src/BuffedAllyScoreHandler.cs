/*
 * Adds score on the server each time the unit buffs an ally, scaled by the buff's duration. For
 * example, a 4-second buff scores 4 × ArmyBoostScoreModifier. Serialization only defers to the
 * base class.
 */
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

public class BuffedAllyScoreHandler : BaseScoreHandler
{
	public override void OnStartServer()
	{
		base.OnStartServer();
		Unit.BuffedAlly += OnBuffedAlly;
	}

	private void OnBuffedAlly(BaseUnit target, BaseAbility baseaAbility, float duration)
	{
		IncreaseScore(duration * ScoreManager.ArmyBoostScoreModifier, baseaAbility);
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
