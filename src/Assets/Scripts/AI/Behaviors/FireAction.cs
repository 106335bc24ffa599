/*
 * Drives the firing inputs for the ability at AbilityIndex against the nearest enemy from
 * UnitData, choosing how to aim by the ability's AimingControls. OnAwake fixes the aiming style
 * and, for move-to-aim abilities on units with turn speed, the PhysicsCastData. OnUpdate sets the
 * ability's IsFiring flag and, depending on the style, writes Rotation, MovementDirection or the
 * tap Target. The task fails when no enemy exists and otherwise reports Success only when FireOnce
 * is set.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class FireAction : UnitAction<BaseUnit>
    {
        private PhysicsCastData _physicsCastData;

        public SharedInt AbilityIndex;
        public SharedUnitData UnitData;
        public SharedBoolArray IsFiring;
        public SharedShort Rotation;
        public SharedBool FireOnce;
        public SharedVector2 Target;
        public SharedVector2 MovementDirection;
        private AimingControls _aimingControls;

        public override void OnAwake()
        {
            base.OnAwake();

            var ability = _unit.GetAbilityByIndex(AbilityIndex.Value);
            // Abilities that are neither BaseDamageAbility nor BaseMonsterDamageAbility fire
            // without aiming.
            if (!(ability is BaseDamageAbility) && !(ability is BaseMonsterDamageAbility))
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
            var enemyData = AiTools.FindNearestEnemy(UnitData.Value);
            if (enemyData == null || !enemyData.Unit)
            {
                return TaskStatus.Failure;
            }

            switch (_aimingControls)
            {
                case AimingControls.AutoAim:
                    IsFiring.Value[AbilityIndex.Value] = true;
                    break;
                case AimingControls.Movement:
                    // Without cast data, units with turn speed keep running without firing.
                    if (_physicsCastData == null && _unit.HasTurnSpeed)
                    {
                        return TaskStatus.Running;
                    }

                    // With cast data, the shot fires only if the cast from the current position
                    // and rotation hits something; otherwise the task fails.
                    if (_physicsCastData != null)
                    {
                        var validTargets = AOEWeaponUtil.GetValidHitDamageables(transform.position, transform.rotation, _physicsCastData, (LayerMask) (_unit.IsMonster ? 642851328 : Masks.ArmyEnemies));
                        
                        if (validTargets.Count == 0)
                        {
                            return TaskStatus.Failure;
                        }
                    }
                    else
                    {
                        // Units without turn speed aim by moving: the direction toward the enemy
                        // goes into MovementDirection.
                        MoveRotateTowardsEnemy(enemyData);
                    }

                    IsFiring.Value[AbilityIndex.Value] = true;
                    break;
                case AimingControls.DualStick:
                    IsFiring.Value[AbilityIndex.Value] = true;
                    RotateTowardsEnemy(enemyData);
                    break;
                case AimingControls.Tap:
                    var ability = _unit.GetAbilityByIndex(AbilityIndex.Value) as ActivatedTapArtilleryProjectileWeapon;
                    if (ability == null)
                    {
                        Debug.LogWarningFormat("Can't shoot tap ability {0} of {1}", AbilityIndex, gameObject.name);
                        return TaskStatus.Failure;
                    }
                    IsFiring.Value[AbilityIndex.Value] = true;

                    // The target position is written only while the ability listens for a tap, and
                    // it uses the enemy's position with height set to zero.
                    if (!ability.IsListeningToTap)
                    {
                        break;
                    }
                    
                    var pos = enemyData.Unit.transform.position;
                    pos.y = 0;
                    Target.SetValue(pos.ToVector2());
                    break;
                case AimingControls.NoAiming:
                    IsFiring.Value[AbilityIndex.Value] = true;
                    break;
                // Unhandled styles log an error and fall through to the status below without
                // setting IsFiring.
                default:
                    Debug.LogError("No aiming control handle for " + _aimingControls);
                    break;
            }

            // The result is Running whenever FireOnce is off, whether or not the ability is
            // active, and Success whenever FireOnce is on.
            if (!FireOnce.Value && _unit.GetAbilityByIndex(AbilityIndex.Value).IsCurrentlyActive)
            {
                return TaskStatus.Running;
            }

            return FireOnce.Value ? TaskStatus.Success : TaskStatus.Running;
        }

        private void RotateTowardsEnemy(UnitData enemyData)
        {
            var direction = enemyData.Unit.transform.position - transform.position;
            var dir = direction.normalized;
            var targetRotation = dir.AsShortAngle();

            // The write is skipped only when the angle matches the current yaw exactly, since
            // float.Epsilon is the smallest positive float.
            if (Mathf.Abs(targetRotation - transform.rotation.eulerAngles.y) <= float.Epsilon)
            {
                return;
            }

            Rotation.SetValue(targetRotation);
        }
        
        private void MoveRotateTowardsEnemy(UnitData enemyData)
        {
            // The direction is not normalized, so its length is the distance to the enemy.
            MovementDirection.SetValue((enemyData.Unit.transform.position - transform.position).ToVector2());
        }
    }
}
