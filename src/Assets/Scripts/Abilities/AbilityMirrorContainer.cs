/*
 * Inspector-set marker that tags a GameObject with an ability slot, read through AbilitySlot.
 */
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    public class AbilityMirrorContainer : MonoBehaviour
    {
        [SerializeField] private AbilitySlotType _abilitySlot;

        public AbilitySlotType AbilitySlot => _abilitySlot;
    }
}
