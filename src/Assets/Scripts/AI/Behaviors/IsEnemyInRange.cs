/*
 * Reaction-delayed condition that succeeds when any detected enemy lies farther away than
 * MinimumRange and no farther than this unit's fire range.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsEnemyInRange : ReactionConditional
    {
        public SharedInt AbilityIndex;
        public SharedUnitData UnitData;
        public SharedFloat MinimumRange;

        private float _fireRange;

        public override void OnAwake()
        {
            base.OnAwake();

            // The fire range is fixed at wake. In artillery mode it is the artillery weapon's
            // blast radius, otherwise it is the bot range of the ability at AbilityIndex, and a
            // later change of mode is not picked up.
            _fireRange = _unit.IsArtilleryMode ?
                _unit.GetAbility<ArtilleryProjectileWeapon>().BlastRadius :
                global::Utils.BotUtil.GetBotAbilityRange(_unit.GetAbilityByIndex(AbilityIndex.Value));
        }

        public override TaskStatus OnUpdate()
        {
            if (UnitData.Value.Count == 0)
            {
                return Reaction(false);
            }

            for (int i = 0; i < UnitData.Value.Count; i++)
            {
                // Example: a fire range of 20 with MinimumRange 5 accepts distances above 5 up to
                // and including 20, so an enemy at exactly 5 does not count.
                if (UnitData.Value[i].Distance <= _fireRange && UnitData.Value[i].Distance > MinimumRange.Value)
                {
                    return Reaction(true);
                }
            }

            return Reaction(false);
        }
    }
}
