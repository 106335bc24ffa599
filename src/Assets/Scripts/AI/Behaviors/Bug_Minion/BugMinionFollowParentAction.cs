/*
 * Keeps a bug minion near its ParentMonster by picking random wander targets around the parent and
 * writing them to the shared Target. Each new target clears ReachedTargetTrigger, so a movement
 * task can set it again on arrival. The task runs indefinitely and fails only when there is no
 * parent. A minion too far from the parent is moved onto the parent directly.
 */
using Assets.Scripts.Networking;
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.AI.Behaviors.Bug_Minion
{
    public class BugMinionFollowParentAction : UnitAction<BugMinion>
    {
        public SharedFloat DelayBetweenPathfinding;
        public SharedFloat DistanceFromParentToTeleport;
        public SharedFloat MaximumDistanceFromParent;
        
        public SharedBool ReachedTargetTrigger;
        public SharedVector3 Target;
        private float _nextWanderTime;

        public override void OnAwake()
        {
            base.OnAwake();

            if (!WelrenexNetworkManager.IsServer)
            {
                return;
            }

            // A non-positive delay sets the wander time to float.MaxValue, so only the distance
            // checks in OnUpdate can choose a new target.
            if (DelayBetweenPathfinding.Value <= 0f)
            {
                _nextWanderTime = float.MaxValue;
            }
            else
            {
                _nextWanderTime = 0f;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (_unit.ParentMonster == null)
            {
                return TaskStatus.Failure;
            }
            
            if (!AiTools.IsInRange(transform.position, _unit.ParentMonster.transform.position, DistanceFromParentToTeleport.Value))
            {
                transform.position = _unit.ParentMonster.transform.position;
            }

            // A zero Target means unset; in that case the minion's own distance from the parent is
            // checked instead of the target's.
            if (Target.Value != default(Vector3) && !AiTools.IsInRange(Target.Value, _unit.ParentMonster.transform.position, MaximumDistanceFromParent.Value) ||
                Target.Value == default(Vector3) && !AiTools.IsInRange(transform.position, _unit.ParentMonster.transform.position, MaximumDistanceFromParent.Value) ||
                (ReachedTargetTrigger.Value &&  Time.time >= _nextWanderTime))
            {
                _nextWanderTime = Time.time + DelayBetweenPathfinding.Value;
                ChooseNewTargetPosition();
            }

            return TaskStatus.Running;
        }

        private Vector3 FindPositionNearParent(float randomDistance)
        {
            // Zeroing y after scaling shortens the offset. For example, the sphere point (0.6,
            // 0.8, 0) with distance 5 gives (3, 0, 0), so targets land between 0 and
            // randomDistance from the parent.
            var pos = Random.onUnitSphere * randomDistance;
            pos.y = 0f;
            var newPos = _unit.ParentMonster.transform.position + pos;
            return newPos;
        }

        private void ChooseNewTargetPosition()
        {
            Target.SetValue(FindPositionNearParent(MaximumDistanceFromParent.Value));
            ReachedTargetTrigger.SetValue(false);
        }
    }
}
