/*
 * An ability applies each configured stat modifier to its own unit for a fixed duration and,
 * optionally, sets the unit's model to its buffed look on the client. Start removes the component
 * when no owning unit exists.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class SelfBuffAbility : BaseAbility
    {
        [JsonProperty, SerializeField]
        private UnitTemporalStatModifier[] _buffEffects;

        private float _buffMultiplier = 1f;

        [SerializeField, JsonProperty, Range(0.1f, 20f)]
        private float _buffDuration = 5f;

        [SerializeField, JsonProperty]
        private bool _hasVisualEffect = true;

        public float BuffDuration { get { return _buffDuration; } }
        protected bool HasVisualEffect { get { return _hasVisualEffect; } }

        protected override void Start()
        {
            base.Start();
            if(OwningBaseUnit  == null)
            {
                Debug.LogError("SelfBuffAbility has to be nested under a BaseUnit!", gameObject);
                // Only this component is destroyed, not its game object.
                Destroy(this);
            }
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            foreach(UnitTemporalStatModifier modifier in _buffEffects)
            {
                // Each modifier is scaled by _buffMultiplier and lasts _buffDuration seconds. With
                // a multiplier of 1 and a duration of 5, a modifier of 0.3 is added as 0.3 for 5
                // s.
                OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(modifier.StatModifierType, _buffDuration, modifier.Modifier * _buffMultiplier);
            }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            if (!HasVisualEffect) return;
            OwningBaseUnit.BaseUnitModel.SetBuffed(true);
        }
    }
}
