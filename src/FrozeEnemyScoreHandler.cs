/*
 * Adds server-side score whenever Unit raises FrozeEnemy: slow time times slow amount times the
 * freeze modifier, credited to the ability.
 */
using Assets.Scripts.Units;

public class FrozeEnemyScoreHandler : BaseScoreHandler
{
    // Methods
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.FrozeEnemy += OnFrozeEnemy;
    }

    private void OnFrozeEnemy(BaseUnit target, Assets.Scripts.Abilities.BaseAbility baseAbility, float slowTime, float slowAmount)
    {
        IncreaseScore((slowTime * slowAmount) * ScoreManager.ArmyFreezeScoreModifier, baseAbility);
    }

}
