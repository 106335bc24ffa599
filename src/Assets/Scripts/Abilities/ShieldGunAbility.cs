/*
 * A held ability shields one target. When the hold starts, the server shields the unit the
 * auto-aim component is targeting and locks aim on it. Releasing, the target moving out of range,
 * or the owner dying removes the shield. Clients only lock or unlock the auto-aim with the hold.
 * FireWeapon is empty, so everything runs through OnHoldStatusChanged and InternalTick.
 */
using Assets.Scripts.Abilities.Buffs;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Newtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn), Skip]
    public class ShieldGunAbility : BaseBuffAbility, IRayBezierController
    {
        #region Editor Settings
        [Header("Visuals Fields")]
        [SerializeField, Tooltip("The bezier controller of the shield gun's ray visual")]
        private BezierController _rayBezierController;

        [Header("Logic Fields")]
        [SerializeField, JsonProperty, Range(0.1f, 1f), Tooltip("The time interval to check if an active shield target is too far")]
        private float _checkDistanceInterval = 0.2f;
        #endregion Editor Settings

        private BaseUnit _targettedUnit;
        /// <summary>
        /// Physics time before which InternalTick skips the range check.
        /// </summary>
        private float _nextDistanceCheckTime;

        public BezierController RayBezierController { get { return _rayBezierController; } }

        protected override void Start()
        {
            base.Start();
            if(OwningBaseUnit != null)
            {
                OwningBaseUnit.Damageable.Died += damageable =>
                {
                    TryRemoveShield();
                };
            }
        }

        /// <summary>
        /// Returning false excludes no candidate at this level when targets are evaluated.
        /// </summary>
        protected override bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit)
        {
            return false;
        }

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
        }

        protected override void OnHoldStatusChanged(bool isHolding, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            base.OnHoldStatusChanged(isHolding, isFirstExecution, inputMessage);
            // On a host both branches run: the server applies or removes the shield, and the
            // client toggles the aim lock.
            if (isServer)
            {
                HandleHoldStatusChangedServer(isHolding);
            }

            if (isClient)
            {
                HandleHoldStatusChangedClient(isHolding);
            }
        }

        private void HandleHoldStatusChangedClient(bool isHolding)
        {
            AutoAimComponent.IsLockedOnTarget = isHolding;
        }

        private void HandleHoldStatusChangedServer(bool isHolding)
        {
            if (isHolding)
            {
                if(AutoAimComponent.TargetedTransform == null)
                {
                    return;
                }

                // Does nothing if the auto-aim has no target or the target has no BaseUnit, so no
                // shield is applied and no lock is set by this path.
                _targettedUnit = AutoAimComponent.TargetedTransform.GetComponent<BaseUnit>();
                if (_targettedUnit == null)
                {
                    return;
                }

                ApplyShield();
            }
            else
            {
                TryRemoveShield();
            }
        }

        private void ApplyShield()
        {
            _targettedUnit.SetShieldedBy(OwningBaseUnit, Type, true);
            AutoAimComponent.IsLockedOnTarget = true;
        }

        /// <summary>
        /// Returns early when no unit is shielded, so the release, range and death paths can all
        /// call it more than once.
        /// </summary>
        private void TryRemoveShield()
        {
            if(_targettedUnit == null)
            {
                return;
            }

            _targettedUnit.SetShieldedBy(OwningBaseUnit, Type, false);
            _targettedUnit = null;
            AutoAimComponent.IsLockedOnTarget = false;
        }

        protected override void InternalTick(bool isFirstExecution)
        {
            base.InternalTick(isFirstExecution);
            if (!isServer || !isFirstExecution || _targettedUnit == null || _nextDistanceCheckTime > Time.fixedTime)
            {
                return;
            }

            // Checks at most once per interval. With an interval of 0.2 and a physics time of
            // 10.0, the next check happens at 10.2 or later.
            _nextDistanceCheckTime = Time.fixedTime + _checkDistanceInterval;
            Vector3 toTarget = _targettedUnit.transform.position - transform.position;
            // Distance is measured from this ability's transform to the target's position, and
            // compared against MaxRange.
            if (toTarget.magnitude > MaxRange)
            {
                TryRemoveShield();
            }
        }

        protected override void ActivateServerBuffLogic(BaseUnit targettedUnit)
        {
            // Shielding is handled by ApplyShield, so this override must never be reached.
            throw new System.Exception("ActivateServerBuffLogic should never be called on ShieldGunAbility!");
        }
    }
}
