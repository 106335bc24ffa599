/*
 * Drives a unit's visuals on clients once bound to a BaseUnit. Each frame it turns the distance
 * moved into a 0–1 Movement animator value, or hands movement to an enabled aircraft controller.
 * In LateUpdate it re-pins listed transforms to their bind-time rotations while others follow the
 * unit's yaw. Ability placement moves ability objects into containers and adds x-flipped copies
 * under matching mirror containers. Other calls drive outline tweens, buff scale tweens, stimpack
 * pulses, the teleport fade, stun particles and a personal shield. Awake disables the component
 * off clients, and Update and LateUpdate do nothing until BindToUnit has stored a unit.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.FX;
using Assets.Scripts.Interfaces;
using Assets.Scripts.LevelDesign.Terrain;
using Assets.Scripts.Networking;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Units
{
    [NoNeedToSkip]
    public class BaseUnitModel : MonoBehaviour, IResource<UnitType>
    {
        /// <summary>
        /// Read through Type; decides the shield effect variant, whether the blob shadow is
        /// reparented, and the slot type used to match mirror containers.
        /// </summary>
        [SerializeField]
        [Tooltip("The type of unit this model is used for")]
        private UnitType _type;
        /// <summary>
        /// Indexed directly by ability index in the base container lookup; an index past the end or
        /// a null slot yields no container, so placement returns false.
        /// </summary>
        [SerializeField]
        [Tooltip("Specific containers for dynamic abilities, used for example when you want to place a visual model on an animated mesh")]
        protected Transform[] _abilityContainers;
        /// <summary>
        /// Its local x scale in Awake becomes the uniform full size of the buff scale-in tween;
        /// with none assigned, SetBuffed returns at once.
        /// </summary>
        [SerializeField]
        [Tooltip("The effect showing this unit is buffed")]
        private GameObject _buffEffectGameObject;
        [SerializeField]
        [Tooltip("The unit's material controller")]
        private MaterialController _materialController;
        [SerializeField]
        [Tooltip("The unit's hit indication controller")]
        private HitIndicationController _hitIndicationController;
        /// <summary>
        /// Every LateUpdate these are reset to the world rotations captured in BindToUnit, so they
        /// ignore the unit turning; that only happens when both this and the dynamic array are
        /// non-empty.
        /// </summary>
        [SerializeField]
        [Tooltip("Any transforms that should not rotate with the unit")]
        private Transform[] _staticTransforms;
        /// <summary>
        /// Each LateUpdate gives these the bound unit's world yaw while keeping their own pitch and
        /// roll.
        /// </summary>
        [SerializeField]
        [Tooltip("If we have any static transforms, which ones should rotate")]
        private Transform[] _dynamicTransforms;
        [SerializeField]
        [Tooltip("Blob shadow transform, for height offsett")]
        private Transform _blobShadow;
        [SerializeField]
        [Tooltip("The duration of the fade in from white effect on teleport in animation")]
        private float _teleportInFadeDuration = .38f;
        [SerializeField]
        [Tooltip("Stun effect to play on unit when stunned")]
        private ParticleSystem _stunEffect;
        [SerializeField]
        [Tooltip("Conteiner for holding personal shield effect")]
        private Transform _personalShieldEffectContainer;
        /// <summary>
        /// Buffer size handed to MovementParameterCalculator when an air or soldier unit is bound;
        /// the range attribute keeps it between 1 and 15 in the inspector.
        /// </summary>
        [SerializeField]
        [Tooltip("The size of the buffer recording movements, used to calculate the average speed across several frames")]
        [Range(1, 15)]
        private int _positionRecordBuffer = 5;

        /// <summary>
        /// Parallel to _staticTransforms: entry i is the world rotation of _staticTransforms[i]
        /// when the unit was bound; only allocated when both transform arrays are non-empty.
        /// </summary>
        private Quaternion[] _originalStaticTransformsRotation;
        private const float BUFF_SCALE_DURATION = .25f;
        private const float DEFAULT_OUTLINE_WIDTH = 1;
        private const float ZERO_OUTLINE_WIDTH = 0;
        private float _buffEffectStartScale;
        /// <summary>
        /// Set true by the scale-in tween's completion callback and false by the scale-out's, so an
        /// interrupted tween leaves the previous value in place.
        /// </summary>
        private bool _isBuffedEffectFullyVisible = false;
        /// <summary>
        /// Latest buff scale tween, kept so the next request can stop it before starting its own.
        /// </summary>
        private Coroutine _buffEffectScaleCoroutine;
        /// <summary>
        /// Latest outline width tween; a new one stops it first so two tweens never write the width
        /// at once.
        /// </summary>
        private Coroutine _outlineTweenCoroutine;
        /// <summary>
        /// Condition of StimpackEffectLoop; clearing it lets the loop exit after finishing its
        /// current pulse.
        /// </summary>
        private bool _isStimpackEffectActive;
        private BaseUnit _unit;
        private MovementParameterCalculator _movementParameterCalculator;
        private BaseAircraftMovementController _baseAircraftMovementController;
        /// <summary>
        /// Position at the end of the previous animator-driven Update; the distance from it gives
        /// this frame's movement.
        /// </summary>
        private Vector3 _previousPosition;
        private bool _hasDynamicTransforms;
        /// <summary>
        /// Cached in Awake before UpdatePreviousPosition, which reads it.
        /// </summary>
        private Transform _transform;
        /// <summary>
        /// Spawned on the first shield activation and reused after that by activating and
        /// deactivating it.
        /// </summary>
        private PersonalShieldEffect _shieldEffect;

        public Animator Animator { get; private set; }

        public HitIndicationController HitIndicationController
        {
            get { return _hitIndicationController; }
        }

        public MaterialController MaterialController
        {
            get { return _materialController; }
        }

        /// <summary>
        /// Falls back to this model's own transform when no container is assigned, so the shield
        /// always has a parent.
        /// </summary>
        private Transform PersonalShieldEffectContainer
        {
            get
            {
                if (_personalShieldEffectContainer == null)
                {
                    return transform;
                }

                return _personalShieldEffectContainer;
            }
        }

        /// <summary>
        /// Servers switch the animator to always animate so it keeps running while off screen.
        /// Non-client instances disable the component, so Update and LateUpdate never run there.
        /// Seeding the previous position here keeps the first Update from measuring a jump from the
        /// zero vector.
        /// </summary>
        protected virtual void Awake()
        {
            Animator = GetComponent<Animator>();

            if (_buffEffectGameObject != null)
            {
                _buffEffectStartScale = _buffEffectGameObject.transform.localScale.x;
            }

            if (WelrenexNetworkManager.IsServer && Animator != null)
            {
                Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }

            if (!WelrenexNetworkManager.IsClient)
            {
                enabled = false;
            }

            _transform = transform;
            UpdatePreviousPosition();
        }

        private void Update()
        {
            if (_unit == null)
            {
                return;
            }

            // calculate variables and set aircraft animations
            if (_baseAircraftMovementController && _baseAircraftMovementController.enabled)
            {
                // The aircraft controller takes over completely on this path: neither the Movement
                // parameter nor the previous position is updated.
                _movementParameterCalculator.CalculateMovementParameters(_transform, _unit);
                _baseAircraftMovementController.HandleAircraftMovement();
                return;
            }

            if (Animator == null)
            {
                return;
            }

            float movementSpeed = 0f;
            // A mech with a positive ForwardBoosters modifier reports zero movement; the previous
            // position is still updated below, so the boosted distance is not counted once the
            // boost ends.
            if( _unit.Type == UnitType.Mech && _unit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters) > 0)
            {

                movementSpeed = 0;
            }
            else
            {
                var deltaMovement = Vector3.Distance(transform.position, _previousPosition);
                // Normalised against 30% of the distance the unit could cover this frame, so
                // anything at or above that fraction clamps to 1. Example: speed 10, deltaTime
                // 0.02 gives 0.06; a 0.03 step gives 0.5. With zero speed or zero deltaTime, any
                // movement clamps to 1 and standing still gives 0.
                movementSpeed = deltaMovement > 0f ? Mathf.Clamp01(deltaMovement / (_unit.CalculatedMovementSpeed * Time.deltaTime * 0.3f)) : 0f;
            }
           
            Animator.TrySetFloat(AnimatorConsts.AnimatorParameterName.Movement, movementSpeed);

            // Recording the position after sending the value means each frame measures only its
            // own movement.
            UpdatePreviousPosition();
        }

        private void UpdatePreviousPosition()
        {
            _previousPosition = _transform.position;
        }

        /// <summary>
        /// Runs after animation has been applied, so these rotation overrides win over animated
        /// values each frame. It returns early unless a unit is bound, this is a client, and both
        /// arrays are non-empty, which matches when BindToUnit allocates the saved rotations.
        /// </summary>
        private void LateUpdate()
        {
            if (_unit == null || _staticTransforms.Length == 0 || _dynamicTransforms.Length == 0 || !_unit.isClient)
            {
                return;
            }

            var parentUnitRotation = _unit.transform.eulerAngles;

            // Update static transforms
            for (int i = 0; i < _staticTransforms.Length; i++)
            {
                _staticTransforms[i].rotation = _originalStaticTransformsRotation[i];
            }

            // Update dynamic transforms
            for (int i = 0; i < _dynamicTransforms.Length; i++)
            {
                var dynamicTransform = _dynamicTransforms[i];
                var rotation = dynamicTransform.eulerAngles;
                // Only yaw is copied: with a unit yaw of 90 a transform at (10, 30, 0) becomes
                // (10, 90, 0).
                rotation.y = parentUnitRotation.y;
                dynamicTransform.eulerAngles = rotation;
            }
        }

        /// <summary>
        /// A null unit is ignored and keeps any earlier binding. Off clients the unit is still
        /// stored but the component is disabled. Air and soldier types get a movement calculator
        /// seeded with the unit's position and pick up the aircraft controller; soldiers have that
        /// controller disabled, so Update uses the Animator path for them.
        /// </summary>
        public void BindToUnit(BaseUnit unit)
        {
            if (unit == null)
            {
                return;
            }

            _unit = unit;
            if (!WelrenexNetworkManager.IsClient)
            {
                enabled = false;
                return;
            }

            bool isSoldierType = _unit.Type.Equals(UnitType.Soldier);
            if (_unit.Type.IsAirUnitType() || isSoldierType)
            {
                _movementParameterCalculator = new MovementParameterCalculator(_positionRecordBuffer, _unit.transform.position);
                _baseAircraftMovementController = GetComponent<BaseAircraftMovementController>();
                if (isSoldierType)
                {
                    _baseAircraftMovementController.enabled = false;
                }
            }

            // Rotations are captured here in world space; calling BindToUnit again re-captures
            // whatever the transforms hold at that time.
            _hasDynamicTransforms = _staticTransforms.Length > 0 && _dynamicTransforms.Length > 0;
            if (_hasDynamicTransforms)
            {
                // Save static transform original rotation
                _originalStaticTransformsRotation = new Quaternion[_staticTransforms.Length];
                for (int i = 0; i < _staticTransforms.Length; i++)
                {
                    _originalStaticTransformsRotation[i] = _staticTransforms[i].rotation;
                }
            }
        }

        /// <summary>
        /// Passing true to Play and Stop includes child particle systems; with no effect assigned
        /// the method does nothing.
        /// </summary>
        public void SetStunEffect(bool isStunned)
        {
            if (_stunEffect == null)
            {
                return;
            }

            if (isStunned)
            {
                _stunEffect.Play(true);
            }
            else
            {
                _stunEffect.Stop(true);
            }
        }

        public UnitType Type 
        {
            get { return _type; }
        }

        /// <summary>
        /// Zeroes local x and z and lifts local y by the sidewalk terrain bevel offset, then
        /// positions the blob shadow from the resulting world position.
        /// </summary>
        public void ApplyOffset()
        {
            Vector3 localPosition = Vector3Util.Zero;
            localPosition.y = GlobalTerrainParametersManager.GetTerrainParametersWithType(TerrainType.Sidewalk).BevelOffsetAmount;
            transform.localPosition = localPosition;

            SetBlobShadowOffset();
        }

        /// <summary>
        /// The shadow keeps this model's world x and z but takes a fixed world height from
        /// UnitVisualsManager. For air types it is moved under this model's parent with its scale
        /// premultiplied by this model's local scale, so its size stays the same; for example
        /// shadow scale 2 under a model scale of 0.5 becomes 1.
        /// </summary>
        private void SetBlobShadowOffset()
        {
            if (!_blobShadow)
            {
                return;
            }

            Vector3 position = transform.position;
            position.y = MonoSingleton<UnitVisualsManager>.instance.BlobShadowYOffset;
            _blobShadow.position = position;

            if (Type.IsAirUnitType())
            {
                Vector3 parentScale = Vector3.Scale(_blobShadow.localScale, transform.localScale);
                _blobShadow.SetParent(transform.parent);
                _blobShadow.localScale = parentScale;
            }
        }

        /// <summary>
        /// Returns null when there is no blob shadow; otherwise whatever Renderer its object
        /// carries, which may also be null.
        /// </summary>
        public Renderer GetBlobShadowRenderer()
        {
            if (_blobShadow != null)
            {
                return _blobShadow.gameObject.GetComponent<Renderer>();
            }

            return null;
        }

        /// <summary>
        /// Moves the given transform into the container for this index, destroying what was there.
        /// Then, for every child AbilityMirrorContainer whose slot matches, it places an
        /// instantiated copy and negates its x scale. Because PlaceAbility first resets the copy to
        /// unit scale, each mirror copy ends at (-1, 1, 1). Mirror containers are cleared too, so
        /// repeated calls replace copies rather than adding more. Returns false without changes
        /// when there is no container.
        /// </summary>
        public bool TryPlaceAbilityModelOnlyInContainer(Transform abilityTransform, AbilityType abilityType, int abilityIndex)
        {
            Transform container = GetContainerForAbilityType(abilityType,abilityIndex);
            if (container == null)
            {
                return false;
            }

            // Place the original
            PlaceAbility(abilityTransform, container);

            // Check for mirrors
            AbilitySlotType abilitySlot = _type.IsArmyUnitType().GetAbilitySlotType(abilityIndex);
            AbilityMirrorContainer[] mirrors = GetComponentsInChildren<AbilityMirrorContainer>();
            foreach (AbilityMirrorContainer mirror in mirrors)
            {
                // Wrong container, skip
                if (mirror.AbilitySlot != abilitySlot)
                {
                    continue;
                }

                // Place a copy and invert the x scale so the mirror shows up correctly
                Transform mirroredAbility = Instantiate(abilityTransform);
                PlaceAbility(mirroredAbility.transform, mirror.transform);
                Vector3 currentScale = mirroredAbility.transform.localScale;
                currentScale.x = currentScale.x * -1f;
                mirroredAbility.transform.localScale = currentScale;
            }

            return true;
        }

        /// <summary>
        /// Same placement as TryPlaceAbilityModelOnlyInContainer, but the ability's whole object
        /// goes into the main container while mirrors receive only a copy of its ability model.
        /// </summary>
        public bool TryPlaceAbilityInContainer(BaseAbility ability, int abilityIndex)
        {
            Transform container = GetContainerForAbilityType(ability.Type, abilityIndex);
            if (container == null)
            {
                return false;
            }

            // Place the original
            PlaceAbility(ability.transform, container);

            // Check for mirrors
            AbilitySlotType abilitySlot = _type.IsArmyUnitType().GetAbilitySlotType(abilityIndex);
            AbilityMirrorContainer[] mirrors = GetComponentsInChildren<AbilityMirrorContainer>();
            foreach (AbilityMirrorContainer mirror in mirrors)
            {
                // Wrong container, skip
                if (mirror.AbilitySlot != abilitySlot)
                {
                    continue;
                }

                // This is hacky magic, insert a empty parent in between and invert the x scale so the mirror shows up correctly
                MirrorAbilityModel(ability, mirror.transform);
            }

            return true;
        }

        /// <summary>
        /// The new parent is placed under the mirror container and only then flipped to an x scale
        /// of -1, so the copied model keeps unit scale and receives the flip through its parent.
        /// </summary>
        private void MirrorAbilityModel(BaseAbility ability, Transform mirrorTransform)
        {
            GameObject emptyParent = new GameObject("Mirror Empty Parent");

            emptyParent.transform.position = ability.transform.position;
            emptyParent.transform.localScale = ability.transform.localScale;
            emptyParent.transform.rotation = ability.transform.localRotation;

            BaseAbilityModel abilityMirrorModel = Instantiate(ability.BaseAbilityModel);
            abilityMirrorModel.transform.SetParent(emptyParent.transform);
            abilityMirrorModel.transform.localPosition = Vector3.zero;
            abilityMirrorModel.transform.localScale = Vector3.one;
            abilityMirrorModel.transform.rotation = Quaternion.identity;
            PlaceAbility(emptyParent.transform, mirrorTransform);

            Vector3 currentScale = emptyParent.transform.localScale;
            currentScale.x = currentScale.x * -1f;
            emptyParent.transform.localScale = currentScale;
        }

        /// <summary>
        /// The base lookup ignores abilityType and uses the index alone; overrides may map by type
        /// instead.
        /// </summary>
        protected virtual Transform GetContainerForAbilityType(AbilityType abilityType, int abilityIndex)
        {
            if (abilityIndex >= _abilityContainers.Length || _abilityContainers[abilityIndex] == null)
            {
                return null;
            }

            return _abilityContainers[abilityIndex];
        }

        /// <summary>
        /// Coroutines cannot start on an inactive object, so the fade is skipped there. It tweens
        /// the additive white from 1 down to 0 over _teleportInFadeDuration.
        /// </summary>
        public void TryTweenTeleportEffectAdditiveFadeout()
        {
            if (!gameObject.activeInHierarchy || !MaterialController)
            {
                return;
            }
            
            StartCoroutine(MaterialController.TweenAdditive(Color.white, 1, 0, _teleportInFadeDuration, TweenEases.EaseType.linear));
        }

        /// <summary>
        /// All outline settings come from UnitVisualsManager; untargeting tweens the width to zero
        /// with the same duration and ease.
        /// </summary>
        public void SetTargeted(bool isTargeted)
        {
            if (MonoSingleton<UnitVisualsManager>.instance == null)
            {
                Debug.LogError(string.Format("UnitMaterialManager is null, type: {0}", Type));
                return;
            }
            SetOutline(isTargeted, MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineTweenDuration, MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineWidth, MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineColor, MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineTweenEase);
        }

        public void SetBuffed(bool isBuffed)
        {
            if (!_buffEffectGameObject)
            {
                return;
            }

            // We don't need to do an update if the current buffed state equals the fully visible state and no coroutine is ongoing
            if ((_isBuffedEffectFullyVisible == isBuffed) && _buffEffectScaleCoroutine == null)
            {
                return;
            }
            
            HandleBuffedAnimation(isBuffed);
        }

        /// <summary>
        /// Must be run as a coroutine by the caller. It starts the fresnel loop and a 0.2 second UV
        /// offset fade-in as separate coroutines on this component, waits effectDuration, then
        /// fades out over 0.2 seconds and clears the flag.
        /// </summary>
        public IEnumerator ActivateStimpackEffect(float effectDuration, float effectFresnelStrength, float effectFresnelLoopDuration, float effectUvOffsetAdditiveOpacity)
        {
            if (!MaterialController)
            {
                yield break;
            }

            // Enter, setup loop for fresnel
            _isStimpackEffectActive = true;
            StartCoroutine(StimpackEffectLoop(effectFresnelStrength, effectFresnelLoopDuration));
            
            // Enter, fade in UV edge check
            StartCoroutine(MaterialController.TweenMaterialProperty(MaterialProperty.UVOffsetOpacity, 0f, effectUvOffsetAdditiveOpacity, 0.2f, TweenEases.EaseType.linear));

            // Wait for duration
            yield return new WaitForSeconds(effectDuration);
            
            // Exit, fade out UV edge check
            StartCoroutine(MaterialController.TweenMaterialProperty(MaterialProperty.UVOffsetOpacity, effectUvOffsetAdditiveOpacity, 0f, .2f, TweenEases.EaseType.linear));

            _isStimpackEffectActive = false;
        }

        /// <summary>
        /// DestroyImmediate is needed because Destroy is deferred to the end of the frame, so
        /// childCount would never drop and the loop would not end. The ability must not already sit
        /// in the container, or it is destroyed with the rest.
        /// </summary>
        private void PlaceAbility(Transform ability, Transform container)
        {
            // First clear the container to make way for this ability
            while (container.childCount > 0)
            {
                DestroyImmediate(container.GetChild(0).gameObject);
            }

            // Then place
            ability.transform.SetParent(container);
            ability.transform.localPosition = Vector3Util.Zero;
            ability.transform.localRotation = Quaternion.identity;
            ability.transform.localScale = Vector3Util.One;
        }

        /// <summary>
        /// Each pass is one full pulse, from zero up to the given strength and back, with each half
        /// taking half the loop duration; a duration of 1 gives 0.5 seconds up and 0.5 down.
        /// Yielding a tween waits for it to finish.
        /// </summary>
        private IEnumerator StimpackEffectLoop(float effectFresnelStrength, float effectFresnelLoopDuration)
        {
            while (_isStimpackEffectActive)
            {
                yield return MaterialController.TweenMaterialProperty(MaterialProperty.FresnelStrength, 0f, effectFresnelStrength, effectFresnelLoopDuration / 2f, TweenEases.EaseType.easeInOutCirc);
                yield return MaterialController.TweenMaterialProperty(MaterialProperty.FresnelStrength, effectFresnelStrength, 0f, effectFresnelLoopDuration / 2f, TweenEases.EaseType.easeInOutCirc);
            }
        }

        /// <summary>
        /// The first add spawns the effect under the shield container, inactive until Activate. Its
        /// scale is the manager's per-type shield scale times the parent's x scale; for example 2
        /// times 1.5 gives 3. Mechs get the mech shield, every other type the monster one. Later
        /// adds reuse it, while a remove before any add, or an add without EffectManager, does
        /// nothing.
        /// </summary>
        public void SetShieldVisual(bool added, bool immediate = false)
        {
            if (added)
            {
                if (_shieldEffect == null)
                {
                    if (EffectManager.Instance == null)
                    {
                        return;
                    }

                    var effectType = this.Type == UnitType.Mech ? EffectType.PersonalShieldMech : EffectType.PersonalShieldMonster;
                    _shieldEffect = EffectManager.Instance.SpawnNetworkedScaledEffect(effectType, Vector3.zero, EffectManager.Instance.GetShieldScaleByType(Type) * transform.parent.localScale.x, false, Quaternion.identity, PersonalShieldEffectContainer) as PersonalShieldEffect;
                    _shieldEffect.gameObject.SetActive(false);
                }

                _shieldEffect.Activate();
            }
            else
            {
                if (_shieldEffect == null)
                {
                    return;
                }

                _shieldEffect.Deactivate(false);
            }
        }

        /// <summary>
        /// Colour is written only when showing, so hiding keeps the last colour while the width
        /// goes to zero. A zero duration sets the width at once. Otherwise the running tween is
        /// stopped and a new one starts from the current width, so reversing mid-tween continues
        /// from where it was.
        /// </summary>
        private void SetOutline(bool visible, float duration = 0, float width = DEFAULT_OUTLINE_WIDTH, Color color = default(Color), TweenEases.EaseType easeType = TweenEases.EaseType.linear)
        {
            if (!_materialController || _materialController == null)
            {
                return;
            }

            if (visible)
            {
                _materialController.SetMaterialProperty(MaterialProperty.OutlineColor, color);
            }

            if (duration.Equals(0))
            {
                _materialController.SetMaterialProperty(MaterialProperty.OutlineWidth, visible ? width : ZERO_OUTLINE_WIDTH);
            }
            else
            {
                if (_outlineTweenCoroutine != null)
                {
                    StopCoroutine(_outlineTweenCoroutine);
                }

                _outlineTweenCoroutine = StartCoroutine(_materialController.TweenMaterialProperty(MaterialProperty.OutlineWidth, _materialController.GetFloatMaterialPropertyValue(MaterialProperty.OutlineWidth), visible ? width : ZERO_OUTLINE_WIDTH, duration, easeType));
            }
        }

        /// <summary>
        /// Scale-in always restarts from zero, even if the effect is partly visible; scale-out
        /// starts from the current scale and deactivates the object when done. On an inactive
        /// object enabling does nothing and disabling hides at once, since no coroutine can start.
        /// </summary>
        private void HandleBuffedAnimation(bool isBuffed)
        {
            if (_buffEffectScaleCoroutine != null)
            {
                StopCoroutine(_buffEffectScaleCoroutine);
            }

            if (isBuffed) // Enable
            {
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }
                _buffEffectGameObject.SetActive(true);
                _buffEffectGameObject.transform.localScale = Vector3.zero;

                _buffEffectScaleCoroutine = StartCoroutine(FastTween.Tween(Vector3.zero, Vector3.one * _buffEffectStartScale, BUFF_SCALE_DURATION,
                    (targetScale) =>
                    {
                        _buffEffectGameObject.transform.localScale = targetScale;
                    }, TweenEases.EaseType.easeInOutCirc, () =>
                    {
                        _isBuffedEffectFullyVisible = true;
                    }));
            }
            else // Disable
            {
                if (!gameObject.activeInHierarchy)
                {
                    _buffEffectGameObject.SetActive(false);
                    return;
                }
                _buffEffectScaleCoroutine = StartCoroutine(FastTween.Tween(_buffEffectGameObject.transform.localScale, Vector3.zero, BUFF_SCALE_DURATION,
                    (targetScale) =>
                    {
                        _buffEffectGameObject.transform.localScale = targetScale;
                    }, TweenEases.EaseType.easeInOutCirc, () =>
                    {
                        _isBuffedEffectFullyVisible = false;
                        _buffEffectGameObject.SetActive(false);
                    }));
            }
        }
    }
}
