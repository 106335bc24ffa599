/*
 * Runs as a behavior-tree task that never finishes: it returns Running on every update, whether or
 * not it scanned. Between scans the shared UnitData keeps the previous result. The same private
 * list is cleared, refilled and handed to it on each scan.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// A monster bot's eyes: every CheckInterval seconds lists the living, visible army units,
    /// nearest first, with ground-plane distances.
    /// </summary>
    public class ArmyDetectorAction : Action
    {
        public SharedUnitData UnitData;
        public SharedFloat CheckInterval;

        private float _lastTimeChecked;
        private readonly List<UnitData> _data = new List<UnitData>();

        public override TaskStatus OnUpdate()
        {
            // _lastTimeChecked starts at 0, so with CheckInterval 0.5 no scan happens until
            // Time.time reaches 0.5. An interval of 0 or less scans on every update.
            if (Time.time - _lastTimeChecked < CheckInterval.Value)
            {
                return TaskStatus.Running;
            }
            _lastTimeChecked = Time.time;

            _data.Clear();
            foreach (BaseUnit unit in UnitManager.ArmyUnits)
            {
                if (unit != null && unit.Damageable.IsAlive && unit.IsVisible)
                {
                    Vector3 vectorToTarget = unit.transform.position - transform.position;
                    // Zeroing the height measures horizontal distance only: an offset of (3, 10,
                    // 4) gives 5.
                    vectorToTarget.y = 0;
                    _data.Add(new UnitData(vectorToTarget.magnitude, unit.Damageable));
                }
            }
            _data.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            UnitData.SetValue(_data);
            return TaskStatus.Running;
        }
    }
}
