/*
 * Jump that carries the unit to a collision-free spot ahead and damages the landing area.
 * Activation moves the unit to the air-unit layer, finds a landing point with a capsule search and
 * turns the unit toward it. It then sets a forward boost sized to cover that distance in _jumpTime
 * and locks abilities, movement input and rotation for the same time. When the active time reaches
 * _jumpTime, InternalTick restores the original layer and applies explosive damage. Client effects
 * raise the model 3 units, and deactivation puts it back at its stored local position.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
[RequireComponent(typeof(PhysicsCastData))]
public class JumpAbility : BaseDamageAbility
{
    [Tooltip("The layers to recieve damage on landing")]
    [JsonProperty]
    [SerializeField]
    private LayerMask _damageMask;
    private PhysicsCastData _physicsCastData;
    [JsonProperty]
    [Range(.2f, 2f)]
    [SerializeField]
    [Tooltip("The time it takes for the unit to jump to the target position")]
    private float _jumpTime = 2;
    /// <summary>
    /// Captured once in Start and restored on landing.
    /// </summary>
    private int _originalLayer;
    /// <summary>
    /// Recorded in Start and again on each client activation, then restored when the client effects
    /// deactivate.
    /// </summary>
    private Vector3 _originalModelLocalPosition;
   
    [Range(1, 10)]
    [SerializeField]
    [JsonProperty]
    [Tooltip("The maximum amount of times we iterate to find a suitable landing position")]
    private int _maxIterationsToFindSuitableLandingLocation = 6;

    protected override void Start()
    {
        base.Start();
        _physicsCastData = GetComponent<PhysicsCastData>();
        _originalLayer = OwningBaseUnit.gameObject.layer;
        if (OwningBaseUnit.Model != null) 
        {
            _originalModelLocalPosition = OwningBaseUnit.Model.localPosition;
        }
    }

    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) {
        //move unit outside of terrain and projectile collision borders so they can pass through walls
        OwningBaseUnit.gameObject.layer = Layers.AirUnits;
        // The search starts CastDistanceFromOrigin ahead of the unit and uses the character
        // controller's capsule size against movement blockers, with up to
        // _maxIterationsToFindSuitableLandingLocation tries.
        Vector3 parentModelFinalPosition = PhysicsCastingUtil.FindNearestCollisionFreeCapsuleCast(
            OwningBaseUnit.transform.position + _physicsCastData.CastDistanceFromOrigin * OwningBaseUnit.transform.forward, 
            OwningBaseUnit.CharacterController.height, 
            OwningBaseUnit.CharacterController.radius, 
            _maxIterationsToFindSuitableLandingLocation,
            Masks.MovementBlockers);
        
        Vector3 deltaDistance = parentModelFinalPosition - OwningBaseUnit.transform.position;
        // Facing the landing point makes the forward boost carry the unit straight toward it.
        OwningBaseUnit.transform.forward = deltaDistance.normalized;
        
        //determine the speed multiplier based on desired jump time
        float speedMultiplier = deltaDistance.magnitude / OwningBaseUnit.CalculatedMovementSpeed / _jumpTime;
        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.ForwardBoosters, 
                        _jumpTime, speedMultiplier);

        //lock unit during jump
        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
            TemporalStatModifierType.AbilityInputLock, 
            _jumpTime, 
            1f);

        // The three locks share _jumpTime with the boost, so they all expire when the landing
        // happens.
        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
            TemporalStatModifierType.MovementInputLock, 
            _jumpTime, 
            1f);

        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
            TemporalStatModifierType.RotationLock, 
            _jumpTime, 
            1f);
    }

    protected override void InternalTick(bool isFirstExecution) {
        base.InternalTick(isFirstExecution);

        // The layer restore and the landing damage happen only when DidActiveTimeJustPassed
        // reports _jumpTime.
        if (!DidActiveTimeJustPassed(_jumpTime)) {
            return;
        }

        // The unit returns to its original layer before the blast, and the blast radius is
        // SphereRadius rather than ActualRange.
        OwningBaseUnit.gameObject.layer = _originalLayer;

        //damage when landing
        DamageManager.ApplyExplosiveDamage(
            this,
            OwningBaseUnit.transform.position,
            _physicsCastData.SphereRadius,
            Damage,
            (int) _damageMask,
            OwningBaseUnit,
            null);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input) {
       if (OwningBaseUnit.Model == null) 
        {
          return;
        }         
                         
       // Reading the position again here keeps the restore point current if the model has moved
       // since Start.
       _originalModelLocalPosition = OwningBaseUnit.Model.localPosition;
       OwningBaseUnit.Model.transform.localPosition = _originalModelLocalPosition + Vector3.up * 3;
    }

    protected override void DeactivateClientEffects() {
        base.DeactivateClientEffects();

       if (OwningBaseUnit.Model == null) 
        {
            return;
        }
                 
       // Puts the model back at the local position stored before the 3-unit lift.
       OwningBaseUnit.Model.transform.localPosition = _originalModelLocalPosition;
    }
}
