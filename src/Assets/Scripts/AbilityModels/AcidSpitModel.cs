/*
 * Drives the acid spit visuals: after a delay, a droplet flies from the firing point along a curve
 * to a target. When it lands, an acid pool appears there, plays its In trigger and, after a set
 * lifetime, its Out trigger. Awake detaches the droplet and pool containers from the model so they
 * stay where placed while the unit moves. For the same reason, OnDestroy destroys them explicitly.
 */
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    public class AcidSpitModel : BaseWeaponModel
    {
        // ----------------- Components
        [Tooltip("The flying droplet effect")]
        [SerializeField, Header("Components")]
        private GameObject _acidSpitDropletContainer;

        [Tooltip("The acid pool effect")]
        [SerializeField]
        private GameObject _acidPoolContainer;

        private AcidDropletController _acidDropletController;

        private Animator _acidPoolAnimator;

        /// <summary>
        /// Landing point kept between ShootDropletDelayed and the hit callback, which moves it down
        /// to ground height.
        /// </summary>
        private Vector3 _endPosition;

        // ---------------- Paramters

        [Tooltip("The magnitude of the droplet arch in the shoot out direction")]
        [SerializeField, Space, Header("Paramters")]
        private float _controlPointMagnitude = 0.8f;

        [Tooltip("The duration of the acid pool effect")]
        [SerializeField]
        private float _acidPoolLifetime = 3;

        [Tooltip("The radius of the acid pool effect")]
        [SerializeField]
        private float _acidPoolRadius = 7;

        private void Awake()
        {
            InitializeAcidSpitDroplet();
            TryInitializeAcidPool();
        }

        private void InitializeAcidSpitDroplet()
        {
            _acidSpitDropletContainer.SetActive(false);
            _acidSpitDropletContainer.transform.SetParent(null);

            _acidDropletController = _acidSpitDropletContainer.GetComponent<AcidDropletController>();

            if (_acidDropletController == null)
            {
                Debug.LogError("Acid Droplet Controller is missing on Acid Spit Model's droplet container");
            }
        }

        private void TryInitializeAcidPool()
        {
            _acidPoolContainer.transform.SetParent(null);

            _acidPoolAnimator = _acidPoolContainer.GetComponent<Animator>();

            if (_acidPoolAnimator == null)
            {
                Debug.LogError("Animator is missing on Acid Spit Model");
            }
        }

        public IEnumerator ShootDropletDelayed(Vector3 endPosition, float distance, float duration, float delay)
        {
            yield return new WaitForSeconds(delay);

            // The control point lies along the firing direction, which bends the droplet's path
            // into an arc toward the end position.
            Vector3 controlPoint = FiringPoint.position + FiringPoint.forward * distance * _controlPointMagnitude;

            _endPosition = endPosition;

            _acidSpitDropletContainer.SetActive(true);
            _acidDropletController.ShootDroplet(FiringPoint.position, endPosition, controlPoint, duration);
            // Subscribed per shot; OnDropHIt unsubscribes, so each landing is handled once.
            _acidDropletController.DropHit += OnDropHIt;
            // The pool is scaled uniformly to its radius, e.g. 7 gives a scale of (7, 7, 7).
            _acidPoolContainer.transform.localScale = Vector3Util.One * _acidPoolRadius;
        }

        private void OnDropHIt()
        {
            _acidDropletController.DropHit -= OnDropHIt;
            _acidDropletController.gameObject.SetActive(false);

            // The height is replaced with the blob shadow offset, so the pool sits at shadow level
            // rather than at the target's height.
            _endPosition.y = MonoSingleton<UnitVisualsManager>.instance.BlobShadowYOffset;
            _acidPoolContainer.transform.position = _endPosition;
            _acidPoolContainer.SetActive(true);
            _acidPoolAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);

            StartCoroutine(TriggerAcidPoolOutAnimationDelayed());
        }

        private IEnumerator TriggerAcidPoolOutAnimationDelayed()
        {
            yield return new WaitForSeconds(_acidPoolLifetime);

            _acidPoolAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);
        }

        private void OnDestroy()
        {
            // The containers were unparented in Awake, so they are not destroyed with this object
            // and must be removed here.
            _acidDropletController.DropHit -= OnDropHIt;
            Destroy(_acidSpitDropletContainer.gameObject);
            Destroy(_acidPoolContainer);
        }
    }
}
