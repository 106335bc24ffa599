/*
 * Applies every valid attribute in the list once per instance, at the given level, then raises
 * Applied. The ability type comes from a BaseAbility on the same object, read in Awake, and is
 * None when there is none.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities.Simple_Attributes
{
    public class SimpleAbilityAttributes : MonoBehaviour
    {
        public event Action Applied;

        public List<SimpleAbilityAttribute> Attributes;

        private bool _wasApplied;

        private Assets.Scripts.Types.AbilityType _abilityType;

        private void Awake()
        {
            var ability = GetComponent<BaseAbility>();
            
            _abilityType = ability != null ? ability.Type : Assets.Scripts.Types.AbilityType.None;
        }

        public void Apply(int level)
        {
            // A scene build index of -1 marks an object that is not part of a loaded scene, such
            // as the prefab the error message names.
            if (gameObject.scene.buildIndex == -1)
            {
                Debug.LogErrorFormat("Attempted to apply simple attributes on {0} with scene build index -1 (prefab)!", gameObject.name);
                return;
            }

            // Each attribute reads its field's current value as the base, so a second pass would
            // compound on values already computed.
            if (_wasApplied)
            {
                Debug.LogErrorFormat("Apply called more than once on {0}!!", gameObject.name);
                return;
            }

            foreach (var attribute in Attributes)
            {
                if (!attribute.IsValid())
                {
                    continue;
                }

                attribute.Apply(level, _abilityType);
            }

            _wasApplied = true;

            Applied.SafeInvoke();
        }
    }
}
