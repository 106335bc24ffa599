/*
 * Fires artillery at a point the player taps. Setting IsListeningToTap shows the range indicator,
 * runs PreActivationAnimation and raises a static start or end event. TryActivate requires that
 * listening state and an input, then ends listening and resolves the target. The owning client
 * raycasts the mouse onto the scene and writes the hit into the input, while other instances with
 * control read the target back from it. Targets beyond MaxDistance are clamped or rejected
 * according to _outOfRangeTapHandling, then the unit turns toward the target, the base activation
 * runs, and a successful activation locks the unit for _activationDelayTime.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [JsonObject(MemberSerialization.OptIn)]
    [Beebyte.Obfuscator.Skip]
    public class ActivatedTapArtilleryProjectileWeapon : ArtilleryProjectileWeapon, ITappable
    {
        /// <summary>
        /// Seconds, 0 to 5, of input, rotation and movement lock applied after a successful
        /// activation; zero applies none.
        /// </summary>
        [Range(0, 5f)]
        [JsonProperty]
        [SerializeField]
        protected float _activationDelayTime;

        [Tooltip("How to handle taps outside of the maximum range")]
        [SerializeField]
        [JsonProperty]
        private OutOfRangeTapResolveType _outOfRangeTapHandling;

        /// <summary>
        /// The weapon position flattened to height 0, used to aim the unit horizontally at the
        /// target.
        /// </summary>
        private Vector3 _positionAtGroundLevel;

        public static event Action<BaseUnit> OnTapListeningStartedClient;
        public static event Action<BaseUnit> OnTapListeningEndedClient;

        protected override void Start()
        {
            base.Start();
            // The ended event fires on death whether or not listening was active, so listeners can
            // clear their state.
            OwningBaseUnit.Damageable.Died += unit =>
            {
                OnTapListeningEndedClient.SafeInvoke(OwningBaseUnit);
            };
        }

        public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            if (!IsListeningToTap)
            {
                Debug.LogWarning("Attempted to activate tap ability without tapping.");
                return false;
            }

            if (input == null)
            {
                Debug.LogError("Input null in ActivatedTapArtilleryProjectileWeapon activation for controlling player!");
                return false;
            }

            // Listening ends here, before the checks below, so a missed ray or a rejected
            // out-of-range tap also ends it.
            IsListeningToTap = false;

            if (OwningBaseUnit.IsMine)
            {
                //Client should always be on the ground when tapping
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // A ray that hits nothing cancels the activation and stops the zoom.
                if (!Physics.Raycast(ray, out var hit, float.PositiveInfinity, int.MinValue))
                {
                    if (isClient)
                    {
                        StopZoom();
                    }
                    return false;
                }

                var hitPoint = hit.point;
                // The height is zeroed so the target lies on the ground plane.
                hitPoint.y = 0;
                ArtilleryCrosshair.transform.position = hitPoint;
                input.Target = hitPoint.ToVector2();
            }
            else if (OwningBaseUnit.HasControl)
            {
                //All other clients need to track the crosshair using the input
                ArtilleryCrosshair.transform.position = input.Target.AsVector3();
            }

            //Artillery max distance
            if (MaxDistance > 0f)
            {
                // Example with SelectedNearestTarget: MaxDistance 10 and a target 15 units away
                // place the crosshair 10 units out along the same direction; any other handling
                // rejects the tap.
                var deltaPosition = AimPosition - OwningBaseUnit.transform.position;
                if (deltaPosition.magnitude > MaxDistance)
                {
                    switch (_outOfRangeTapHandling)
                    {
                        case OutOfRangeTapResolveType.SelectedNearestTarget:

                            ArtilleryCrosshair.transform.position = OwningBaseUnit.transform.position + deltaPosition.normalized * MaxDistance;
                            input.Target = ArtilleryCrosshair.transform.position.ToVector2();
                            break;

                        default:
                            if (isClient)
                            {
                                MonoSingleton<CameraManager>.instance.StopOverrideZoom();
                            }
                            return false;
                    }
                }
            }

            // The range indicator is forced on around the base activation and released afterwards,
            // whatever the result.
            SetRangeIndicatorForcfullyActive(true);


            _positionAtGroundLevel = transform.position;
            _positionAtGroundLevel.y = 0;
            OwningBaseUnit.transform.forward = (input.TargetAsVector3 - _positionAtGroundLevel).normalized;

            //Update crosshair
            ArtilleryCrosshair.transform.position = input.TargetAsVector3;
            // The input now holds the resolved, possibly clamped target that the base weapon
            // receives.
            bool activated = base.TryActivate(isFirstExecution, input);

            if (activated)
            {
                //No input and movement lock before artillery projectile is launched
                if (_activationDelayTime > 0)
                {
                    // Each lock lasts _activationDelayTime with a value of 1.
                    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, _activationDelayTime, 1f);
                    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.RotationLock, _activationDelayTime, 1f);
                    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementLock, _activationDelayTime, 1f);
                }

                PostActivationAnimation();
            }

            SetRangeIndicatorForcfullyActive(false);

            return activated;
        }

        protected virtual void PostActivationAnimation()
        {
            if (!isClient)
            {
                return;
            }

            MonoSingleton<CameraManager>.instance.StopOverrideZoom();
        }

        private bool _isListeningToTap;
        public bool IsListeningToTap
        {
            get
            {
                return _isListeningToTap;
            }
            set
            {
                // Setting the same value again does nothing, so events and animations fire only on
                // a change.
                if (_isListeningToTap == value)
                {
                    return;
                }

                _isListeningToTap = value;
                SetRangeIndicatorForcfullyActive(value);
                // Runs on every change, whether listening is switched on or off.
                PreActivationAnimation();

                if (value)
                {
                    OnTapListeningStartedClient.SafeInvoke(OwningBaseUnit);
                }
                else
                {
                    OnTapListeningEndedClient.SafeInvoke(OwningBaseUnit);
                }
            }
        }

        protected virtual void PreActivationAnimation()
        {
            if (!isClient)
            {
                return;
            }

            // Only clients zoom, out to MaxDistance.
            ZoomOut(MaxDistance);
        }
    }
}
