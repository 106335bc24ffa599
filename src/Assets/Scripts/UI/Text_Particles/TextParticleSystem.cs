/*
 * Emits pooled TextParticle labels from this object's position. Awake fetches the shared pool for
 * the prefab, and Emit takes a particle and runs its Play coroutine on this component. OnDestroy
 * stops those coroutines before cleaning the pool.
 */
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts.UI.Text_Particles
{
    public class TextParticleSystem : MonoBehaviour
    {
        
        [SerializeField] private TextParticle _textParticlePrefab = null;
        [SerializeField] private TextParticleData _textParticleData = null;
        
        public RectTransform RectTransform { get; private set; }
        private ObjectPool<TextParticle> _textParticleObjectPool;

        private void Awake()
        {
            _textParticleObjectPool = ObjectPool<TextParticle>.GetOrCreatePool(_textParticlePrefab, delayedRecycle:true);
            RectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Emits text particle.
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="worldTransformToFollow">If null, uses the RectTransform as the center of the particle</param>
        public void Emit(string text, Transform worldTransformToFollow = null)
        {
            var particle = _textParticleObjectPool.Get();
            // The pool can return nothing; in that case this emit is dropped.
            if (particle == null)
            {
                return;
            }

            // Particles are parented to this object's parent, and their coroutines run on this
            // component, so destroying it stops them.
            StartCoroutine( particle.Play(_textParticleData, transform.parent, this, text, worldTransformToFollow));
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            _textParticleObjectPool.Clean();
        }
    }
}
