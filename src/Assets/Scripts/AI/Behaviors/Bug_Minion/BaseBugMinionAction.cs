/*
 * Base for bug-minion behavior tasks that steer along an A* path by writing a movement angle into
 * a shared controller input. Subclasses call SetTarget to request a path from the minion's Seeker,
 * whose callback stores it. They then call HandleMovement each tick to consume waypoints and
 * update Input. DidReachTarget stays true until a later SetTarget succeeds in starting a new path.
 */
using System;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors.Bug_Minion
{
    public abstract class BaseBugMinionAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedControllerInput Input;
        protected BugMinion Minion { get; private set; }
        protected bool DidReachTarget { get; private set; }
        protected Vector3? Target { get; private set; }
        private Path _path;
        
        public override void OnAwake()
        {
            base.OnAwake();
            
            Minion = GetComponent<BugMinion>();

            // Clients return before the component check, so on a client Minion may be null without
            // an exception.
            if (!WelrenexNetworkManager.IsServer)
            {
                return;
            }

            if (Minion == null)
            {
                throw new Exception($"No unit component found on {GetType()} ({gameObject.name})!");
            }
        }

        protected void SetTarget(Vector3 target)
        {
            // Repeating the current target is ignored while the minion is still travelling, but
            // once the target is reached the same target is requested again. A null Target never
            // equals target, so the first call proceeds.
            if (Target == target && !DidReachTarget)
            {
                return;
            }
            
            // A new path is requested only when the seeker is idle; otherwise Target and _path keep
            // the old target until a later call finds it idle.
            if (Minion.Seeker.IsDone())
            {
                Target = target;
                Minion.Seeker.StartPath(transform.position, target, path =>
                {
                    _path = path;
                });
                DidReachTarget = false;
            }
        }

        protected void HandleMovement()
        {
            if (_path == null)
            {
                return;
            }

            // Being within 1 unit of Target counts as arrival even if waypoints remain.
            if (DidReachTarget || Target.HasValue && IsInRange(transform.position, Target.Value, 1))
            {
                DidReachTarget = true;
                return;
            }

            var currentNode = Vector3.zero;
            // Drops waypoints closer than 0.3 units from the front of the stored path list, so the
            // list shrinks as the minion advances.
            while (_path.path.Count > 0)
            {
                currentNode = (Vector3) _path.path[0].position;
                var posDistance = Vector3.Distance(currentNode, transform.position);
                if (posDistance < 0.3f)
                {
                    _path.path.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }

            if (_path.path.Count == 0)
            {
                DidReachTarget = true;
                return;
            }
            
            var dir = currentNode - transform.position;
            Input.Value.MovementAngle = dir.normalized.AsShortAngle();
        }

        protected static bool IsInRange(Vector3 a, Vector3 b, float maxRange)
        {
            return Vector3.Distance(a, b) <= maxRange;
        }
    }
}
