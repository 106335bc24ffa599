using UnityEngine;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// How strongly an object shakes the local player's camera when it plays or dies.
    /// </summary>
    public class CameraShakeData : MonoBehaviour
    {
        [SerializeField]
        private float _intensity = 0.06f;

        [SerializeField]
        private float _maxDistance = 50f;

        [SerializeField]
        private float _decay = CameraShake.DefaultDecay;

        public void Shake()
        {
            Shake(transform);
        }

        private void Shake(Transform source)
        {
            if (CameraShake.instance != null)
            {
                CameraShake.instance.ShakeByDistance(source, _intensity, _maxDistance, _decay);
            }
        }

        /// <summary>
        /// Shakes with the object's shake data, if it has any, from source or else the object.
        /// </summary>
        public static void TryShake(GameObject gameObject, Transform source)
        {
            var data = gameObject.GetComponentInChildren<CameraShakeData>();
            if (data != null)
            {
                data.Shake(source != null ? source : gameObject.transform);
            }
        }
    }
}
