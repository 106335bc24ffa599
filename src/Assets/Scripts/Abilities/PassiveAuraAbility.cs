/*
 * A trigger zone applies a set of stat modifiers as aura effects to units while they are inside
 * it. Each unit is recorded on entry so Cleanup can remove the effects from any unit still inside.
 * Cleanup runs when the owning unit dies, which also disables the collider, and again on destroy.
 * On clients the visual effect is detached from the hierarchy and moved to the aura's position
 * each frame.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Networking;
using Assets.Scripts.Units;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PassiveAuraAbility : BasePassiveAbility
    {
        [SerializeField, JsonProperty] private UnitTemporalStatModifier[] _auraEffects;
        [SerializeField] private Transform _auraVisualFx;

        /// <summary>
        /// Set to null by Cleanup. A later Cleanup call, such as OnDestroy after death, then
        /// returns without removing effects a second time.
        /// </summary>
        private List<BaseUnit> _unitsInAura = new List<BaseUnit>();

        protected override void Awake()
        {
            base.Awake();

            if(OwningBaseUnit != null)
            {
                OwningBaseUnit.Damageable.Died += (a) =>
                {
                    Cleanup();
                    if (_auraVisualFx)
                    {
                        Destroy(_auraVisualFx.gameObject);
                    }
                    // Disabling the collider stops further trigger enter and exit calls after
                    // death.
                    GetComponent<Collider>().enabled = false;
                };
            }

            if (WelrenexNetworkManager.IsClient && _auraVisualFx != null)
            {
                // After detaching, the effect follows only this object's position, copied in
                // LateUpdate, not its rotation or scale.
                _auraVisualFx.SetParent(null);
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            BaseUnit unit = other.GetComponent<BaseUnit>();
            if (unit == null) return;

            foreach(UnitTemporalStatModifier modifier in _auraEffects)
            {
                unit.TemporalStatModifiers.AddAuraEffect(modifier.StatModifierType, modifier.Modifier);
            }

            // The list holds each unit once, even though the effects above are added on every
            // enter.
            if (_unitsInAura.Contains(unit)) return;
            _unitsInAura.Add(unit);
        }

        private void LateUpdate()
        {
            if(!WelrenexNetworkManager.IsClient || _auraVisualFx == null)
            {
                return;
            }

            _auraVisualFx.position = transform.position;
        }

        public void OnTriggerExit(Collider other)
        {
            BaseUnit unit = other.GetComponent<BaseUnit>();
            if (unit == null) return;

            foreach(UnitTemporalStatModifier modifier in _auraEffects)
            {
                unit.TemporalStatModifiers.RemoveAuraEffect(modifier.StatModifierType, modifier.Modifier);
            }

            _unitsInAura.Remove(unit);
        }

        private void Cleanup()
        {
            if(_unitsInAura == null)
            {
                return;
            }

            foreach(BaseUnit unit in _unitsInAura)
            {
                // Unity's null test skips units destroyed while they were still in the aura.
                if (!unit) continue;

                foreach (UnitTemporalStatModifier modifier in _auraEffects)
                {
                    unit.TemporalStatModifiers.RemoveAuraEffect(modifier.StatModifierType, modifier.Modifier);
                }
            }
            _unitsInAura = null;
        }

        private void OnDestroy()
        {
            Cleanup();

            if (_auraVisualFx)
            {
                Destroy(_auraVisualFx.gameObject);
            }
        }
    }
}
