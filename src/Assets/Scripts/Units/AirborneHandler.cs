/*
 * Switches a ground unit between grounded and airborne states. Awake requires a BaseUnit that has
 * a Damageable and is not an air unit, and removes the handler otherwise. It also hooks death so
 * the unit is grounded when it dies. SetAirborne changes the collision layer, finds a free spot
 * when landing, raises or lowers the visual model on clients, and toggles any aircraft movement
 * controller. It then raises AirborneStateChanged and, on the server, schedules an optional
 * automatic landing.
 */
using System;
using System.Collections;
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Units
{
    [NoNeedToSkip]
    public class AirborneHandler :  MonoBehaviour
    {
        public event Action<bool> AirborneStateChanged;

        // managed privately
        private BaseUnit _unit;
        private BaseAircraftMovementController _baseAircraftMovementController;

        // set manually in component (monobehaviour)
        [SerializeField, Range(1,10), Tooltip("The height the model of the unit should raise to when airborne (VISUAL ONLY)")]
        private float _flightHeight = 9f;

        [SerializeField, Range(0f,2f), Tooltip("The time it takes for the unit animation to fly up/down (VISUAL ONLY)")]
        private float _airborneAnimationChangeTime = 0.3f;

        [SerializeField, Tooltip("The easing type to use on the ascension / descension animation")]
        private TweenEases.EaseType _elevationEaseType = TweenEases.EaseType.easeInOutCubic;

        public bool IsAirborne { get; private set; }


        // Unity method
        private void Awake()
        {
            _unit = GetComponent<BaseUnit>();
            if (_unit == null)
            {
                Debug.LogError(string.Format(@"AirborneHandler on non base unit gameobject {0}!", gameObject.name), gameObject);
                Destroy(this);
                return;
            }

            if (_unit.Damageable == null)
            {
                Debug.LogError(string.Format(@"AirborneHandler on base unit with no damageable {0}!", gameObject.name), gameObject);
                Destroy(this);
                return;
            }

            if (_unit.IsAirUnit)
            {
                Debug.LogError(string.Format(@"AirborneHandler on air unit gameobject {0}!", _unit.name), gameObject);
                Destroy(this);
                return;
            }

            _baseAircraftMovementController = GetComponentInChildren<BaseAircraftMovementController>();

            _unit.Damageable.Died += DamageableOnDied;
        }

        private void DamageableOnDied(Damageable damageable)
        {
            // Death grounds the unit, animated only where this runs as a client.
            SetAirborne(false, _unit.isClient);
        }

        public void SetAirborne(bool isAirborne, bool animate, float autoShutdownTime = 0f)
        {
            // A call with the current state does nothing, so it does not cancel or reschedule a
            // pending auto shutdown either.
            if (isAirborne == IsAirborne)
            {
                return;
            }

            IsAirborne = isAirborne;

            gameObject.layer = IsAirborne ? Layers.GROUND_CONTACT_AIR_COLLISION_LAYER : Layers.GROUND_CONTACT_GROUND_COLLISION_LAYER;

            if (!isAirborne && _unit.CharacterController != null)
            {
                // When landing, the unit is moved to the nearest collision-free spot for its
                // capsule size; units without a CharacterController keep their position.
                transform.position = PhysicsCastingUtil.FindNearestCollisionFreeCapsuleCast(transform.position, _unit.CharacterController.height, _unit.CharacterController.radius, 6, Layers.NetworkedValidPositionRayCastMask);
            }

            // The height change is visual only and moves the model, not the unit's transform; a
            // server that is not also a client skips it.
            if (_unit.isClient)
            {
                if (animate)
                {
                    StartCoroutine(PlayAirborneAnimation(isAirborne));
                }
                else
                {
                    // Without animation the model jumps straight to 0 or to the flight height.
                    AirborneAnimationHeightChanged(!isAirborne ? 0f : _flightHeight);
                }
            }

            if (_baseAircraftMovementController != null)
            {
                _baseAircraftMovementController.enabled = isAirborne;
            }

            ActionExtensions.SafeInvoke(AirborneStateChanged, isAirborne, true);

            // CancelInvoke drops any pending AutoShutdown, and a new one is scheduled only for
            // take-off with a positive time. For example, SetAirborne(true, true, 5) lands the
            // unit with animation five seconds later unless a landing happens first.
            if (_unit.isServer)
            {
                CancelInvoke();
                if (isAirborne && autoShutdownTime > 0)
                {                
                    Invoke("AutoShutdown", autoShutdownTime);
                }
            }
        }

        private void AutoShutdown()
        {
            SetAirborne(false, true);
        }

        private IEnumerator PlayAirborneAnimation(bool isAirborne)
        {
            if (_unit.Model == null)
            {
                yield break;
            }

            // The tween starts from the model's current world height rather than from 0 or the
            // flight height.
            var startPosition = _unit.Model.position.y;
            var targetPosition = !isAirborne ? 0 : _flightHeight;

            yield return FastTween.Tween(startPosition, targetPosition, _airborneAnimationChangeTime, AirborneAnimationHeightChanged, _elevationEaseType);
        }

        private void AirborneAnimationHeightChanged(float newHeight)
        {
            // Sets an absolute world height, with x and z taken from the unit's transform, so 0
            // puts the model at world y 0 rather than at the unit's own height.
            var position = _unit.transform.position;
            position.y = newHeight;
            _unit.Model.position = position;
        }  

        private void OnDestroy()
        {
            // Clears all subscribers so no handler stays attached after the component is gone.
            AirborneStateChanged = null;
        }
    }
}
