using System;
using System.Collections;
using Assets.Scripts.Abilities.Buffs;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// Finds the nearest target in range on a fixed interval and marks it for the local player; the
    /// owning weapon must be a hitscan, flamethrower or buff ability, and the owner must have a
    /// BaseUnit and Damageable, or the component removes itself.
    /// </summary>
    public class AutoAimComponent : MonoBehaviour
    {
        #region Public Properties

        /// <summary>
        /// The meters on how far away is the targetedBaseUnit
        /// </summary>
        public float TargetDistance { get; private set; }

        /// <summary>
        /// Whether or not autoaim has found a target to lock-on as part of its own logic
        /// </summary>
        [HideInInspector]
        public bool IsLockedOnTarget;

        /// <summary>
        /// The transform found by autoaim weapon to be the target focus
        /// </summary>
        public Transform TargetedTransform { get; private set; }

        /// <summary>
        /// The position on where fire point should be aiming at
        /// </summary>
        public Vector3 HitPosition { get; private set; }

#pragma warning disable 67
        /// <summary>
        /// Fires this event when autoaim component finds a target to lock on.
        /// When autoaim component fails to do so, this event will be fired with a null transform parameter
        /// </summary>
        public event Action<Transform> TargetAcquired;
#pragma warning restore 67

        #endregion

        #region Member Variables

        [Tooltip("Should this weapon check line of sight and collide bullets with environment?")]
        [SerializeField]
        private bool _checkForLineOfFire;

        [Range(0.1f, 1.0f), Tooltip("The interval, in seconds, between checks for autoaim target"), SerializeField]
        private float _hitscanCheckInterval = 0.2f;

        [Tooltip("Layer mask to check for hit collisions"), SerializeField]
        private LayerMask _collisionLayerMask;

        [Range(1, 10), Tooltip("The maximum amount of targets to check - higher number means more calculation accuracy but more expensive on CPU"), SerializeField]
        private int _maxTargetCheckAmount = 5;

        [Tooltip("Layer mask to check for targets to auto aim at"), SerializeField]
        private LayerMask _targetLayerMask;

        private Collider[] _hits;
        private BaseUnit _owningBaseUnit;
        private BaseUnit _targetedBaseUnit;
        private Transform _firingPoint;
        private float _autoAimfiringRange;
        private Func<Transform, bool> _shouldIgnoreTargetDelegate;
        private Damageable _damageable;

        private const float AutoAimRangeBuffer = 7f;

        #endregion

        private void OnDestroy()
        {
            TargetAcquired = null;

            DisableTargetedVisual(_damageable);
        }

        private void Start()
        {
            // The buffer is sized once here, so changing the max target count at runtime has no
            // effect; colliders beyond this count are silently dropped by the overlap query.
            _hits = new Collider[_maxTargetCheckAmount];

            var weapon = GetComponent<BaseWeapon>();
            if (weapon == null)
            {
                Debug.LogError("Auto aim component attached to non weapon gameobject!", gameObject);
                Destroy(this);
                return;
            }

            if (weapon is AutoAimHitscanWeapon)
            {
                var hitscan = weapon as AutoAimHitscanWeapon;
                _autoAimfiringRange = hitscan.FiringRange;
            }
            else if (weapon is FlamethrowerWeapon)
            {
                var flamethrower = weapon as FlamethrowerWeapon;
                _autoAimfiringRange = flamethrower.PhysicsCastData.ActualRange;
            }
            else if (weapon is BaseBuffAbility)
            {
                var buff = weapon as BaseBuffAbility;
                _autoAimfiringRange = buff.MaxRange;
            }
            else
            {
                Debug.LogError("Unsupported weapon type for auto aim component!", gameObject);
                Destroy(this);
                return;
            }

            // Search radius is padded beyond the weapon range, e.g. a 20 m hitscan scans 27 m;
            // shots still check TargetDistance against the real range.
            _autoAimfiringRange += AutoAimRangeBuffer;
            _firingPoint = weapon.FiringPoint;

            _owningBaseUnit = weapon.OwningBaseUnit;
            if (_owningBaseUnit == null)
            {
                Debug.LogErrorFormat("AutoAimComponent {0} on Weapon {1} expected BaseUnit but it is null!", gameObject.name, weapon.name);
                Destroy(this);
                return;
            }

            _damageable = _owningBaseUnit.Damageable;
            if (_damageable == null)
            {
                Debug.LogErrorFormat("AutoAimComponent for unit {0} on Weapon {1} expected Damageable but it is null!", _owningBaseUnit.name, weapon.name);
                Destroy(this);
                return;
            }

            // The server scans here; clients that are not the server start scanning in
            // TrySetTargetedVisual, so a host never runs two scan loops.
            if (_owningBaseUnit.isServer)
            {
                StartCoroutine(BeginScanning());
            }

            if (WelrenexNetworkManager.IsClient)
            {
                TrySetTargetedVisual();
            }
        }

        /// <summary>
        /// Sets targeted visual for autoaim fire component
        /// </summary>
        private void TrySetTargetedVisual()
        {
            if (!_owningBaseUnit.isServer)
            {
                StartCoroutine(BeginScanning());
            }

            if(_damageable == null)
            {
                return;
            }

            // Clears the marker when the owner dies; the same handler runs again in OnDestroy.
            _damageable.Died += DisableTargetedVisual;
        }

        /// <summary>
        /// Sets evaluation condition function for auto aim scan
        /// </summary>
        /// <param name="evaluationFunction">Evaluation function</param>
        public void SetTargetIgnoreEvaluationFunction(Func<Transform, bool> evaluationFunction)
        {
            _shouldIgnoreTargetDelegate = evaluationFunction;
        }
        /// <summary>
        /// Makes autoaim try find a new target, if found will swap current locked on target with the newly found target.
        /// </summary>
        public void ForceScanForRewindReplay()
        {
            // Scans even while locked on, unlike the periodic loop, so a lag-compensated shot
            // picks its target from the rewound positions.
            TryGetAutoaimTarget();
        }

        private IEnumerator BeginScanning()
        {
            while (true)
            {
                // Nothing in this class sets IsLockedOnTarget, so the periodic scan runs whenever
                // outside code leaves it false.
                if (!IsLockedOnTarget)
                {
                    TryGetAutoaimTarget();
                }

                yield return new WaitForSeconds(_hitscanCheckInterval);
            }
        }

        private void TryGetAutoaimTarget()
        {
            Vector3 firePoint = _firingPoint.position;

            int count = Physics.OverlapSphereNonAlloc(firePoint, _autoAimfiringRange, _hits, _targetLayerMask);

            Collider hit = null;
            float closest = float.PositiveInfinity;

            for (int i = 0; i < count; i++)
            {
                Collider other = _hits[i];
                if (other == null)
                {
                    continue;
                }

                if (_shouldIgnoreTargetDelegate != null && _shouldIgnoreTargetDelegate(other.transform))
                {
                    continue;
                }

                Vector3 delta = other.transform.position - firePoint;

                if (!HasLineOfFire(firePoint, delta, other))
                {
                    continue;
                }

                float dist = delta.magnitude;

                // Ties keep the earlier collider in overlap order; distance is measured to the
                // transform pivot, not the collider surface.
                if (hit == null || dist < closest)
                {
                    hit = other;
                    closest = dist;
                }
            }

            // With no usable target, a forward raycast supplies HitPosition, but SetTarget is told
            // no target was found, so listeners receive null.
            if (count == 0 || hit == null)
            {
                ResetTarget(_collisionLayerMask, firePoint, _firingPoint.forward, _autoAimfiringRange);
                return;
            }

            HitPosition = hit.transform.position;
            SetTarget(hit, true);
        }

        private bool HasLineOfFire(Vector3 firePoint, Vector3 delta, Collider hit)
        {
            if (!_checkForLineOfFire)
            {
                return true;
            }

            Vector3 fireDirection = delta.normalized;

            RaycastHit firePointHit;
            // Anything else on the mask hit first blocks the target; a target whose own collider
            // is not on this mask is blocked by whatever lies behind it.
            if (Physics.Raycast(new Ray(firePoint, fireDirection), out firePointHit, _autoAimfiringRange, _collisionLayerMask)
                && firePointHit.transform != hit.transform)
            {
                return false;
            }

            return true;
        }

        private void ResetTarget(LayerMask collisionMask, Vector3 firePoint, Vector3 fireDirection, float range)
        {
            RaycastHit hit;
            if (Physics.Raycast(new Ray(firePoint, fireDirection), out hit, range, collisionMask))
            {
                HitPosition = hit.point;
                // TargetedTransform may be set to the environment here even though no target was
                // found; callers must check TargetAcquired or range, not just non-null.
                SetTarget(hit.collider, false);
            }
            else
            {
                SetTarget(null, false);
            }
        }

        private void SetTarget(Collider target, bool didFindTarget)
        {
            if (target == null || _owningBaseUnit == null)
            {
                TargetDistance = 0;
            }
            else
            {
                CharacterController targetCharacter = target as CharacterController;
                float characterRadius = 0;
                if (targetCharacter != null)
                {
                    characterRadius = targetCharacter.radius;
                }
                // Measured from the owner, not the firing point, and reduced by a
                // CharacterController radius so it approximates the surface distance.
                TargetDistance = (_owningBaseUnit.transform.position - target.transform.position).magnitude - characterRadius;
            }

            TargetedTransform = target != null ? target.transform : null;

            HandleTargetedUnitDisplay(TargetedTransform, didFindTarget);

            TargetAcquired.SafeInvoke(didFindTarget ? TargetedTransform : null, true);
        }

        /// <summary>
        /// Logic to handle targeted unit display
        /// </summary>
        /// <param name="targetTransform">The targeted unit</param>
        /// <param name="shouldShowTargetedVisual">Whether or not the unit should show targeted visual</param>
        private void HandleTargetedUnitDisplay(Transform targetTransform, bool shouldShowTargetedVisual)
        {
            // Markers are shown only for the local player's own unit.
            if (PlayerControllerClient.Me == null || _owningBaseUnit == null || !_owningBaseUnit.IsMine)
            {
                return;
            }

            SetTargetedVisual(shouldShowTargetedVisual, targetTransform);
        }

        /// <summary>
        /// When the weapon gets a target it will try to show a frame
        /// </summary>
        /// <param name="show">Whether or not to show frame</param>
        private void SetTargetedVisual(bool show, Transform targetedTransform)
        {
            //if enable visual then try to set the new target
            if (show)
            {
                if (targetedTransform == null)
                {
                    return;
                }

                //if this is a new target then disable visual on the old one and move on to next
                BaseUnit newTargetBaseUnit = targetedTransform.GetComponent<BaseUnit>();

                // Moving to a new unit first clears the old marker so at most one unit is marked
                // at a time.
                if (newTargetBaseUnit != null && newTargetBaseUnit != _targetedBaseUnit && _targetedBaseUnit != null)
                {
                    _targetedBaseUnit.BaseUnitModel.SetTargeted(false);
                }

                _targetedBaseUnit = newTargetBaseUnit;
            }


            if (_targetedBaseUnit == null)
            {
                return;
            }

            // When hiding, the stored unit is cleared regardless of the transform passed in.
            _targetedBaseUnit.BaseUnitModel.SetTargeted(show);

            // null when we are disabling visuals
            if (show == false)
            {
                _targetedBaseUnit = null;
            }
        }

        /// <summary>
        /// Disable target visuals on targeted unit
        /// </summary>
        /// <param name="damageable">Damageable component of the unit</param>
        private void DisableTargetedVisual(Damageable damageable)
        {
            // The implicit bool check catches a destroyed owner, which the null comparison alone
            // would treat as live during teardown.
            if(_owningBaseUnit == null || !_owningBaseUnit || !_owningBaseUnit.IsMine)
            {
                return;
            }

            SetTargetedVisual(false, damageable != null ? damageable.transform : null);
        }
    }
}
