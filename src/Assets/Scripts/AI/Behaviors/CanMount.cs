/*
 * Reports through Reaction whether a humanoid unit's detector currently holds a free mountable
 * unit that is not a gatling turret.
 */
using Assets.Scripts.Units.Network;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class CanMount : ReactionConditional
    {
        public override void OnAwake()
        {
            base.OnAwake();

            // A unit of another type only triggers a warning here, and awake still completes.
            if (!(_unit is BaseHumanoidUnit))
            {
                Debug.LogWarningFormat("No {0} is found on {1}", typeof (BaseHumanoidUnit), transform.name);
                return;
            }
        }

        public override TaskStatus OnUpdate()
        {
            // A null unit reports false before the humanoid cast below.
            if (_unit == null)
            {
                return Reaction(false);
            }

            var currentMountableUnit = ((BaseHumanoidUnit) _unit).FreeMountableUnitDetector.CurrentMountableUnit;
            if (currentMountableUnit == null)
            {
                return Reaction(false);
            }
            
            // Gatling turrets are never reported as mountable, even when they are free.
            if (currentMountableUnit.Type == MountableUnitType.GatlingTurret || !currentMountableUnit.IsFree)
            {
                return Reaction(false);
            }

            return Reaction(true);
        }
    }
}
