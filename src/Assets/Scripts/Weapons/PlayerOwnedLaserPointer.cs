/*
 * Attaches a laser pointer effect to the firing point of the first weapon ability registered on
 * the local player's unit. Binding waits for the unit's local-player event. A unit not owned
 * locally removes this component. Otherwise FindFirstWeaponAbility is handed to the unit's
 * registration handler, which binds once and ignores later abilities.
 */
using UnityEngine;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Weapons
{
    [RequireComponent(typeof(BaseUnit))]
    public class PlayerOwnedLaserPointer : MonoBehaviour
    {
        private bool _didBind;

        private void Awake()
        {
            var owningBaseUnit = GetComponent<BaseUnit>();
            owningBaseUnit.FlaggedAsLocalPlayerUnit += TryBind;
        }

        private void FindFirstWeaponAbility(BaseAbility baseAbility, int i)
        {
            if (_didBind)
            {
                return;
            }

            var projectileWeapon = baseAbility as BaseWeapon;
            if (projectileWeapon == null)
            {
                return;
            }

            var originalLaserPointer = Resources.Load<LaserPointer>("FX/Laser Pointer");
            var laserPointer = Instantiate(originalLaserPointer);
            var abilityRange = projectileWeapon.GetAbilityRange(false);
            // Infinite range skips Init, so the pointer keeps the length set on its prefab.
            if (abilityRange != float.PositiveInfinity)
            {
                laserPointer.Init(abilityRange);
            }

            laserPointer.transform.parent = projectileWeapon.FiringPoint;
            laserPointer.transform.localRotation = Quaternion.identity;
            laserPointer.transform.localPosition = Vector3.zero;

            _didBind = true;
        }

        private void TryBind()
        {
            var owningBaseUnit = GetComponent<BaseUnit>();
            // Unsubscribes first, so the bind runs once per unit.
            owningBaseUnit.FlaggedAsLocalPlayerUnit -= TryBind;

            if (!owningBaseUnit.IsMine)
            {
                Destroy(this);
                return;
            }

            owningBaseUnit.AbilityRegisteredHandler(FindFirstWeaponAbility);
        }
    }
}
