/*
 * Drives a three-pivot camera rig each frame: one pivot sets the X/Z position, one the rotation,
 * one the distance back from the target, and a fourth is used for shake. Update reads the follow
 * target, works out movement, firing and nearby-monster offsets, then smooths position, rotation
 * and distance toward per-unit or per-cinematic CameraData. Public SetFollowTarget and
 * SetCinematicLabel calls pick the CameraData. SetCinematicState hands rotation and distance to a
 * child Animator until OnCinematicStateExit or a timeout. Promises let callers wait for a
 * cinematic to begin and end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.UI.RoundEnd;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Managers
{
    public partial class CameraManager : MonoSingleton<CameraManager>
    {
        [SerializeField]
        [Header("Camera Pivot Transforms")]
        [Tooltip("The transform used as an X/Z position pivot for the camera")]
        private Transform _positionPivot;
        [SerializeField]
        [Tooltip("The transform used as an X rotation pivot for the camera")]
        private Transform _rotationPivot;
        [Tooltip("The transform used as a distance from target pivot for the camera")]
        [SerializeField]
        private Transform _distancePivot;
        [Tooltip("The transform used as a shake pivot for the camera")]
        [SerializeField]
        private Transform _shakePivot;

        [SerializeField]
        [Tooltip("The component used to give animator access to time scale control")]
        private ManualTimeScaleController _manualTimeScaleController;

        [SerializeField]
        [Header("Camera Datas")]
        [Tooltip("Per unit camera settings")]
        private List<CameraData> _unitDatas = new List<CameraData>();
        [Tooltip("Transform target camera settings")]
        [SerializeField]
        private List<CameraData> _cinematicDatas = new List<CameraData>();

        [HideInInspector]
        public Bounds Bounds;

        [SerializeField]
        [Header("Speed Modifiers")]
        [Tooltip("Determines the rate at which the camera speed will lerp towards the unit speed value")]
        [Range(0.01f, 1f)]
        private float _positionSmoothingModifier = 0.05f;

        [Tooltip("Determines the rate at which the camera angle will lerp towards the target rotation value")]
        [Range(0.01f, 20f)]
        [SerializeField]
        private float _angleSmoothingAccelerationModifier = 0.9f;
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("The acceleration of smoothing when monsters are in range")]
        private float _monstersInRangeSmoothingModifier = 0.5f;
        [SerializeField]
        [Tooltip("Determines the smoothing speed when movement begins after being stationary")]
        [Range(0f, 1f)]
        private float _movementOnsetSmoothingModifier = 0.05f;
        [Range(0f, 1f)]
        [Tooltip("Modifies the smoothing speed of camera distance")]
        [SerializeField]
        private float _movementDistanceSmoothingModifier = 0.05f;

        [SerializeField]
        [Header("Easing")]
        [Tooltip("Indicates easing of camera position transition when a new follow target is set")]
        private AnimationCurve _transitionEasingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [Tooltip("Indicates easing of camera position transition during the monster spawn animation")]
        [SerializeField]
        private AnimationCurve _monsterSpawnCameraPositionAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [Tooltip("Indicates duration of camera position transition during the monster spawn animation")]
        [SerializeField]
        private float _monsterSpawnPositionTweenDuration = 3f;

        [SerializeField]
        [Tooltip("Indicates easing of camera position transition during the army spawn animation")]
        private AnimationCurve _armySpawnCameraPositionAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [Tooltip("Indicates duration of camera position transition during the army spawn animation")]
        [SerializeField]
        private float _armySpawnPositionTweenDuration = 2.166f;

        [Header("Duration Variables")]
        [SerializeField]
        [Tooltip("How long after firing should we offset to facing direction")]
        [Range(0.04f, 3f)]
        private float _firingCooldown = 0.3f;
        [Range(0.04f, 3f)]
        [Tooltip("Duration of the transition to full firing offset")]
        [SerializeField]
        private float _movementToFireLerpDuration = 0.2f;

        [SerializeField]
        [Header("Ratio Variables")]
        [Range(0f, 1f)]
        [Tooltip("Indicates the weighted ratio between movement offset and firing offset. 0 indicates only movement offset matters. 1 indicates only firing offset matters")]
        private float _movementToFireOffsetRatio = 0.25f;
        [SerializeField]
        [Tooltip("This determines the camera the compression of Z axis offsets")]
        [Range(0.01f, 1.0f)]
        private float _forwardOffsetVerticalCompressionRatio = 0.6f;

        [SerializeField]
        [Header("Animator Override Parameters")]
        [Tooltip("The maximum duration to wait while animator override is enabled, before manually disabling the override")]
        [Range(0f, 120f)]
        private float _maximumAnimatorOverrideDuration = 15f;
        [Header("Debug")]
        [SerializeField]
        private CameraDebugUI _cameraDebugUi;
        [SerializeField]
        private Text _debugText;

        /// <summary>
        /// Replaced each frame by UpdateAverageMonsterPositionOffset while a non-monster unit is
        /// followed; its count decides every "monsters in range" branch.
        /// </summary>
        private List<BaseUnit> _currentMonstersInRange = new List<BaseUnit>();
        /// <summary>
        /// Duration in seconds and end value of the smoothing-velocity tween that
        /// SetFollowTarget(BaseUnit) starts through LerpSmoothingVelocity.
        /// </summary>
        private const float ON_SET_FOLLOW_SMOOTH_LERPING_DURATION = 4f;
        private const float ON_SET_FOLLOW_SMOOTH_LERPING_AMOUNT = 1f;

        private Transform _followTarget;
        private GameObject _dummyGameobject;
        private BaseUnit _followTargetBaseUnit;
        private CinematicLabel _currentCinematicLabel;
        private CameraData _currentCameraData;
        private CameraData _defaultCameraData;
        private Vector3 _speedPercentage;
        private Vector3 _targetMovementOffset;
        private Vector3 _targetFiringOffset;
        private Vector3 _averageMonsterPositionOffset;
        /// <summary>
        /// Follow target position from the previous frame; UpdateTargetMovementOffset turns the gap
        /// to the current position into a speed.
        /// </summary>
        private Vector3 _lastFollowTargetPosition;
        private Vector3 _currentMonstersInRangeAveragePosition;
        private Vector3 _smoothedTargetPositionOffset;
        private Vector3 _targetCameraPosition;
        /// <summary>
        /// Base position used in place of the follow target during the RoundStartArmy and
        /// RoundStartMonster cinematics; tweened by SetFollowTarget(BaseUnit).
        /// </summary>
        private Vector3 _overrideBasePosition;
        private Vector3 _targetCameraOverrideDistance;
        private Vector3 _currentDistance;
        private bool _isFiring;
        private bool _isAnimatorOverriding;
        private float _firingTimeout;
        private float _targetPositionSmoothingVelocityModifier;
        /// <summary>
        /// Speed as a fraction of CameraData.EmpiricMaxSpeed, clamped to 0..1, shared by the
        /// position, rotation and distance steps.
        /// </summary>
        private float _smoothedNormalizedVelocity;
        private float _currentMovementToFireOffsetRatio;
        private float _overrideZoomValue;
        private float _animatorOverrideStartTime;
        private float _monstersInRangeModifier;
        private float _smoothingSpeedModifier;
        private float _minimumDistanceFromTarget;
        private float _maximumDistanceFromTarget;
        private float _targetCameraDistance;
        /// <summary>
        /// When true the whole camera position trails the target; when false only the offset is
        /// smoothed, so the camera stays locked onto the target.
        /// </summary>
        private bool _lerpCameraMovement = true;
        private Coroutine _movementFireLerpCoroutine;
        private Coroutine _lerpValueCoroutine;
        private Coroutine _logCameraStatsCoroutine;
        private Coroutine _animatorOverrideTimeoutCoroutine;
        private string _cameraDistanceLogString;
        private Damageable _overrideZoomDamageable;
        private Animator _animator;
        /// <summary>
        /// Set while a cinematic trigger is active; while it has a value, rotation and distance are
        /// left to the animator.
        /// </summary>
        private AnimatorConsts.AnimatorParameterName? _cinematicState;
        private bool _shouldLogCamera;

        /// <summary>
        /// Falls back to the Soldier entry while no data has been chosen.
        /// </summary>
        public CameraData CurrentCameraData { get { return _currentCameraData == null ? DefaultCameraData : _currentCameraData; } }
        /// <summary>
        /// Caches the first _unitDatas entry whose UnitType is Soldier; if there is none, Find
        /// returns null and the search runs again on every access.
        /// </summary>
        public CameraData DefaultCameraData { get { return _defaultCameraData == null ? _defaultCameraData = _unitDatas.Find(unitData => unitData.UnitType == UnitType.Soldier) : _defaultCameraData; } }
        public float CameraRotationY { get { return _rotationPivot.eulerAngles.y; } }
        public Transform CurrentFollowTarget { get { return _followTarget; } }
        public bool IsAnyMonsterInRange { get { return MonstersInRange(); } }
        /// <summary>
        /// Answers from the list built in the most recent update, not from a fresh radius query.
        /// </summary>
        public bool IsMonsterInRange(BaseMonster baseMonster) => _currentMonstersInRange.Contains(baseMonster);
        public bool IsAnimatorOverriding { get { return _isAnimatorOverriding; } }

        [HideInInspector]
        public float ManualTimeScale { get { return _manualTimeScaleController.ManualTimeScale; } set { _manualTimeScaleController.ManualTimeScale = value; } }
        /// <summary>
        /// Exact zero check: StopOverrideZoom writes 0, and any other value, negative values
        /// included, counts as an active override.
        /// </summary>
        private bool IsOverridingZoom { get { return !_overrideZoomValue.Equals(0); } }

        /// <summary>
        /// Subscribes to server start before setting up the camera, so OnServerStarted can remove
        /// this component on an instance that is not a client.
        /// </summary>
        protected override void Awake()
        {
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
            InitializeCamera();
        }

        protected override void InternalInit()
        {
            // The animator stays disabled until StartAnimatorOverride, so by default it does not
            // fight the code-driven pivots.
            _animator = GetComponentInChildren<Animator>();
            _animator.enabled = false;
        }

        private void Update()
        {
            UpdateCamera();
        }

        protected override void InternalOnDestroy()
        {
            _logCameraStatsCoroutine = null;
            if (_overrideZoomDamageable)
            {
                _overrideZoomDamageable.Died -= OnOverridingUnitDied;
            }

            Destroy(_dummyGameobject);
            ClearEventListeners();
        }

        /// <summary>
        /// Order matters: time scale first, then a guard against a missing or NaN target, then
        /// monster lookup, position, and finally rotation and distance, which are skipped while a
        /// cinematic state holds the animator.
        /// </summary>
        private void UpdateCamera()
        {
            // While the animator overrides, the ManualTimeScale it drives is pushed to
            // TimeScaleManager every frame.
            if (_isAnimatorOverriding)
            {
                TimeScaleManager.SetTimeScale(ManualTimeScale);
            }
            if (_followTarget == null || float.IsNaN(_followTarget.position.x) || float.IsNaN(_followTarget.position.y) || float.IsNaN(_followTarget.position.z))
            {
                return;
            }
            // Monster-offset data is refreshed only for non-monster units; otherwise the previous
            // list and offset are kept.
            if (_followTargetBaseUnit && !_followTargetBaseUnit.Type.IsUnitTypeMonster())
            {
                UpdateAverageMonsterPositionOffset();
            }

            UpdateCameraPosition();

            if (_cinematicState.HasValue)
            {
                return;
            }

            UpdateCameraRotation();
            UpdateCameraDistance();
        }

        private void UpdateAverageMonsterPositionOffset()
        {
            // The search radius comes from the current CameraData, so it changes with the followed
            // unit type.
            _currentMonstersInRange = UnitUtils.GetMonstersInRadius(_followTarget.position, _currentCameraData.MaximumMonsterLookupRange);
            _currentMonstersInRangeAveragePosition = GetAveragePosition(_currentMonstersInRange);
            _averageMonsterPositionOffset = _currentMonstersInRangeAveragePosition - _followTarget.position;
        }

        /// <summary>
        /// Position runs in a fixed order: movement offset, firing offset, blend ratio, then the
        /// target position. _lastFollowTargetPosition is stored only after the movement offset has
        /// used it for this frame's speed.
        /// </summary>
        private void UpdateCameraPosition()
        {
            UpdateTargetMovementOffset();
            UpdateTargetShootingOffset();
            HandleMovementToFireOffsetRatio();

            CalculateTargetCameraPosition();

            _positionPivot.position = _targetCameraPosition;

            _lastFollowTargetPosition = _followTarget.position;
            // Only X and Z are clamped to Bounds; Y is left as it is.
            ClampPositionToBounds();
        }

        private void CalculateTargetCameraPosition()
        {
            // Three cases: the tweened override base during round-start cinematics; in artillery
            // mode, a point blended by ArtilleryToCursorModifier between a spot behind the unit
            // (its forward times the follow target's local offset length) at 0 and the follow
            // target itself at 1; otherwise the follow target position.
            var followPosition = _isAnimatorOverriding && (_cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy || _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartMonster) ? _overrideBasePosition :
            _followTargetBaseUnit != null && _followTargetBaseUnit.IsArtilleryMode ?
                    Vector3.Lerp(_followTarget.position - _followTargetBaseUnit.transform.forward * _followTarget.localPosition.magnitude, _followTarget.position, _currentCameraData.ArtilleryToCursorModifier) : _followTarget.position;
            
            // The ratio is 0 when not firing and tweens up to _movementToFireOffsetRatio while
            // firing, so with the default 0.25 the offset is 75% movement and 25% firing.
            var positionOffset = Vector3.Lerp(_targetMovementOffset, _targetFiringOffset, _currentMovementToFireOffsetRatio);
            // For non-monster camera data with monsters nearby, the offset is pulled toward the
            // monsters' average position by CameraPositionToMonstersAverageModifier.
            if (!_currentCameraData.UnitType.IsUnitTypeMonster() && MonstersInRange())
            {
                positionOffset = Vector3.Lerp(positionOffset, positionOffset + _averageMonsterPositionOffset, _currentCameraData.CameraPositionToMonstersAverageModifier);
            }
            // Height is dropped and forward Z is scaled down. For example, an offset of (2, 0, 5)
            // with ratio 0.6 becomes (2, 0, 3) before the CameraData PositionOffset is added.
            positionOffset = new Vector3(positionOffset.x, 0, positionOffset.z * _forwardOffsetVerticalCompressionRatio) + _currentCameraData.PositionOffset;

            if (_shouldLogCamera)
            {
                LogPositionStats(
                    followPosition,
                    _followTargetBaseUnit == null ? Vector3.zero : _followTargetBaseUnit.transform.forward,
                    _followTarget.localPosition.magnitude,
                    _followTarget.position,
                    _currentCameraData.ArtilleryToCursorModifier,
                    positionOffset,
                    _targetMovementOffset,
                    _targetFiringOffset,
                    _currentMovementToFireOffsetRatio,
                    _currentMonstersInRange,
                    _currentMonstersInRangeAveragePosition,
                    _averageMonsterPositionOffset);
            }

            if (_lerpCameraMovement)
            {
                // Interpolation factor is deltaTime × 0.05 × CameraFollowSpeed. At 60 fps with a
                // follow speed of 10 that is about 0.008 per frame, so the camera trails the
                // target noticeably.
                _targetCameraPosition = Vector3.Lerp(_targetCameraPosition, followPosition + positionOffset, Time.deltaTime * _positionSmoothingModifier * _currentCameraData.CameraFollowSpeed);
            }
            else
            {
                // Only the offset is smoothed here and the raw follow position is added back, so
                // the target never lags behind the camera centre.
                _smoothedTargetPositionOffset = Vector3.Lerp(_smoothedTargetPositionOffset, positionOffset, Time.deltaTime * _positionSmoothingModifier * _currentCameraData.CameraFollowSpeed);
                _targetCameraPosition = followPosition + _smoothedTargetPositionOffset;
            }
        }

        /// <summary>
        /// Starts a new ratio tween only when the firing state flips. Starting to fire tweens from
        /// 0 to _movementToFireOffsetRatio, stopping tweens from the current value back to 0, each
        /// over _movementToFireLerpDuration.
        /// </summary>
        private void HandleMovementToFireOffsetRatio()
        {
            // Without a unit, such as a cinematic transform target, the firing blend is reset at
            // once and any running tween is stopped.
            if (_followTargetBaseUnit == null)
            {
                if (_movementFireLerpCoroutine != null)
                {
                    StopCoroutine(_movementFireLerpCoroutine);
                }
                _isFiring = false;
                _currentMovementToFireOffsetRatio = 0f;
                return;
            }

            // Firing counts as active until the timeout set by OnPostInput runs out.
            var shouldFire = Time.fixedTime < _firingTimeout;
            if (_isFiring != shouldFire)
            {
                if (_movementFireLerpCoroutine != null)
                {
                    StopCoroutine(_movementFireLerpCoroutine);
                }
                _isFiring = shouldFire;
                Action<float> action = f => _currentMovementToFireOffsetRatio = f;
                _movementFireLerpCoroutine = StartCoroutine(LerpFromToByCurve(!_isFiring ? _currentMovementToFireOffsetRatio : 0f, !_isFiring ? 0 : _movementToFireOffsetRatio, _movementToFireLerpDuration, _transitionEasingCurve, action));
            }
        }

        private void UpdateTargetMovementOffset()
        {
            // Units per second divided by EmpiricMaxSpeed; the tiny divisor stands in for a zero
            // deltaTime. For example, moving 0.1 in 0.02 s with an EmpiricMaxSpeed of 10 gives a
            // speed fraction of 0.5.
            _speedPercentage = (_followTarget.position - _lastFollowTargetPosition) / _currentCameraData.EmpiricMaxSpeed / (!Time.deltaTime.Equals(0) ? Time.deltaTime : 0.00001f);
            _smoothedNormalizedVelocity = Mathf.Clamp01(_speedPercentage.magnitude);
            // With that 0.5, the forward offset sits halfway between MinForwardOffset and
            // MaxForwardOffset.
            var moveOffset = Mathf.Lerp(_currentCameraData.MinForwardOffset, _currentCameraData.MaxForwardOffset, _smoothedNormalizedVelocity);
            // Eased toward the movement direction by a fixed fraction per frame rather than a
            // deltaTime-scaled one; forced to zero in the locked-follow mode.
            _targetMovementOffset = !_lerpCameraMovement ? Vector3.zero : Vector3.Lerp(_targetMovementOffset, _speedPercentage.normalized * moveOffset, _movementOnsetSmoothingModifier);
        }

        private void UpdateTargetShootingOffset()
        {
            // Points along the unit model's facing, scaled by the CameraData FiringOffset; zero
            // with no unit.
            _targetFiringOffset = _followTargetBaseUnit ? _followTargetBaseUnit.Model.forward * _currentCameraData.FiringOffset : Vector3.zero;
        }

        private void UpdateCameraRotation()
        {
            var normalRotation = _currentCameraData.MonstersInRangeRotation;
            var targetRotation = !MonstersInRange() ? normalRotation : _currentCameraData.MonstersNotInRangeRotation;
            // At full speed the rotation settles on the MonstersInRangeRotation value; at rest it
            // uses the target chosen above.
            var smoothRotation = Vector3.Lerp(targetRotation, normalRotation, _smoothedNormalizedVelocity);
            var currentRotation = _rotationPivot.localEulerAngles;
            // LerpAngle takes the short way around 360°, so an angle going from 350 to 10 does not
            // spin the long way round.
            var xRotation = Mathf.LerpAngle(currentRotation.x, smoothRotation.x, Time.deltaTime * _angleSmoothingAccelerationModifier);
            var yRotation = Mathf.LerpAngle(currentRotation.y, smoothRotation.y, Time.deltaTime * _angleSmoothingAccelerationModifier);
            var zRotation = Mathf.LerpAngle(currentRotation.z, smoothRotation.z, Time.deltaTime * _angleSmoothingAccelerationModifier);
            var rotationValue = new Vector3(xRotation, yRotation, zRotation);
            _rotationPivot.localEulerAngles = rotationValue;
        }

        private void UpdateCameraDistance()
        {
            // A zoom override sets the distance directly and leaves _smoothingSpeedModifier at
            // whatever the last normal frame computed.
            if (IsOverridingZoom)
            {
                _targetCameraOverrideDistance = Vector3.back * _overrideZoomValue;
            }
            else
            {
                // 1 when a non-monster unit has monsters nearby, otherwise 0; it switches between
                // the normal distance range and the single MonstersInRangeCameraDistance.
                _monstersInRangeModifier = _followTargetBaseUnit != null && MonstersInRange() && !_followTargetBaseUnit.Type.IsUnitTypeMonster() ? 1f : 0f;
                // With the default 0.5 and monsters in range, distance changes at half speed.
                _smoothingSpeedModifier = 1f - _monstersInRangeSmoothingModifier * _monstersInRangeModifier;
                _minimumDistanceFromTarget = Mathf.Lerp(_currentCameraData.MinimumCameraDistance, _currentCameraData.MonstersInRangeCameraDistance, _monstersInRangeModifier);
                _maximumDistanceFromTarget = Mathf.Lerp(_currentCameraData.MaximumCameraDistance, _currentCameraData.MonstersInRangeCameraDistance, _monstersInRangeModifier);
                // Speed is scaled down by the distance modifier. For example, with a range of 10
                // to 14, full speed and the default 0.05, the distance is 10 + 4 × 0.05 = 10.2.
                _targetCameraDistance = Mathf.Lerp(_minimumDistanceFromTarget, _maximumDistanceFromTarget, _smoothedNormalizedVelocity * _movementDistanceSmoothingModifier);
                // The distance pivot moves back along its local negative Z.
                _targetCameraOverrideDistance = Vector3.back * _targetCameraDistance;
            }

            _currentDistance = _distancePivot.localPosition;

            _distancePivot.localPosition = Vector3.Lerp(_currentDistance, _targetCameraOverrideDistance, Time.deltaTime * _smoothingSpeedModifier * _currentCameraData.CameraFollowSpeed);

            if (_shouldLogCamera)
            {
                _cameraDistanceLogString = "Camera distance:"
                                           + Environment.NewLine + "monstersInRangeModifier: " + _monstersInRangeModifier
                                           + Environment.NewLine + "smoothingSpeedModifier: " + _smoothingSpeedModifier
                                           + Environment.NewLine + "minimumDistanceFromTarget: " + _minimumDistanceFromTarget
                                           + Environment.NewLine + "maximumDistanceFromTarget: " + _maximumDistanceFromTarget
                                           + Environment.NewLine + "distance:" + _targetCameraDistance
                                           + Environment.NewLine + "currentDistance: " + _currentDistance
                                           + Environment.NewLine + "targetDistance: " + _targetCameraOverrideDistance;
            }
        }

        /// <summary>
        /// Sums the world positions and divides by the count; CalculateTargetCameraPosition uses
        /// the result only when the list is non-empty.
        /// </summary>
        private Vector3 GetAveragePosition(List<BaseUnit> units)
        {
            var result = Vector3.zero;
            foreach (var unit in units)
            {
                result += unit.transform.position;
            }
            result /= units.Count;
            return result;
        }

        private bool MonstersInRange()
        {
            return _currentMonstersInRange.Count != 0;
        }

        private void ClampPositionToBounds()
        {
            var position = _positionPivot.position;
            position.Set(Mathf.Clamp(_positionPivot.position.x, Bounds.min.x, Bounds.max.x), _positionPivot.position.y, Mathf.Clamp(_positionPivot.position.z, Bounds.min.z, Bounds.max.z));
            _positionPivot.position = position;
        }

        /// <summary>
        /// Only the first run of an input with Fire1 held counts, so re-runs of the same command do
        /// not extend the firing window.
        /// </summary>
        private void OnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            if (!isFirstExecution || !input.IsFire1)
            {
                return;
            }

            _firingTimeout = Time.time + _firingCooldown;
        }

        /// <summary>
        /// Stops any running tween of the smoothing velocity, then tweens from its current value,
        /// so a new call picks up where the old one stopped.
        /// </summary>
        private void LerpSmoothingVelocity(float targetValue, float lerpDuration, AnimationCurve lerpCurve)
        {
            if (_lerpValueCoroutine != null)
            {
                StopCoroutine(_lerpValueCoroutine);
            }
            Action<float> action = f => _targetPositionSmoothingVelocityModifier = f;
            _lerpValueCoroutine = StartCoroutine(LerpFromToByCurve(_targetPositionSmoothingVelocityModifier, targetValue, lerpDuration, lerpCurve, action));
        }

        /// <summary>
        /// A null curve means linear. The eased value is applied before time moves on, so the first
        /// frame gets the start value, and the exact end value is applied once the loop finishes. A
        /// zero duration skips the loop and applies the end value at once.
        /// </summary>
        private IEnumerator LerpFromToByCurve(float from, float to, float duration, AnimationCurve curve, Action<float> action)
        {
            if (curve == null)
            {
                curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
            var time = 0f;
            while (time < duration)
            {
                action(Mathf.Lerp(from, to, curve.Evaluate(time / duration)));
                time += Time.deltaTime;
                yield return null;
            }
            action(to);
            // Clears the handle shared with LerpSmoothingVelocity, whichever tween is finishing.
            _lerpValueCoroutine = null;
        }

        /// <summary>
        /// Vector version of the tween above, used to move _overrideBasePosition during round-start
        /// cinematics.
        /// </summary>
        private IEnumerator LerpFromToByCurve(Vector3 from, Vector3 to, float duration, AnimationCurve curve, Action<Vector3> action)
        {
            if (curve == null)
            {
                curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
            var time = 0f;
            while (time < duration)
            {
                action(Vector3.Lerp(from, to, curve.Evaluate(time / duration)));
                time += Time.deltaTime;
                yield return null;
            }
            action(to);
            _lerpValueCoroutine = null;
        }

        /// <summary>
        /// Reads the field _followTargetBaseUnit rather than the parameter, so callers must assign
        /// the field first. Unknown unit types fall back to the Soldier data, and only locally
        /// owned units that are not HumveeGunner use the trailing follow mode.
        /// </summary>
        private void UpdateCameraData(BaseUnit unit)
        {
            if (unit == null)
            {
                _currentCameraData = DefaultCameraData;
                _lerpCameraMovement = true;
                return;
            }
            _currentCameraData = _unitDatas.Find(x => x.UnitType == _followTargetBaseUnit.Type);
            if (_currentCameraData == null)
            {
                _currentCameraData = DefaultCameraData;
            }
            _lerpCameraMovement = _followTargetBaseUnit.IsMine && _currentCameraData.UnitType != UnitType.HumveeGunner;
        }

        /// <summary>
        /// Looks up data by cinematic label, falling back to the default; cinematics always use the
        /// trailing follow mode.
        /// </summary>
        private void UpdateCameraData(CinematicLabel cinematicLabel)
        {
            _currentCameraData = _cinematicDatas.Find(x => x.CinematicLabel == cinematicLabel);
            _lerpCameraMovement = true;
            if (_currentCameraData == null)
            {
                _currentCameraData = DefaultCameraData;
            }
        }

        /// <summary>
        /// Clients keep the camera; on a server instance that is not a client, the component
        /// destroys itself.
        /// </summary>
        private void OnServerStarted()
        {
            if (WelrenexNetworkManager.IsClient)
            {
                return;
            }
            Destroy(this);
        }

        private void InitializeCamera()
        {
            _currentCameraData = DefaultCameraData;
            RegisterEventListeners();
        }


        private void OnOverridingUnitDied(Damageable damageable)
        {
            _overrideZoomDamageable = null;
            StopOverrideZoom();
        }

        /// <summary>
        /// Checks once per frame until the override ends or _maximumAnimatorOverrideDuration has
        /// passed since it began; if the override is still on after that, it is forced to end.
        /// </summary>
        private IEnumerator AnimatorOverrideManualTimeout()
        {
            while (_isAnimatorOverriding && _animatorOverrideStartTime + _maximumAnimatorOverrideDuration > Time.time)
            {
                yield return new WaitForEndOfFrame();
            }
            if (_isAnimatorOverriding)
            {
                Debug.LogError("Manually exiting camera animator override - this should not happen - camera animator state probably lacks OnExit behaviour");
                OnCinematicStateExit();
            }
        }

        /// <summary>
        /// Runs only when the local player controller and its unit-selection controller exist and
        /// monster selection is active; it also clears the first-spawn flag before the cinematic.
        /// </summary>
        private void OnRoundStartedClient()
        {
            if (!PlayerControllerClient.Me || !PlayerControllerClient.Me.UnitSelectionControllerClient)
            {
                return;
            }
            if (!PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection)
            {
                return;
            }
            PlayerControllerClient.Me.IsFirstSpawnInRound = false;
            InitiateMonsterSpawnCinematicSequence();
        }

        /// <summary>
        /// Snaps to the defense point while keeping the current rotation and distance, then
        /// triggers the monster round-start animation.
        /// </summary>
        public void InitiateMonsterSpawnCinematicSequence()
        {
            var position = DefensePoint.Instance.transform.position;
            HardSetCameraValues(position, _rotationPivot.eulerAngles, _distancePivot.localPosition.magnitude);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.RoundStartMonster);
        }

        /// <summary>
        /// Same as the monster sequence, but starts from the farthest monster or spawn position.
        /// </summary>
        public void InitiateArmySpawnCinematicSequence()
        {
            var position = MonsterSpawnManager.GetFarthestMonsterOrSpawnPosition();
            HardSetCameraValues(position, _rotationPivot.eulerAngles, _distancePivot.localPosition.magnitude);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.RoundStartArmy);
        }

        private void OnLocalUnitSpawned()
        {
            SetFollowTarget(PlayerControllerClient.Me.Unit);
        }

        private void OnArmyWon()
        {
            // Follows a fixed position under the current cinematic label, then starts the win
            // animation.
            SetFollowTarget(MonsterSpawnManager.GetLastDeadOrAliveMonsterPosition(), _currentCinematicLabel);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.ArmyWon);
        }

        private void OnMonstersWon()
        {
            SetFollowTarget(DefensePoint.Instance.transform.position, _currentCinematicLabel);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.MonstersWon);
        }

        public void ActivateWonAnimation(UnitMetaType unitMetaType)
        {
            if (unitMetaType == UnitMetaType.Army)
            {
                OnArmyWon();
            }
            else
            {
                OnMonstersWon();
            }
        }

        /// <summary>
        /// Resetting the last target position and the velocity stops the next frame from reading
        /// the snap as a burst of speed.
        /// </summary>
        private void HardSetCameraValues(Vector3 position, Vector3 rotation, float distance)
        {
            if (_followTarget)
            {
                _lastFollowTargetPosition = _followTarget.position;
            }
            _smoothedNormalizedVelocity = 0f;
            HardSetCameraPosition(position);
            HardSetCameraRotation(rotation);
            HardSetCameraDistance(distance);
        }

        /// <summary>
        /// All three values are set so neither the smoothing nor the cinematic base position pulls
        /// the camera back toward where it was.
        /// </summary>
        private void HardSetCameraPosition(Vector3 position)
        {
            _positionPivot.position = position;
            _overrideBasePosition = position;
            _targetCameraPosition = position;
        }

        private void HardSetCameraRotation(Vector3 rotation)
        {
            _rotationPivot.eulerAngles = rotation;
        }

        private void HardSetCameraDistance(float distance)
        {
            _distancePivot.position = Vector3.back * distance;
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per subscription from SetCinematicState, then ends
        /// the cinematic override.
        /// </summary>
        private void OnScoreScreenOpened()
        {
            MonoSingleton<RoundEndUiController>.instance.ScoreScreenOpened -= OnScoreScreenOpened;
            StopAnimatorOverride();
        }

        /// <summary>
        /// Rebind resets the animator before the trigger is set, and the timeout coroutine is
        /// started at the same time.
        /// </summary>
        private void StartAnimatorOverride()
        {
            _isAnimatorOverriding = true;
            _animatorOverrideStartTime = Time.time;
            _animatorOverrideTimeoutCoroutine = StartCoroutine(AnimatorOverrideManualTimeout());
            _animator.enabled = true;
            _animator.Rebind();
            TimeScaleManager.SetCanManipulateTimeScale(true);
        }

        /// <summary>
        /// Clears the cinematic state before the animator is disabled, so the next UpdateCamera
        /// goes back to code-driven rotation and distance; the time scale goes back to 1.
        /// </summary>
        private void StopAnimatorOverride()
        {
            if (_animatorOverrideTimeoutCoroutine != null)
            {
                StopCoroutine(_animatorOverrideTimeoutCoroutine);
                _animatorOverrideTimeoutCoroutine = null;
            }
            _cinematicState = null;
            ForceAnimatorToEmptyState();
            _isAnimatorOverriding = false;
            ManualTimeScale = 1f;
            TimeScaleManager.SetCanManipulateTimeScale(false, true);
        }

        private void ForceAnimatorToEmptyState()
        {
            // The ForceEmpty trigger is set before the animator is disabled; SetCinematicState
            // resets it before the next trigger.
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ForceEmpty]);
            _animator.enabled = false;
        }


        /// <summary>
        /// Picks the unit's camera follow transform and its CameraData, and starts the
        /// smoothing-velocity tween. During a round-start cinematic it also tweens the override
        /// base position from the current pivot to the new target over the army or monster
        /// duration.
        /// </summary>
        public void SetFollowTarget(BaseUnit unit)
        {
            if (unit == null)
            {
                Debug.LogError("Camera manager's Set Follow Target was called with a null unit");
                return;
            }
            _followTargetBaseUnit = unit;
            _followTarget = _followTargetBaseUnit.CameraFollowTarget;
            UpdateCameraData(_followTargetBaseUnit);
            LerpSmoothingVelocity(1f, ON_SET_FOLLOW_SMOOTH_LERPING_DURATION, _transitionEasingCurve);
            if (_cinematicState != AnimatorConsts.AnimatorParameterName.RoundStartArmy && _cinematicState != AnimatorConsts.AnimatorParameterName.RoundStartMonster)
            {
                return;
            }
            var transitionDuration = _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy ? _armySpawnPositionTweenDuration : _monsterSpawnPositionTweenDuration;
            var transitionEasing = _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy ? _monsterSpawnCameraPositionAnimationCurve : _armySpawnCameraPositionAnimationCurve;

            _overrideBasePosition = _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy ? _positionPivot.position : DefensePoint.Instance.transform.position;
            Action<Vector3> action = v => _overrideBasePosition = v;
            StartCoroutine(LerpFromToByCurve(_positionPivot.position, _followTarget.position, transitionDuration, transitionEasing, action));
        }

        /// <summary>
        /// Sets the data to the default first, then replaces it with the data for the cinematic
        /// label.
        /// </summary>
        public void SetFollowTarget(Transform followTransform, CinematicLabel cinematicLabel)
        {
            _followTarget = followTransform;
            _followTargetBaseUnit = null;
            UpdateCameraData(_followTargetBaseUnit);
            SetCinematicLabel(cinematicLabel);
            _lerpCameraMovement = true;
        }

        /// <summary>
        /// Places a new GameObject at the position to give the camera a transform to follow;
        /// InternalOnDestroy destroys the object held in _dummyGameobject.
        /// </summary>
        public void SetFollowTarget(Vector3 followPosition, CinematicLabel cinematicLabel)
        {
            _dummyGameobject = new GameObject();
            _dummyGameobject.transform.position = followPosition;
            _followTarget = _dummyGameobject.transform;
            _followTargetBaseUnit = null;
            UpdateCameraData(_followTargetBaseUnit);
            SetCinematicLabel(cinematicLabel);
            _lerpCameraMovement = true;
        }

        public void SetCinematicLabel(CinematicLabel cinematicLabel)
        {
            _currentCinematicLabel = cinematicLabel;
            UpdateCameraData(_currentCinematicLabel);
        }

        /// <summary>
        /// Removing the handler before adding it keeps one subscription however often a win state
        /// is set. Resetting ForceEmpty stops a pending reset from cancelling the new trigger.
        /// </summary>
        public void SetCinematicState(AnimatorConsts.AnimatorParameterName parameterName)
        {
            _cinematicState = parameterName;
            StartAnimatorOverride();
            if (parameterName == AnimatorConsts.AnimatorParameterName.ArmyWon || parameterName == AnimatorConsts.AnimatorParameterName.MonstersWon)
            {
                MonoSingleton<RoundEndUiController>.instance.ScoreScreenOpened -= OnScoreScreenOpened;
                MonoSingleton<RoundEndUiController>.instance.ScoreScreenOpened += OnScoreScreenOpened;
            }
            _animator.TryResetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ForceEmpty]);
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[parameterName]);
        }

        /// <summary>
        /// Called when the animator's cinematic state exits, ending the override.
        /// </summary>
        public void OnCinematicStateExit()
        {
            StopAnimatorOverride();
        }

        /// <summary>
        /// If an override is running, resolves when it ends; otherwise waits for one to begin, then
        /// for it to end. Both checks poll once per frame in coroutines.
        /// </summary>
        public IPromise WaitForCinematicStateToComplete()
        {
            var promise = new Promise();
            if (_isAnimatorOverriding)
            {
                InternalWaitForCinematicStateToComplete().Done(() => { promise.Resolve(); });
            }
            else
            {
                Promise.Sequence(InternalWaitForCinematicStateToBegin, InternalWaitForCinematicStateToComplete)
                .Done(() => { promise.Resolve(); });
            }
            return promise;
        }

        private IPromise InternalWaitForCinematicStateToBegin()
        {
            return new Promise((resolve, reject) => { StartCoroutine(InternalCheckIfCinematicStateHasBegun(resolve)); });
        }

        private IPromise InternalWaitForCinematicStateToComplete()
        {
            return new Promise((resolve, reject) => { StartCoroutine(InternalCheckIfCinematicStateHasCompleted(resolve)); });
        }

        private IEnumerator InternalCheckIfCinematicStateHasBegun(Action resolve)
        {
            while (!_isAnimatorOverriding)
            {
                yield return null;
            }
            resolve.Invoke();
        }

        private IEnumerator InternalCheckIfCinematicStateHasCompleted(Action resolve)
        {
            while (_isAnimatorOverriding)
            {
                yield return null;
            }
            resolve.Invoke();
        }

        /// <summary>
        /// Only non-bot units are accepted; their post-input events feed OnPostInput, which sets
        /// the firing window.
        /// </summary>
        public void SetPlayerOwnedUnit(BaseUnit baseUnit)
        {
            if (baseUnit == null)
            {
                Debug.LogError("Attempted to set CameraManager player owned unit reference with a null object reference");
                return;
            }
            if (baseUnit.PlayerController.ServerController.IsBot)
            {
                Debug.LogWarning("Bot player attempted to register with CameraManager as player owned unit");
                return;
            }

            baseUnit.PostInput += OnPostInput;
        }

        /// <summary>
        /// Any non-zero value overrides the distance. If a damageable is given, its death ends the
        /// override through OnOverridingUnitDied.
        /// </summary>
        public void StartOverrideZoom(float targetZoom, Damageable unitDamageable = null)
        {
            _overrideZoomValue = targetZoom;
            if (unitDamageable == null)
            {
                return;
            }
            _overrideZoomDamageable = unitDamageable;
            _overrideZoomDamageable.Died += OnOverridingUnitDied;
        }

        public void StopOverrideZoom()
        {
            _overrideZoomValue = 0f;
        }

        /// <summary>
        /// The coroutine sets the logging flag, which also turns on per-frame position and distance
        /// logging in the update methods.
        /// </summary>
        public void LogCameraStats(float interval = 0.6f)
        {
            _logCameraStatsCoroutine = StartCoroutine(LogStatsInterval(interval));
        }

        /// <summary>
        /// Clearing the flag also ends the LogStatsInterval loop and the per-frame logging.
        /// </summary>
        public void StopLogCameraStats()
        {
            StopCoroutine(_logCameraStatsCoroutine);
            _logCameraStatsCoroutine = null;
            _shouldLogCamera = false;
        }

        private IEnumerator LogStatsInterval(float interval)
        {
            _shouldLogCamera = true;
            while (_shouldLogCamera)
            {
                LogStats();
                yield return new WaitForSeconds(interval);
            }
        }

        private void LogPositionStats(Vector3 basePosition, Vector3 followTargetBaseUnitForward, float followTargetLocalPosMag, Vector3 followTargetPos, float artilleryToCursorMod, Vector3 targetPosOffset, Vector3 targetMovementOffset, Vector3 targetFiringOffset, float currMovementToFireOffsetRatio, List<BaseUnit> currMonstersInRange, Vector3 currMonstersInRangeAveragePos, Vector3 averageMonsterPositionOffset)
        {
            Debug.LogErrorFormat("Vector3 basePosition {0}, Vector3 followTargetBaseUnitForward {1}, float followTargetLocalPosMag {2}, Vector3 followTargetPos {3}, float artilleryToCursorMod {4}, Vector3 targetPosOffset {5}, Vector3 targetMovementOffset {6}, Vector3 targetFiringOffset {7}, float currMovementToFireOffsetRatio {8}, List<BaseUnit> currMonstersInRange {9}, Vector3 currMonstersInRangeAveragePos {10}, Vector3 averageMonsterPositionOffset {11}",
                basePosition, followTargetBaseUnitForward, followTargetLocalPosMag, followTargetPos, artilleryToCursorMod, targetPosOffset, targetMovementOffset, targetFiringOffset, currMovementToFireOffsetRatio, currMonstersInRange, currMonstersInRangeAveragePos, averageMonsterPositionOffset);
        }

        /// <summary>
        /// RpgSoldier is printed as the unit type when no unit is followed; the distance text is
        /// the one last built by UpdateCameraDistance.
        /// </summary>
        private void LogStats()
        {
            Debug.Log("CAMERA LOG START --------------------");
            var log = "Camera stats:" + Environment.NewLine + "Position: {0}" + Environment.NewLine + "Rotation: {1}" + Environment.NewLine + "Distance: {2}" + Environment.NewLine + "Shake rotation: {3}" + Environment.NewLine + "Follow unit type: {4}" + Environment.NewLine + "Follow target position: {5}" + Environment.NewLine + "Monsters in range: {6}"
                      + Environment.NewLine + "Smoothed Normalized Velocity: {7}" + Environment.NewLine + "Bounds: {8}";
            Debug.LogFormat(log, _positionPivot.position, _rotationPivot.rotation, _distancePivot.localPosition, _shakePivot.localRotation, _followTargetBaseUnit == null ? UnitType.RpgSoldier : _followTargetBaseUnit.Type, _followTarget == null ? Vector3.zero : _followTarget.position,
                MonstersInRange(), _smoothedNormalizedVelocity, Bounds);
            Debug.Log(_cameraDistanceLogString);
            Debug.Log("-------------------- CAMERA LOG END");
        }
    }
}
