/*
 * Behavior-tree condition that succeeds while this unit is inside any capture point that is not
 * yet captured, and subclasses reuse InCapturePoint to look at that point. OnAwake caches the unit
 * and every capture point in the scene once, so points created later are not seen.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace AI.Behaviors
{
    public class IsInCapturePoint : Conditional
    {
        protected BaseUnit _unit;
        protected CapturePoint[] _capturePoints;

        public override void OnAwake()
        {
            _unit = GetComponent<BaseUnit>();

            if (_unit == null)
            {
                Debug.LogWarningFormat("No BaseUnit is found on {0}", transform.name);
                return;
            }

            _capturePoints = FindObjectsOfType<CapturePoint>();
        }

        protected CapturePoint InCapturePoint()
        {
            // The first match in scene-search order is returned, so when several points overlap
            // only one is reported.
            for (int i = 0; i < _capturePoints.Length; i++)
            {
                if (!_capturePoints[i].IsCaptured && _capturePoints[i].IsMonsterInPoint(_unit))
                {
                    return _capturePoints[i];
                }
            }

            return null;
        }

        public override TaskStatus OnUpdate()
        {
            return InCapturePoint() != null ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
