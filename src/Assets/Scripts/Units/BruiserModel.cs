/*
 * Monster model variant that only exposes three inspector references through read-only properties:
 * a transform for scaling the flame breath effect, and the right and left swipe effect objects; it
 * adds no behavior of its own.
 */
using UnityEngine;

namespace Assets.Scripts.Units
{
    public class BruiserModel : MonsterModel
    {
        [SerializeField]
        [Tooltip("The transform used to scale the flame breath effect")]
        private Transform _flameBreathTransform;
        [SerializeField]
        [Tooltip("The right side swipe effect gameobject to enable on state enter")]
        private GameObject _swipeEffectRightGameobject;
        [SerializeField]
        [Tooltip("The left side swipe effect gameobject to enable on state enter")]
        private GameObject _swipeEffectLeftGameobject;

        public GameObject SwipeEffectRightGameobject
        {
            get { return _swipeEffectRightGameobject; }
        }

        public GameObject SwipeEffectLeftGameobject
        {
            get { return _swipeEffectLeftGameobject; }
        }

        public Transform FlameBreathTransform
        {
            get { return _flameBreathTransform; }
        }
    }
}
