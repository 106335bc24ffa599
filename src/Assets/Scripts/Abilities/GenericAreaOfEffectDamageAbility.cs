/*
 * Area damage ability that, on activation, deals its Damage value to everything on the configured
 * layers within the range of the sibling PhysicsCastData, centred on the ability's own position.
 * Start caches that component, so activation relies on Start having run first. The client effects
 * are left empty.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    [RequireComponent(typeof(PhysicsCastData))]
    public class GenericAreaOfEffectDamageAbility : BaseDamageAbility
    {
        [Tooltip("The layers to be damaged by this ability")]
        [JsonProperty]
        [SerializeField]
        private LayerMask _damageMask;
        private PhysicsCastData _physicsCastData;

        protected override void Start() 
        {
            base.Start();
            _physicsCastData = GetComponent<PhysicsCastData>();
        }
        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) {
            // The server applies damage in every case, while a client applies it only when it owns
            // the attached unit, so non-owning clients never reach the damage call.
            if (!isServer) 
            {
                //if local client does not own the attached BaseUnit, cannot apply damage
                if (OwningBaseUnit == null || !OwningBaseUnit.IsMine) {
                    return;
                }
            }

            // The radius is ActualRange from PhysicsCastData, so changing that component's range
            // resizes the blast.
            DamageManager.ApplyExplosiveDamage(
                this,
                transform.position, 
                _physicsCastData.ActualRange, 
                Damage,
                (int) _damageMask, 
                OwningBaseUnit, 
                null);
        }
        protected override void ActivateClientEffects(PlayerInputCommandInput input) 
        {            
        }
    }
}
