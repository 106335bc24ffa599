/*
 * Condition that succeeds when the strongest node on this unit's influence map is strong enough.
 * Minions read their parent monster's minion directives, and other units use their own
 * InfluenceMapDirectives component.
 */
using Assets.Scripts.Units.Monster;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsHighestInfluenceInRange : Conditional
    {
        public SharedFloat Range;

        private BaseUnit _unit;
        private InfluenceMapDirectives _directives;

        public override void OnAwake()
        {
            base.OnAwake();

            _unit = GetComponent<BaseUnit>();

            if (_unit.IsMinion)
            {
                _directives = ((BaseMinion) _unit).ParentMonster.MinionInflunceDirectives;
            }
            else
            {
                _directives = GetComponent<InfluenceMapDirectives>();
            }
        }

        public override TaskStatus OnUpdate()
        {
            var highest = _directives.InfluenceMap.GetNodeWithHighestInfluence();

            if (highest == null)
            {
                return TaskStatus.Failure;
            }

            // The threshold is 500 * (1 - Range). Range 0.8 gives 100 and Range 0 gives 500, while
            // Range 1 gives 0, so any non-negative influence passes.
            if (_directives.InfluenceMap.GetTileInfluence(highest.NodeInGridIndex) < 500f * (1 - Range.Value))
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
