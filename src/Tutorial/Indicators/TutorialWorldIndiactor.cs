/*
 * A world indicator that copies its target's position every LateUpdate and announces its
 * destruction through Destroyed, which is then cleared so no subscriber is kept. Setup multiplies
 * the current scale, so sizes compound: calling it twice with 2 gives four times the original
 * scale.
 */
using System;
using UnityEngine;

namespace Tutorial.Indicators
{
    public class TutorialWorldIndiactor : MonoBehaviour
    {
        public event Action<TutorialWorldIndiactor> Destroyed;

        private Transform _followTarget;

        void OnDestroy()
        {
            Destroyed.SafeInvoke(this);
            Destroyed = null;
        }

        public void Setup(Transform target, float size = 1.0f)
        {
            transform.localScale = transform.localScale * size;
            _followTarget = target;
            enabled = true;
        }

        void LateUpdate()
        {
            if (_followTarget == null)
                return;

            transform.position = _followTarget.transform.position;
        }
    }
}
