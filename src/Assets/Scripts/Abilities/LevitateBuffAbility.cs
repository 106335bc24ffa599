/*
 * Stat buff that lifts ground army units into the air for BuffDuration and registers each lifted
 * unit as a buffed ally of the owner.
 */
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities 
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
	public class LevitateBuffAbility : StatBuffAbility 
    {
        protected override bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit) 
        {
            // A unit is ignored when it is not army, is an air unit, has no AirborneHandler or is
            // already airborne.
            return !unit.IsArmy || unit.IsAirUnit || unit.AirborneHandler == null ||  unit.AirborneHandler.IsAirborne;        
        }

        protected override void ActivateServerBuffLogic(BaseUnit targettedUnit)
        {            
            // The handler is used without a null check, so this relies on the evaluation above
            // having already excluded units that have none.
            targettedUnit.AirborneHandler.SetAirborne(true, true, BuffDuration);

            // The ally is recorded against the owner for the same duration as the lift, and this
            // step is skipped when the owner is gone.
            if(OwningBaseUnit != null) 
            {
                OwningBaseUnit.RegisterBuffedAlly(targettedUnit, this, BuffDuration);
            }
        }
    }
}
