using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Makes the set Unit the one enemy detected, at its ground-plane distance, for the tasks that act on the
    /// nearest detected enemy; fails without a unit.
    /// </summary>
    public class DetectUnitAction : Action
    {
        public SharedBaseUnit Unit;
        public SharedUnitData UnitData;

        private readonly List<UnitData> _data = new List<UnitData>();

        public override TaskStatus OnUpdate()
        {
            _data.Clear();
            UnitData.SetValue(_data);
            if (Unit.Value == null)
            {
                return TaskStatus.Failure;
            }

            var vectorToTarget = Unit.Value.transform.position - transform.position;
            vectorToTarget.y = 0;
            _data.Add(new UnitData(vectorToTarget.magnitude, Unit.Value.Damageable));
            return TaskStatus.Success;
        }
    }
}
