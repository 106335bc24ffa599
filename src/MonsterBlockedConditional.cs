/*
 * Reaction-delayed check for a living obstacle just ahead of this monster. It casts a capsule
 * sized from the CharacterController one unit in front along RealRotation, against the
 * movement-blocker layers. The first live Damageable it finds sets Rotation to face that obstacle
 * and is stored in BlockerPosition. OnDrawGizmos draws the same probe for debugging.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class MonsterBlockedConditional : ReactionConditional
{
    public SharedShort Rotation;
    public SharedQuaternion RealRotation;
    public SharedVector3 BlockerPosition;

    private float _capsuleHeight;
    private float _capsuleRadius;
    private Vector3 _capsuleCenter;

    private const int WALK_DISTANCE = 1;
    private const int BLOCKER_LAYER_MASK = Masks.DamageableMovementBlockers;

    public override void OnAwake()
    {
        base.OnAwake();

        var characterController = GetComponent<CharacterController>();
        _capsuleHeight = characterController.height;
        // Only the radius is scaled, using the x scale, while height and center stay unscaled.
        _capsuleRadius = characterController.radius * transform.localScale.x;
        _capsuleCenter = characterController.center;
    }

    public override TaskStatus OnUpdate()
    {
        var center = transform.position + _capsuleCenter + RealRotation.Value * Vector3.forward * WALK_DISTANCE;
        // The probe is flattened to ground level, so the cast does not follow the monster's
        // height.
        center.y = 0;

        var colliders = PhysicsCastingUtil.CapsuleCast(center, _capsuleHeight, _capsuleRadius, BLOCKER_LAYER_MASK);

        if (colliders.Length <= 0)
        {
            return Reaction(false);
        }

        for (int i = 0; i < colliders.Length; i++)
        {
            var damageable = colliders[i].GetComponent<Damageable>();

            // Colliders that are dead or have no Damageable are skipped, so only living blockers
            // count.
            if (damageable == null || !damageable.IsAlive)
            {
                continue; 
            }

            var direction = colliders[i].transform.position - transform.position;
            Rotation.SetValue(direction.normalized.AsShortAngle());
            BlockerPosition.SetValue(damageable.transform.position);
            return Reaction(true); 
        }
        
        return Reaction(false);
    }

    public override void OnDrawGizmos()
    {
        if (transform == null)
            return;

        var center = transform.position + _capsuleCenter + RealRotation.Value * Vector3.forward * WALK_DISTANCE;
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(center + _capsuleHeight * 0.5f * Vector3.up, _capsuleRadius);
        Gizmos.DrawWireSphere(center, _capsuleRadius);
        // Unlike the cast, the drawn capsule keeps the monster's height instead of sitting at y 0.
        Gizmos.DrawWireSphere(center + _capsuleHeight * 0.5f * Vector3.down, _capsuleRadius);
    }
}
