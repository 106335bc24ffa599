/*
 * Base for weapons that buff a single unit picked by a required auto-aim component. Start fetches
 * that component and installs a target filter. The filter drops null, owner, non-unit and dead
 * targets, then defers to the subclass's own filter. When fired for the first time on the server,
 * the weapon reads the current target. If there is no target, or it is not a unit, the cooldown is
 * reset; otherwise the subclass applies its buff.
 */
using System;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Helpers;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities.Buffs
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(AutoAimComponent))]
    public abstract class BaseBuffAbility : BaseWeapon
    {
        private float _buffMultiplier = 1;

        [JsonProperty]
        [SerializeField]
        private float _buffDuration = 5f;

        [JsonProperty]
        [SerializeField]
        [Range(1, 50)]
        private float _maxRange = 10f;

        private AutoAimComponent _autoAimComponent;
        protected AutoAimComponent AutoAimComponent => _autoAimComponent;


        protected float BuffMultiplier => _buffMultiplier;
        public float BuffDuration => _buffDuration;
        public float MaxRange => _maxRange;

        protected override void Start()
        {
            base.Start();
            // The component is only looked up here, so AutoAimComponent is null until Start has
            // run.
            _autoAimComponent = GetComponent<AutoAimComponent>();
            _autoAimComponent.SetTargetIgnoreEvaluationFunction(ShouldIgnoreEvaluationFunction);
        }

        /// <summary>
        /// Returns true to skip a target, so subclasses only ever see live units other than the
        /// owner.
        /// </summary>
        private bool ShouldIgnoreEvaluationFunction(Transform targetToCheck)
        {
            if (targetToCheck == null || targetToCheck == OwningBaseUnit.transform) return true;
            var targetUnit = targetToCheck.GetComponent<BaseUnit>();
            if (targetUnit == null) return true;
            if (targetUnit.Damageable == null || !targetUnit.Damageable.IsAlive) return true;
            return InternalShouldIgnoreEvaluationFunction(targetToCheck, targetUnit);
        }

        protected abstract bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit);

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Clients and repeated executions of the same command do nothing.
            if (!isFirstExecution || !isServer) return;

            var target = _autoAimComponent.TargetedTransform;
            if (target == null)
            {
                // With no target, the cooldown is reset and no buff logic runs.
                Cooldown.Reset();
                return;
            }

            var targetUnit = target.GetComponent<BaseUnit>();
            if (targetUnit == null)
            {
                Cooldown.Reset();
                Debug.LogWarning("Buff ability tried to activate on non unit type.", target);
                return;
            }

            ActivateServerBuffLogic(targetUnit);
        }

        /// <summary>
        /// Called on the server with the unit the auto-aim component currently targets.
        /// </summary>
        protected abstract void ActivateServerBuffLogic(BaseUnit targettedUnit);
    }
}
