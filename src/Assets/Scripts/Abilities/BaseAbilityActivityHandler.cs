/*
 * Gives subclasses a callback each time the BaseAbility on the same GameObject raises Activated.
 * On Start it finds that ability and the BaseUnit above it, and destroys itself with a warning if
 * either lookup fails.
 */
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    public abstract class BaseAbilityActivityHandler : MonoBehaviour, IAbilityActivityHandler
    {
        /// <summary>
        /// Set in Start; it stays null until then and if the lookup fails.
        /// </summary>
        protected BaseUnit Unit;
        
        public abstract void AbilityActivated();
        
        private void Start()
        {
            var ability = GetComponent<BaseAbility>();
            if (ability == null)
            {
                Debug.LogWarning("BaseAbilityActivityHandler with no attached ability. Destroying.", gameObject);
                Destroy(this);
                return;
            }
            
            if (transform.root == null)
            {
                Debug.LogWarning("BaseAbilityActivityHandler expects to be nested under a BaseUnit.", gameObject);
                Destroy(this);
                return;
            }
            
            Unit = transform.GetComponentInParents<BaseUnit>();
            if (Unit == null)
            {
                Debug.LogWarning("BaseAbilityActivityHandler is nested, but not under a BaseUnit.", gameObject);
                Destroy(this);
                return;
            }
            
            // For charge-release abilities, Activated is raised on every held tick, so
            // AbilityActivated can run many times per hold.
            ability.Activated += AbilityActivated;
        }
    }
}
