/*
 * Helicopter action that fires its hitscan weapon at the nearest monster while it is within reach,
 * turning toward it and, if asked, braking. The reach grows with the helicopter's speed. The task
 * keeps Running while firing and never clears IsFiring itself.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Utils;

public class HelicopterFireAction : Action
{
    private Helicopter _helicopter;
    private float _fireRange;

    public SharedUnitData Data;
    public SharedBool IsFiring;
    public SharedInt Rotation;
    public SharedFloat VelocityMultiplier;
    public SharedBool ShouldCounterVelocity;
    public SharedVector2 MovementDirection;
    
    public override void OnAwake()
    {
        base.OnAwake();
        _helicopter = GetComponent<Helicopter>();
        var weapon = _helicopter.GetAbility<HitscanWeapon>();
        _fireRange = global::Utils.BotUtil.GetBotAbilityRange(weapon);
    }

    public override TaskStatus OnUpdate()
    {
        var nearestEnemy = AiTools.GetNearestMonster(transform.position, MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true));

        if (nearestEnemy == null)
        {
            return TaskStatus.Failure;
        }

        // The distance is measured between 2D projections. Example: a fire range of 15, a speed of
        // 5 and a multiplier of 2 allow shooting up to 25 units away.
        if (Vector2.Distance(nearestEnemy.transform.position.ToVector2(), transform.position.ToVector2()) > _fireRange + _helicopter.Velocity.magnitude * VelocityMultiplier.Value)
        {
            return TaskStatus.Failure;
        }

        IsFiring.SetValue(true);

        if (ShouldCounterVelocity.Value)
        {
            // Setting the movement against the current velocity slows the helicopter while it
            // fires.
            MovementDirection.Value = -_helicopter.Velocity; 
        }

        var direction = (nearestEnemy.transform.position - transform.position).normalized;
        // The rotation is stored as an int, taken from the short angle of the direction to the
        // target.
        Rotation.SetValue((int)direction.AsShortAngle());

        return TaskStatus.Running;
    }
}
