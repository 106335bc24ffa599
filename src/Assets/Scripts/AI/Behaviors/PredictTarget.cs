/*
 * Artillery aiming action that leads the nearest enemy by estimating where it will be when a shell
 * fired now lands, and writes that point to Target. The work runs only once every CheckInterval
 * seconds, and the task keeps Running in between and after a successful aim. Before predicting, it
 * points every detected enemy's path seeker at the first defense point, so each prediction follows
 * a path toward that point.
 */
using Assets.Scripts.AI.Prediction;
using Assets.Scripts.Managers;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class PredictTarget : Action
    {
        public SharedUnitData UnitData;
        public SharedVector3 Target;

        public SharedFloat CheckInterval;

        private Artillery _artillery;

        private float _lastTimeChecked;

        public override void OnAwake()
        {
            // Starting the timer at wake delays the first prediction by one full interval.
            _lastTimeChecked = Time.time;
            _artillery = GetComponent<Artillery>();
        }

        public override TaskStatus OnUpdate()
        {
            if (Time.time - _lastTimeChecked < CheckInterval.Value)
            {
                return TaskStatus.Running;
            }

            // The timer restarts even when the check below fails, so a failed check is not retried
            // before the next interval.
            _lastTimeChecked = Time.time;

            if (UnitData.Value.Count == 0 || BuildingManager.Instance.DefensePoints.Count == 0)
            {
                return TaskStatus.Failure;
            }

            for (int i = 0; i < UnitData.Value.Count; i++)
            {
                if (UnitData.Value[i] == null || UnitData.Value[i].Unit == null)
                {
                    continue;
                }

                var prediction = PredictionManager.instance.GetPredictionPack(UnitData.Value[i].Unit.BaseUnit);

                if (prediction == null)
                {
                    continue;
                }

                // Only the first defense point is used, however many points exist.
                prediction.Seeker.SetTarget(BuildingManager.Instance.DefensePoints[0].transform.position);
            }

            var target = AiTools.FindNearestEnemy(UnitData.Value);

            if (target == null)
            {
                return TaskStatus.Failure;
            }

            var targetPrediction = PredictionManager.instance.GetPredictionPack(target.Unit.BaseUnit);

            if (targetPrediction == null)
            {
                return TaskStatus.Failure;
            }

            var speedPerSecond = targetPrediction.Speedometer.GetCurrentSpeed();

            var totalTimeToHit = _artillery.Crosshair.CurrentProjectileTravelTime();

            // Example: a speed of 4 per second and a travel time of 2.5 seconds give a point 10
            // units along the predicted path.
            var predictedDistance = speedPerSecond * totalTimeToHit;

            var predictedPoint = targetPrediction.Seeker.GetPointOnPathByDistance(predictedDistance);

            // A zero vector is taken to mean that no point was found.
            if (predictedPoint == Vector3.zero)
            {
                return TaskStatus.Failure;
            }

            Target.SetValue(predictedPoint);

            return TaskStatus.Running;
        }
    }
}
