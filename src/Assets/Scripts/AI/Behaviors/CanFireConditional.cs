/*
 * Decides whether a bot's ability at AbilityIndex could fire now, and reports the result through
 * Reaction. OnAwake resolves the fire range and aiming style once. OnUpdate then checks the
 * cooldown and picks a target position: the shared Target, or the nearest enemy when Target is
 * zero. Finally it either tests a physics cast from the unit's current pose or compares the
 * distance against the range limits.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class CanFireConditional : ReactionConditional
    {
        public SharedInt AbilityIndex;
        public SharedBool IgnoreCooldown;
        public SharedUnitData UnitData;
        public SharedVector3 Target;
	    public SharedFloat MinimumRange = 0f;
        private float _fireRange;
        private PhysicsCastData _physicsCastData;
        private AimingControls _aimingControls;

        public override void OnAwake()
        {
	        base.OnAwake();
	        
            // In artillery mode the weapon's blast radius serves as the range, and that range is
            // later measured from the crosshair rather than from the unit.
            _fireRange = _unit.IsArtilleryMode ? _unit.GetAbility<ArtilleryProjectileWeapon>(false).BlastRadius : BotUtil.GetBotAbilityRange(_unit.GetAbilityByIndex(AbilityIndex.Value));

            var ability = _unit.GetAbilityByIndex(AbilityIndex.Value);
            // Abilities that neither deal damage nor are HumanInfestationAbility get NoAiming,
            // which skips the maximum-range test.
            if (!ability.IsDamageAbility() && !(ability is HumanInfestationAbility))
            {
                _aimingControls = AimingControls.NoAiming;
                return;
            }
            
            _aimingControls = _unit.GetAimingControls(AbilityIndex.Value);
            if (_aimingControls == AimingControls.Movement && _unit.HasTurnSpeed)
            {
                _physicsCastData = ability.GetComponent<PhysicsCastData>();
                if (_physicsCastData == null)
                {
                    Debug.LogError($"Can't evaluate MoveToAim ability {_unit.GetAbilityByIndex(AbilityIndex.Value).Type} of {_unit.Type} - Not a physics cast ability");
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            // An empty UnitData fails even when Target is set.
            if (UnitData.Value.Count == 0 || !IgnoreCooldown.Value && !_unit.GetAbilityByIndex(AbilityIndex.Value).Cooldown.IsReady)
            {
                return Reaction(false);
            }

            Vector3 enemyPos;
            if (Target.Value == default(Vector3))
            {
                var enemyData = AiTools.FindNearestEnemy(UnitData.Value);
                if (enemyData == null || !enemyData.Unit)
                {
                    return Reaction(false);
                }

                enemyPos = enemyData.Unit.transform.position;
            }
            else
            {
                enemyPos = Target.Value;
            }

            if (_aimingControls == AimingControls.Movement && _unit.HasTurnSpeed)
            {
                if (_physicsCastData == null)
                {
                    return Reaction(false);
                }

                // This branch depends only on what the cast shape from the current position and
                // rotation would hit, not on enemyPos. Monsters use a fixed numeric mask; other
                // units use Masks.ArmyEnemies.
                var validTargets = AOEWeaponUtil.GetValidHitDamageables(transform.position, transform.rotation, _physicsCastData, (LayerMask) (_unit.IsMonster ? 642851328 : Masks.ArmyEnemies));
                if (validTargets.Count == 0)
                {
                    return Reaction(false);
                }
                return Reaction(true);
            }

            var origin = _unit.IsArtilleryMode ? _unit.Crosshair.transform.position : transform.position;
            var distance = Vector3.Distance(enemyPos, origin);
            // Example with range 10 and MinimumRange 3: a distance of 2 or 12 fails and 5 passes.
            // With NoAiming, 12 passes but 2 still fails.
            if (_aimingControls != AimingControls.NoAiming && distance > _fireRange || MinimumRange.Value > 0f && distance < MinimumRange.Value)
            {
                return Reaction(false);
            }

            return Reaction(true);
        }
    }
}
