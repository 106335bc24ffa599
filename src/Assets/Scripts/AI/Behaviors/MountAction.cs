/*
 * Action that sends a request to enter whatever free mountable unit the humanoid's detector
 * currently reports, naming it by its network id. Success means only that the request was sent,
 * not that the unit is mounted.
 */
using Assets.Scripts.Units.Network;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class MountAction : UnitAction<BaseHumanoidUnit>
    {
        private PlayerNetworkMountableUnitControls _mountableUnitControls;

        public override void OnAwake()
        {
            base.OnAwake();

            // Without a unit there is no player controller to read the mount controls from.
            if (_unit == null)
            {
                return;
            }

            _mountableUnitControls = _unit.PlayerController.GetComponent<PlayerNetworkMountableUnitControls>();
        }

        public override TaskStatus OnUpdate()
        {
            var unit = _unit.FreeMountableUnitDetector.CurrentMountableUnit;

            if (unit == null)
            {
                return TaskStatus.Failure;
            }

            _mountableUnitControls.EnterMountableUnitRequest(unit.netId.Value);
            return TaskStatus.Success;
        }
    }
}
