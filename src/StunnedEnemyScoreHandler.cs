/*
 * Adds server-side score whenever Unit raises StunnedEnemy: stun duration times the stun modifier,
 * credited to the stunning ability.
 */
using Assets.Scripts.Units;

public class StunnedEnemyScoreHandler : BaseScoreHandler
{
    // Methods
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.StunnedEnemy += OnStunnedEnemy;
    }

    private void OnStunnedEnemy(BaseUnit target, Assets.Scripts.Abilities.BaseAbility baseaAbility, float duration)
    {
        IncreaseScore(duration * ScoreManager.ArmyStunScoreModifier, baseaAbility);
    }

}
