/*
 * Marks a goal point that raises a one-time event when its target unit reaches it, either by
 * touching its trigger collider or by moving past its x position. Setup registers the point with
 * the manager and hides it. SetObjectivePoint then activates it and chooses the target. After the
 * event fires, its listeners are cleared and the point deactivates itself.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.World
{
    public class ObjectivePoint : MonoBehaviour, Assets.Scripts.LevelDesign.Interfaces.IIndexedObject
    {

        [SerializeField] [Tooltip("The visual container for the objective point")] private GameObject _visualContainer;
        public ushort Index { get; private set; }

        public event Action<ObjectivePoint> ObjectivePointReached;

        private BaseUnit _targetUnit;

        private void OnDestroy()
        {
            ObjectivePointReached = null;
        }

        private void OnTriggerEnter(Collider collider)
        {
            var hitUnit = collider.GetComponent<BaseUnit>();
            // Non-units are ignored. If a target is set, only that unit counts. With no target,
            // only a unit whose IsMine is true counts.
            if (hitUnit == null || _targetUnit != null && _targetUnit != hitUnit || _targetUnit == null && !hitUnit.IsMine)
                return;

            OnObjectivePointReached();
        }

        private void Update()
        {
            if (_targetUnit == null)
                return;

            // Checked every frame, so a target that is already past the point counts even without
            // touching the trigger.
            var capturing = DidUnitPassObjectivePoint(_targetUnit.transform.position, _targetUnit.IsArmy);
            if (!capturing)
                return;

            OnObjectivePointReached();
        }

        private bool DidUnitPassObjectivePoint(Vector3 unitPosition, bool isArmy)
        {
            // Army units pass when their x is below the point's x and other units when it is
            // above. For example, with the point at x=10, an army unit at 9 has passed.
            return isArmy
                ? unitPosition.x < transform.position.x
                : unitPosition.x > transform.position.x;
        }

        private void OnObjectivePointReached()
        {
            ObjectivePointReached.SafeInvoke(this, true);
            // Subscribers must attach again before the point is reused.
            ObjectivePointReached = null;

            SetObjectivePoint(false);
        }

        public void Setup(ushort index)
        {
            Index = index;

            Managers.ObjectivePointsManager.instance.RegisterPoint(this);

            SetObjectivePoint(false);
        }

        /// <param name="showVisuals">argument applies only if the point is active</param>
        /// <param name="newTarget">if null, the local player's unit becomes the target</param>
        public void SetObjectivePoint(bool isActive, BaseUnit newTarget = null, bool showVisuals = true)
        {
            gameObject.SetActive(isActive);
            _visualContainer.SetActive(isActive ? showVisuals : false);
            _targetUnit = newTarget != null ? newTarget : Player.Controller.PlayerControllerClient.Me.Unit;
        }
    }
}
