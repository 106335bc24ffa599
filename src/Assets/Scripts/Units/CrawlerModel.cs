/*
 * Monster model variant that picks ability containers by ability type, instead of by index, from
 * an inspector-filled table of serializable type-to-container pairs. It also exposes a ground
 * clipping plane transform.
 */
using System;
using System.Linq;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.Units
{
    [Serializable]
    public class AbilityTypeToAbilityContainer
    {
        public Transform AbilityContainer;
        public Types.AbilityType AbilityType;
    }

    public class CrawlerModel : MonsterModel
    {
        [SerializeField]
        [Tooltip("Mapping ability type to ability container")]
        private AbilityTypeToAbilityContainer[] _abilityTypeToContainers;
        [SerializeField]
        [Tooltip("Refference to transform component of the clipping plane. Required by ability effects")]
        private Transform _groundClipingPlaneTransform;

        /// <summary>
        /// The index is ignored and the first entry with a matching type wins, so later duplicates
        /// are never used. No entries, no match, or a match with no container all give null, which
        /// makes ability placement return false.
        /// </summary>
        protected override Transform GetContainerForAbilityType(Types.AbilityType abilityType, int abilityIndex)
        {
            if (_abilityTypeToContainers.IsNullOrEmpty())
            {
                return null;
            }

            AbilityTypeToAbilityContainer abilityTypeToAbilityContainer = _abilityTypeToContainers.FirstOrDefault(item => item.AbilityType == abilityType);
            if (abilityTypeToAbilityContainer == null)
            {
                return null;
            }

            return abilityTypeToAbilityContainer.AbilityContainer;
        }

        public Transform GroundClippingPlaneTransform
        {
            get { return _groundClipingPlaneTransform; }
        }
    }
}
