namespace Assets.Scripts.Units
{
    using Assets.Scripts.Networking;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Beebyte.Obfuscator;
    using Types;
    using Utils;
    using UnityEngine;

    /// <summary>
    /// Temporal stat modifiers.
    /// </summary>
    [NoNeedToSkip]
    public class UnitTemporalStatModifiers
    {
        /// <summary>
        /// The mark used for a aura that does not expire
        /// </summary>
        private const float AuraDurationTemporalStatModifierMark = float.MaxValue;

        /// <summary>
        /// The minimum speed modifier value
        /// </summary>
        private const float MinimumSpeedModifier = 0f;

        /// <summary>
        /// The maximum speed modifier value
        /// </summary>
        private const float MaximumSpeedModifier = 15f;

        /// <summary>
        /// The minimum value for the forward boosters
        /// </summary>
        private const float MinimumForwardBoosterModifier = 0f;

        /// <summary>
        /// The maximum value for the forward boosters
        /// </summary>
        private const float MaximumForwardBoosterModifier = 15f;

        /// <summary>
        /// All active temporal stat modifiers
        /// </summary>
        public List<UnitTemporalStatModifier> TemporalStatModifiers = new List<UnitTemporalStatModifier>();

        /// <summary>
        /// Dictionary for saving the computed modifier values
        /// </summary>
        private readonly EnumDictionary<TemporalStatModifierType, float> _temporalStatModifierValues;

        /// <summary>
        /// Bitmask for determining if the current frame was already calculated for this modifier type
        /// </summary>
        private readonly BitArray _statBitMask = new BitArray(Enum.GetNames(typeof(TemporalStatModifierType)).Length, false);

        /// <summary>
        /// The current modifier we are processing
        /// </summary>
        private UnitTemporalStatModifier _modifier = new UnitTemporalStatModifier();

        /// <summary>
        /// The current index of the modifier we are processing
        /// </summary>
        private int _statModifierIndex = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public UnitTemporalStatModifiers()
        {
            // One default value per enum member, indexed by its int value; the enum values must
            // therefore be small and contiguous.
            var enumValues = Enum.GetValues(typeof(TemporalStatModifierType)).Cast<TemporalStatModifierType>().ToList();

            _temporalStatModifierValues = new EnumDictionary<TemporalStatModifierType, float>();
            foreach (var statModifierType in enumValues)
            {
                _temporalStatModifierValues[(int)statModifierType] = GetDefaultValue(statModifierType);
            }

            // Clearing the mask makes every query return the default until a modifier is applied.
            ResetTemporalStatModifiers();
        }

        /// <summary>
        /// Tick the temporal stat modifiers
        /// </summary>
        public void Tick()
        {
            // Reset the modifiers
            ResetTemporalStatModifiers();

            // The mask is cleared first, so each tick rebuilds every combined value from the
            // modifiers still in the list.
            TickTemporalStatModifiers();
        }

        /// <summary>
        /// Advance all active temporal stat modifiers and re-apply the ones still active
        /// </summary>
        private void TickTemporalStatModifiers()
        {
            // Iterate all of the active temporal stat modifiers AND iterate backwards so we can safely remove elements
            _statModifierIndex = TemporalStatModifiers.Count - 1;
            // Walking backwards keeps the indexes of the entries not yet visited valid after
            // RemoveAt.
            for (; _statModifierIndex >= 0; _statModifierIndex--)
            {
                _modifier = TemporalStatModifiers[_statModifierIndex];

                // Unless it's an aura
                if (!_modifier.Duration.Equals(AuraDurationTemporalStatModifierMark))
                {
                    // Each tick shortens a timed modifier by the network delta; a modifier with
                    // Duration 0.5 and a delta of 0.2 survives two ticks (0.3, 0.1) and is removed
                    // on the third.
                    _modifier.Duration -= WelrenexNetworkManager.NetworkDeltaTime;

                    // Remove the buff and continue
                    if (_modifier.Duration <= 0)
                    {
                        TemporalStatModifiers.RemoveAt(_statModifierIndex);

                        continue;
                    }
                }

                // The struct is a copy, so the reduced Duration must be written back into the
                // list.
                TemporalStatModifiers[_statModifierIndex] = _modifier;

                ApplyActiveModifier(_modifier);
            }
        }

