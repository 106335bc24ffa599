/*
 * Hitscan weapon whose hit test takes its target from the required AutoAimComponent instead of its
 * own aim. The component is cached in Awake, and CheckFireHit reports a hit only when the
 * component's current target carries a Damageable and lies within this weapon's FiringRange.
 */
using Assets.Scripts.Abilities;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip, JsonObject(MemberSerialization.OptIn), RequireComponent(typeof(AutoAimComponent))]
    public class AutoAimHitscanWeapon : HitscanWeapon
    {
        private AutoAimComponent _autoAimComponent;

        protected override void Awake()
        {
            base.Awake();

            _autoAimComponent = GetComponent<AutoAimComponent>();
        }

        protected override bool CheckFireHit(bool didLagCompensate, out Vector3 hitPosition, out Damageable hitDamageable, out Vector3 hitFaceNormal)
        {
            if (_autoAimComponent == null)
            {
                throw new System.Exception(string.Format("No AutoAimComponent on Ability {0} on {1}", GetType().ToString(), name));
            }

            // Rescanning here replaces any lock held over from the periodic scan with the closest
            // target found now.
            if (didLagCompensate)
            {
                //make sure the locked on target is the one we fire at
                _autoAimComponent.ForceScanForRewindReplay();
            }

            // The component searches a sphere 7 units wider than FiringRange, so a target can be
            // locked yet out of reach: with FiringRange 20, a TargetDistance of 24 takes the else
            // branch.
            if (_autoAimComponent.TargetedTransform != null && _autoAimComponent.TargetDistance <= FiringRange)
            {
                hitDamageable = _autoAimComponent.TargetedTransform.GetComponent<Damageable>();
                hitPosition = _autoAimComponent.TargetedTransform.position;
            }
            else
            {
                hitDamageable = null;
                hitPosition = _autoAimComponent.HitPosition;
            }

            if (hitDamageable != null)
            {
                // The face normal is the unnormalized vector from the owning unit to the target.
                hitFaceNormal = hitPosition - OwningBaseUnit.transform.position;
            }
            else
            {
                // With no Damageable, both out vectors are zeroed and the method returns false.
                hitPosition = hitFaceNormal = Vector3.zero;
            }

            return hitDamageable != null;
        }
    }
}
