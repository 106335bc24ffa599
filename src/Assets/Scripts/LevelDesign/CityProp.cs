/*
 * Makes a static prop react once to a monster. Until it is hit, it sits on the CityProp layer as a
 * kinematic trigger. The first trigger contact from an object with a BaseMonster component, or a
 * direct Animate call, moves it to the Ground layer, turns on physics and its solid collider,
 * removes its shadow and listed objects, and pushes it away horizontally. The _collided flag
 * limits this to a single reaction. If a Rigidbody or BoxCollider is missing, Awake changes
 * nothing and Animate returns at once.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// This class is responsible for handling the pre/post-physics collision logic (setting the right layers,
    /// enabling/disabling the RigidBody, etc), and initializing and animating the collided prop.
    /// </summary>

    public class CityProp : MonoBehaviour, IResource<CityPropType>
    {
        #region SerializeFields

        [SerializeField] private CityPropType _type;
        [Tooltip("The amount of force to apply upon monster collision with the prop")]
        [SerializeField, Range(0, 10000)] private float _forceStrength = 2500;
        [SerializeField] private GameObject _blobShadow;
        [Tooltip("Objects to destroy once the prop is being animated")]
        [SerializeField] private GameObject[] _destroyOnAnimate;

        #endregion

        #region PrivateFields

        private const int PRE_COLLISION_LAYER = Layers.CityProp;
        private const int POST_COLLISION_LAYER = Layers.Ground;
        /// <summary>
        /// Set by the first Animate that gets past its guard and never cleared here, so later hits
        /// are ignored.
        /// </summary>
        private bool _collided;
        private Rigidbody _rigidbody;
        private BoxCollider _boxCollider;

        #endregion

        public CityPropType Type {
            get { return _type;}
        }

        #region UnityMethods

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _boxCollider = GetComponent<BoxCollider>();


            // Without both components the prop keeps its authored layer and physics settings.
            if (_rigidbody == null || _boxCollider == null)
            {
                return;
            }

            InitializeRigidbody();
        }
        
        #endregion

        #region PrivateMethods

        private void InitializeRigidbody()
        {
            // As a kinematic trigger the prop does not block monsters; they pass into it and raise
            // OnTriggerEnter.
            gameObject.layer = PRE_COLLISION_LAYER;
            _rigidbody.isKinematic = true;
            _boxCollider.isTrigger = true;
        }
        
        #endregion

        #region PublicMethods

        /// <summary>
        /// This function is responsible for enabling the Rigidbody associated with this prop,
        /// turning off isKinematic, and then adding a force of _forceStrength,
        /// and setting the hit direction based on the given param
        /// </summary>
        /// <param name="hitDirection"></param>
        public void Animate(Vector3 hitDirection)
        {
            // Guards against missing components and against a second reaction.
            if (_rigidbody == null || _boxCollider == null || _collided)
            {
                return;
            }

            _collided = true;

            gameObject.layer = POST_COLLISION_LAYER;
            _rigidbody.isKinematic = false;
            // Turning off the trigger makes the collider solid, so the freed body can land on and
            // hit other colliders.
            _boxCollider.isTrigger = false;

            if (_blobShadow != null)
            {
                Destroy(_blobShadow);
            }

            foreach (var objectToDestroy in _destroyOnAnimate)
            {
                Destroy(objectToDestroy);
            }
           
            // AddForce uses the default force mode, so the push is applied over the physics step.
            _rigidbody.AddForce(hitDirection * _forceStrength);
        }

        #endregion
        
        #region CollisionMethods

        private void OnTriggerEnter(Collider other)
        {
            // Unity's object-to-bool conversion treats a missing BaseMonster as false, so
            // non-monster contacts are ignored.
            if (_collided || !other.GetComponent<BaseMonster>())
            {
               return;
            }
            
            Vector3 hitDirection = (transform.position - other.transform.position).normalized;
            // The direction is normalized before y is zeroed. A monster coming from above leaves
            // only a short horizontal part, so the push is weaker; for example (0.6, 0.8, 0)
            // becomes (0.6, 0, 0).
            hitDirection = new Vector3(hitDirection.x, 0, hitDirection.z);
            Animate(hitDirection);
        }
        
        private void PostMonsterCollision()
        {
            _rigidbody.isKinematic = true;
            Destroy(_rigidbody);
            Destroy(_boxCollider);
        }
        
        #endregion
    }
}
