/*
 * Reaction-delayed condition that succeeds when this unit is within reach of the nearest enemy's
 * ability at AbilityIndex. Every exit goes through Reaction, so the shared counter is updated on
 * failures too.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class InMonstersAbilityRangeConditional : ReactionConditional
    {
        public int AbilityIndex;
        public SharedUnitData UnitData;

        public override TaskStatus OnUpdate()
        {
            if (UnitData == null || UnitData.Value == null || UnitData.Value.Count == 0)
            {
                return Reaction(false);
            }

            var target = AiTools.FindNearestEnemyUnit(UnitData.Value);

            if (target == null)
            {
                return Reaction(false);
            }

            // Until the enemy's abilities are synced, its ability range is not read and the check
            // fails.
            if (!target.Unit.BaseUnit.AreAbilitiesSynced())
            {
                return Reaction(false);
            }

            var range = global::Utils.BotUtil.GetBotAbilityRange(target.Unit.BaseUnit.GetAbilityByIndex(AbilityIndex));
            
            // The distance is the full 3D distance, so any height difference counts toward it.
            if (Vector3.Distance(target.Unit.transform.position, transform.position) <= range)
            {
                return Reaction(true);
            }

            return Reaction(false);
        }
    }
}
