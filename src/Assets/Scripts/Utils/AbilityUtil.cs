using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Buffs;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Ability slots, ranges, active time and the freeze and stun effects abilities put on units.
    /// Army units fire their main ability from slot 0 and their secondary from slot 1; monsters keep
    /// their default attack in slot 0, so their main and secondary abilities sit one slot later.
    /// </summary>
    public static class AbilityUtil
    {
        public static int GetMainAbilityIndex(bool isArmy)
        {
            return isArmy ? 0 : 1;
        }

        public static int GetSecondaryAbilityIndex(bool isArmy)
        {
            return GetMainAbilityIndex(isArmy) + 1;
        }

        public static AbilitySlotType GetAbilitySlotType(this bool isArmy, int abilityIndex)
        {
            return abilityIndex == GetSecondaryAbilityIndex(isArmy) ? AbilitySlotType.Special : AbilitySlotType.Main;
        }

        /// <summary>
        /// Whether the ability deals damage: an army or a monster damage ability.
        /// </summary>
        public static bool IsDamageAbility(this BaseAbility ability)
        {
            return ability is BaseDamageAbility || ability is BaseMonsterDamageAbility;
        }

        /// <summary>
        /// How far the ability reaches from its owner: the reach of its cast shape (with the shape's
        /// offset from the owner when includeCastOffset), else its weapon range; 0 when it has none.
        /// </summary>
        public static float GetAbilityRange(this BaseAbility ability, bool includeCastOffset = true)
        {
            var castData = ability.GetComponentInChildren<PhysicsCastData>();
            if (castData != null)
            {
                return castData.ActualRange + (includeCastOffset ? castData.CastDistanceFromOrigin : 0f);
            }

            var hitscan = ability as HitscanWeapon;
            if (hitscan != null)
            {
                return hitscan.FiringRange;
            }

            var artillery = ability as ArtilleryProjectileWeapon;
            if (artillery != null)
            {
                return artillery.MaxDistance;
            }

            var buff = ability as BaseBuffAbility;
            return buff != null ? buff.MaxRange : 0f;
        }

        /// <summary>
        /// Slows an enemy of the owner by amount for duration, never past maxFreeze in total; with
        /// no owner every unit is an enemy. The owner is credited with the freeze it added.
        /// </summary>
        public static void ApplyAbilityFreezeEffectOnEnemy(BaseUnit owner, BaseUnit target, BaseAbility ability, float amount, float duration, float maxFreeze = 1f)
        {
            if (target == null || owner != null && owner.IsAlliedWith(target))
            {
                return;
            }

            float current = target.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze);
            amount = Mathf.Min(amount, maxFreeze - current);
            if (amount <= 0f)
            {
                return;
            }

            target.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Freeze, duration, amount);
            if (owner != null)
            {
                owner.RegisterFrozeEnemy(target, ability, amount, duration);
            }
        }

        public static void ApplyStunOnEnemy(BaseUnit owner, BaseUnit target, BaseAbility ability, float duration)
        {
            if (target == null || owner != null && owner.IsAlliedWith(target))
            {
                return;
            }

            target.StunUnit(duration, ability);
            if (owner != null)
            {
                owner.RegisterStunnedEnemy(target, ability, duration);
            }
        }

        /// <summary>
        /// The first ability of the unit type with that rarity that the local player owns, or null.
        /// </summary>
        public static DynamicAbilityMetadata GetFirstOrDefaultAvailableAbilityWithRarity(UnitType unitType, AbilityRarityType rarity)
        {
            var available = PlayerMetaStateClientManager.ClientInstance.GetAvailableAbilities();
            if (available == null)
            {
                return null;
            }

            return DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType)
                .FirstOrDefault(metadata => metadata.Rarity == rarity && available.Contains(metadata.Id));
        }

        /// <summary>
        /// Seconds since the last activation, read from what is left of the cooldown.
        /// </summary>
        public static float CalculateActiveTime(float currentCooldown, float cooldownTime)
        {
            return cooldownTime - currentCooldown;
        }

        /// <summary>
        /// True on the one fixed step in which the active time crossed the given time.
        /// </summary>
        public static bool DidTimeJustPass(float time, float currentCooldown, float cooldownTime)
        {
            float activeTime = CalculateActiveTime(currentCooldown, cooldownTime);
            return activeTime >= time && activeTime - Time.fixedDeltaTime < time;
        }
    }
}
