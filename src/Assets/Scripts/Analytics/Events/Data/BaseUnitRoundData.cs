/*
 * Collects per-unit statistics for round analytics by subscribing to the unit's events in the
 * constructors, so nothing is counted before a data object is built. The base class keeps the
 * unit's total score and its score per ability index, and it derives coins and gems earned from
 * the session tracker. ArmyUnitRoundData adds damage per ability and how the unit died.
 * MonsterUnitRoundData adds distance moved, buildings destroyed and kills. Every per-ability total
 * goes through Add, which keys it by the index the ability was registered with.
 */
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Server;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Analytics.Events.Data
{
    /// <summary>
    /// What one unit of a human player did during its life in the round, gathered on the server from the unit's
    /// events for the round analytics events. Currencies count from the player's session total at the unit's spawn.
    /// </summary>
    public abstract class BaseUnitRoundData
    {
        private readonly PlayerSessionProgressTracker _sessionTracker;
        private readonly Reward _rewardsAtSpawn;
        /// <summary>
        /// Filled as the unit registers its abilities; registering the same ability again
        /// overwrites its index.
        /// </summary>
        private readonly Dictionary<BaseAbility, int> _abilityIndexes = new Dictionary<BaseAbility, int>();
        private readonly Dictionary<int, float> _scoreByAbilityIndex = new Dictionary<int, float>();

        protected BaseUnitRoundData(BaseUnit unit, Reward rewardsAtSpawn)
        {
            _sessionTracker = unit.PlayerController.ServerController.PlayerScoreSessionProgressTracker;
            _rewardsAtSpawn = rewardsAtSpawn;
            unit.AbilityRegisteredHandler((ability, index) => _abilityIndexes[ability] = index);
            unit.ScoreIncrease += (ability, score) =>
            {
                // UnitScore takes every increase, including one with a null or unregistered
                // ability, which Add drops. So UnitScore can exceed the sum of the per-ability
                // scores.
                UnitScore += score;
                Add(_scoreByAbilityIndex, ability, score);
            };
        }

        /// <summary>
        /// Read live each time: a spawn total of 120 coins and a current total of 150 give 30.
        /// Coins gained after the unit died still count until the value is read.
        /// </summary>
        public int CoinsEarned
        {
            get { return _sessionTracker.TotalRewards.SoftCurrency - _rewardsAtSpawn.SoftCurrency; }
        }

        public int GemsEarned
        {
            get { return _sessionTracker.TotalRewards.HardCurrency - _rewardsAtSpawn.HardCurrency; }
        }

        public float UnitScore { get; private set; }

        public float GetScoreGainedWithAbility(int abilityIndex)
        {
            float score;
            // An index that never received a score gives 0.
            return _scoreByAbilityIndex.TryGetValue(abilityIndex, out score) ? score : 0f;
        }

        /// <summary>
        /// Adds the amount under the ability's index; an ability the unit never registered (or none) adds nothing.
        /// </summary>
        protected void Add(Dictionary<int, float> byAbilityIndex, BaseAbility ability, float amount)
        {
            int index;
            if (ability == null || !_abilityIndexes.TryGetValue(ability, out index))
            {
                return;
            }
            float total;
            // TryGetValue leaves total at 0 for a new index, so the first amount is stored as is:
            // 0 + 5 = 5, and a second 5 makes 10.
            byAbilityIndex.TryGetValue(index, out total);
            byAbilityIndex[index] = total + amount;
        }
    }

    public class ArmyUnitRoundData : BaseUnitRoundData
    {
        private readonly Dictionary<int, float> _damageByAbilityIndex = new Dictionary<int, float>();

        public ArmyUnitRoundData(BaseUnit unit, Reward rewardsAtSpawn) : base(unit, rewardsAtSpawn)
        {
            // The target is ignored; damage is summed per ability index only.
            unit.DamageInflicted += (ability, damage, target) => Add(_damageByAbilityIndex, ability, damage);
            // Once set, the flag stays true.
            unit.Damageable.Suicided += () => DidSuicide = true;
            // If the event fires more than once, the last killer and ability are kept.
            unit.Damageable.OnKilledByUnit += (abilityType, killer) =>
            {
                KillingAbilityType = abilityType;
                KillerBaseUnit = killer;
            };
        }

        public bool DidSuicide { get; private set; }

        public BaseUnit KillerBaseUnit { get; private set; }

        public AbilityType KillingAbilityType { get; private set; }

        public float GetDamageDoneWithAbility(int abilityIndex)
        {
            float damage;
            return _damageByAbilityIndex.TryGetValue(abilityIndex, out damage) ? damage : 0f;
        }
    }

    public class MonsterUnitRoundData : BaseUnitRoundData
    {
        private readonly Dictionary<int, float> _killsByAbilityIndex = new Dictionary<int, float>();
        private Vector3 _lastPosition;

        public MonsterUnitRoundData(BaseUnit unit, Reward rewardsAtSpawn) : base(unit, rewardsAtSpawn)
        {
            _lastPosition = unit.transform.position;
            unit.PostInput += (input, isFirstExecution) =>
            {
                // Distance is measured in 3D and summed per input step, so height changes count
                // and a path is measured along its steps: moving 3 and then 4 at a right angle
                // adds 7, not 5.
                DistanceTraveled += Vector3.Distance(_lastPosition, unit.transform.position);
                _lastPosition = unit.transform.position;
            };
            unit.DestructionCaused += (ability, destroyed) =>
            {
                // Anything destroyed with no BaseUnit counts as a building, whatever ability
                // caused it.
                if (destroyed.BaseUnit == null)
                {
                    BuildingsDestroyed++;
                }
                else if (ability == null)
                {
                    // Damage with no ability is the monster stepping on a ground unit.
                    SteppedOnKillingAmount++;
                }
                else
                {
                    // Kills share the float per-index map and are cast back to int when read.
                    Add(_killsByAbilityIndex, ability, 1);
                }
            };
        }

        public int BuildingsDestroyed { get; private set; }

        public float DistanceTraveled { get; private set; }

        public int SteppedOnKillingAmount { get; private set; }

        public int GetKillsAmountWithAbility(int abilityIndex)
        {
            float kills;
            return _killsByAbilityIndex.TryGetValue(abilityIndex, out kills) ? (int)kills : 0;
        }
    }
}