        /// <summary>
        /// Apply an active modifier
        /// </summary>
        /// <param name="modifier">The modifier to apply</param>
        private void ApplyActiveModifier(UnitTemporalStatModifier modifier)
        {
            var currentValueIndex = (int)modifier.StatModifierType;
            // Read before writing, so modifiers of one type stack; with no earlier one this tick,
            // the default is the starting point.
            var statModifierCurrentValue = GetTemporalStatModifierCurrentValue(modifier.StatModifierType);
            switch (modifier.StatModifierType)
            {
                case TemporalStatModifierType.DamageDone:
                case TemporalStatModifierType.DamageReceived:
                case TemporalStatModifierType.HealthRegeneration:
                    // Multipliers compound: two DamageDone modifiers of 1.5 and 2 give 1 * 1.5 * 2
                    // = 3.
                    _temporalStatModifierValues[currentValueIndex] = statModifierCurrentValue * modifier.Modifier;
                    break;
                case TemporalStatModifierType.Speed:
                    // The product is clamped on every step, so a later multiplier works on the
                    // clamped value: 10 * 2 caps at 15, then 15 * 0.5 gives 7.5.
                    _temporalStatModifierValues[currentValueIndex] = Mathf.Clamp(statModifierCurrentValue * modifier.Modifier, MinimumSpeedModifier, MaximumSpeedModifier);
                    break;
                case TemporalStatModifierType.Freeze:
                    // Freeze adds up and is held within 0..1: 0.6 plus 0.7 gives 1.
                    _temporalStatModifierValues[currentValueIndex] = Mathf.Clamp01(statModifierCurrentValue + modifier.Modifier);
                    break;
                case TemporalStatModifierType.Burrow:
                case TemporalStatModifierType.RotationLock:
                case TemporalStatModifierType.MovementLock:
                case TemporalStatModifierType.AbilityInputLock:
                case TemporalStatModifierType.MovementInputLock:
                    // Locks and Burrow do not combine; the modifier applied last this tick sets
                    // the value.
                    _temporalStatModifierValues[currentValueIndex] = modifier.Modifier;
                    break;
                case TemporalStatModifierType.ForwardBoosters:
                    // Last one applied wins, clamped to 0..15; any earlier value is ignored.
                    _temporalStatModifierValues[currentValueIndex] = Mathf.Clamp(modifier.Modifier, MinimumForwardBoosterModifier, MaximumForwardBoosterModifier);
                    break;
                default:
                    // Any new enum member needs a case here and in GetDefaultValue, or applying it
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }

            // Marks the type as set this tick so later reads use the stored value rather than the
            // default.
            _statBitMask.Set(currentValueIndex, true);
        }

        /// <summary>
        /// Get the current value of the requested stat modifier type
        /// </summary>
        /// <param name="statModifierType">The modifier from whose value we want to get</param>
        /// <returns>The modifier's current value</returns>
        public float GetTemporalStatModifierCurrentValue(TemporalStatModifierType statModifierType)
        {
            // Types not applied since the last reset report the default, even though a stale value
            // stays stored.
            return _statBitMask.Get((int)statModifierType) ? _temporalStatModifierValues[(int)statModifierType] : GetDefaultValue(statModifierType);
        }

        /// <summary>
        /// Add a temporal stat modifier
        /// </summary>
        /// <param name="statModifierType">The type of the modifier</param>
        /// <param name="duration">The duration of the modifier</param>
        /// <param name="modifyAmount">The modifier value</param>
        public void AddTemporalStatModifier(TemporalStatModifierType statModifierType, float duration, float modifyAmount)
        {
            // Can't have negative buffs
            if (duration <= 0)
            {
                // A zero or negative duration is dropped without being stored or applied.
                return;
            }

            var modifier = new UnitTemporalStatModifier
            {
                StatModifierType = statModifierType,
                Duration = duration,
                Modifier = modifyAmount
            };

            // Applied at once so the effect shows before the next tick; the next tick rebuilds it
            // from scratch.
            TemporalStatModifiers.Add(modifier);

            // Adding the same timed modifier twice keeps two entries that stack.
            ApplyActiveModifier(modifier);
        }

