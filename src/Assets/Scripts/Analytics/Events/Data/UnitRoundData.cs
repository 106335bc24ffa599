using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Server;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Analytics.Events.Data
{
    /// <summary>
    /// What a player's unit did in the round since it spawned, gathered on the server from the unit's events for
    /// the round analytics: score by ability, and coins and gems the session earned since the spawn.
    /// </summary>
    public abstract class BaseUnitRoundData
    {
        private readonly Reward _rewardsAtSpawn;
        private readonly Dictionary<AbilityType, float> _scoreByAbility = new Dictionary<AbilityType, float>();

        protected BaseUnitRoundData(BaseUnit unit, Reward rewardsAtSpawn)
        {
            Unit = unit;
            _rewardsAtSpawn = rewardsAtSpawn;
            unit.ScoreIncrease += OnScoreIncrease;
        }

        protected BaseUnit Unit { get; private set; }

        public float UnitScore { get; private set; }

        public int CoinsEarned { get { return CurrentRewards.SoftCurrency - _rewardsAtSpawn.SoftCurrency; } }

        public int GemsEarned { get { return CurrentRewards.HardCurrency - _rewardsAtSpawn.HardCurrency; } }

        private Reward CurrentRewards
        {
            get { return Unit.PlayerController.ServerController.PlayerScoreSessionProgressTracker.TotalRewards; }
        }

        public float GetScoreGainedWithAbility(int abilityIndex)
        {
            return GetForAbilityIndex(_scoreByAbility, abilityIndex);
        }

        /// <summary>
        /// The value kept for the ability the unit has at the index; 0 when it has none there or nothing was kept.
        /// </summary>
        protected TValue GetForAbilityIndex<TValue>(Dictionary<AbilityType, TValue> valuesByAbility, int abilityIndex)
        {
            var ability = Unit.GetAbilityByIndex(abilityIndex);
            TValue value;
            return ability != null && valuesByAbility.TryGetValue(ability.Type, out value) ? value : default(TValue);
        }

        protected static void Add(Dictionary<AbilityType, float> valuesByAbility, BaseAbility ability, float amount)
        {
            float current;
            valuesByAbility.TryGetValue(ability.Type, out current);
            valuesByAbility[ability.Type] = current + amount;
        }

        private void OnScoreIncrease(BaseAbility ability, float score)
        {
            UnitScore += score;
            if (ability != null)
            {
                Add(_scoreByAbility, ability, score);
            }
        }
    }

    /// <summary>
    /// An army unit's round: damage by ability, and how it died.
    /// </summary>
    public class ArmyUnitRoundData : BaseUnitRoundData
    {
        private readonly Dictionary<AbilityType, float> _damageByAbility = new Dictionary<AbilityType, float>();

        public ArmyUnitRoundData(BaseUnit unit, Reward rewardsAtSpawn) : base(unit, rewardsAtSpawn)
        {
            unit.DamageInflicted += (ability, damage, target) =>
            {
                if (ability != null)
                {
                    Add(_damageByAbility, ability, damage);
                }
            };
            unit.Damageable.OnKilledByUnit += (abilityType, killer) =>
            {
                KillingAbilityType = abilityType;
                KillerBaseUnit = killer;
            };
            unit.Damageable.Suicided += () => DidSuicide = true;
        }

        public bool DidSuicide { get; private set; }
        public BaseUnit KillerBaseUnit { get; private set; }
        public AbilityType KillingAbilityType { get; private set; }

        public float GetDamageDoneWithAbility(int abilityIndex)
        {
            return GetForAbilityIndex(_damageByAbility, abilityIndex);
        }
    }

    /// <summary>
    /// A monster's round: units killed by ability or stepped on, buildings destroyed, and the distance walked.
    /// </summary>
    public class MonsterUnitRoundData : BaseUnitRoundData
    {
        private readonly Dictionary<AbilityType, int> _killsByAbility = new Dictionary<AbilityType, int>();
        private Vector3 _lastPosition;

        public MonsterUnitRoundData(BaseUnit unit, Reward rewardsAtSpawn) : base(unit, rewardsAtSpawn)
        {
            _lastPosition = unit.transform.position;
            unit.DestructionCaused += OnDestructionCaused;
            unit.PostInput += (input, isFirstExecution) =>
            {
                DistanceTraveled += Vector3.Distance(_lastPosition, unit.transform.position);
                _lastPosition = unit.transform.position;
            };
        }

        public int SteppedOnKillingAmount { get; private set; }
        public int BuildingsDestroyed { get; private set; }
        public float DistanceTraveled { get; private set; }

        public int GetKillsAmountWithAbility(int abilityIndex)
        {
            return GetForAbilityIndex(_killsByAbility, abilityIndex);
        }

        /// <summary>
        /// A destroyed target without a unit is a building; a unit destroyed without an ability was stepped on.
        /// </summary>
        private void OnDestructionCaused(BaseAbility ability, Damageable target)
        {
            if (target.BaseUnit == null)
            {
                BuildingsDestroyed++;
            }
            else if (ability == null)
            {
                SteppedOnKillingAmount++;
            }
            else
            {
                int kills;
                _killsByAbility.TryGetValue(ability.Type, out kills);
                _killsByAbility[ability.Type] = kills + 1;
            }
        }
    }
}
