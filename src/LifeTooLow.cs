/*
 * Reaction-delayed low-life check that also reweights this unit's influence map on every tick.
 * Below EscapeLifePercent it weights the defense-point mask up and the HP-based range mask down,
 * and above it the weights are reversed.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Influence_Maps;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class LifeTooLow : ReactionConditional
{
    public SharedUnitData Data;
    public SharedFloat EscapeLifePercent;

    private InfluenceMapDirectives _directives;

    public override void OnAwake()
    {
        base.OnAwake();
        _directives = GetComponent<InfluenceMapDirectives>();
        // The defense-point weight starts at neutral until the first update.
        _directives.UpdateMultiplier(MaskType.DefensePointPosition, 0);
    }

    public override TaskStatus OnUpdate()
    {
        if (_unit.Damageable.LifeRatio < EscapeLifePercent.Value)
        {
            _directives.UpdateMultiplier(MaskType.DefensePointPosition, 1);
            _directives.UpdateMultiplier(MaskType.RangeOffsetByHpAndX, -1);
            return Reaction(true);
        }
        _directives.UpdateMultiplier(MaskType.DefensePointPosition, -1);
        _directives.UpdateMultiplier(MaskType.RangeOffsetByHpAndX, 1);
        return Reaction(false);
    }
}