        /// <summary>
        /// Add an aura effect
        /// </summary>
        /// <param name="statModifierType">The modifier type</param>
        /// <param name="modifyAmount">The value</param>
        public void AddAuraEffect(TemporalStatModifierType statModifierType, float modifyAmount)
        {
            // We already got this aura, no need to re-add it...
            foreach (var modifier in TemporalStatModifiers)
            {
                // An aura matches only on type, never-expiring duration and exact value, so the
                // same type with another value is added as a second aura.
                if (modifier.StatModifierType == statModifierType &&
                    modifier.Duration.Equals(AuraDurationTemporalStatModifierMark) &&
                    modifier.Modifier.Equals(modifyAmount))
                {
                    return;
                }
            }

            // float.MaxValue is the never-expiring mark; Tick skips shortening entries that carry
            // it.
            AddTemporalStatModifier(statModifierType, AuraDurationTemporalStatModifierMark, modifyAmount);
        }

        /// <summary>
        /// Remove an aura effect
        /// </summary>
        /// <param name="statModifierType">The effect type</param>
        /// <param name="modifyAmount">The effect's value</param>
        public void RemoveAuraEffect(TemporalStatModifierType statModifierType, float modifyAmount)
        {
            var index = 0;
            var foundIndex = false;
            foreach (var modifier in TemporalStatModifiers)
            {
                if (modifier.StatModifierType == statModifierType &&
                    modifier.Duration.Equals(AuraDurationTemporalStatModifierMark) &&
                    modifier.Modifier.Equals(modifyAmount))
                {
                    // Only the first matching aura is taken off; timed modifiers with the same
                    // type and value are left alone.
                    foundIndex = true;
                    break;
                }

                index++;
            }

            if (!foundIndex)
            {
                return;
            }

            // The combined value keeps its last state until the next Tick rebuilds it without this
            // aura.
            TemporalStatModifiers.RemoveAt(index);
        }

        /// <summary>
        /// Reset all temporal stat modifiers
        /// </summary>
        private void ResetTemporalStatModifiers()
        {
            // Only the flags are cleared; stored values remain but are ignored until set again.
            _statBitMask.SetAll(false);
        }

        /// <summary>
        /// Get the default temporal stat modifier's value
        /// </summary>
        /// <param name="temporalStatModifierType">The temporal stat modifier type</param>
        /// <returns>The default value of the temporal stat modifier</returns>
        private float GetDefaultValue(TemporalStatModifierType temporalStatModifierType)
        {
            switch (temporalStatModifierType)
            {
                case TemporalStatModifierType.Speed:
                case TemporalStatModifierType.DamageDone:
                case TemporalStatModifierType.DamageReceived:
                case TemporalStatModifierType.HealthRegeneration:
                    // Multiplier types start at 1, so with no modifiers they leave the stat
                    // unchanged.
                    return 1;
                case TemporalStatModifierType.ForwardBoosters:
                case TemporalStatModifierType.Burrow:
                case TemporalStatModifierType.RotationLock:
                case TemporalStatModifierType.MovementLock:
                case TemporalStatModifierType.AbilityInputLock:
                case TemporalStatModifierType.MovementInputLock:
                case TemporalStatModifierType.Freeze:
                    // Additive, flag and override types start at 0, meaning no effect.
                    return 0;
                default:
                    // Keeps the constructor and lookups from silently using a value for an unknown
                    // enum member.
                    throw new ArgumentOutOfRangeException("temporalStatModifierType", temporalStatModifierType, null);
            }
        }
    }
}
