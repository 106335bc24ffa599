/*
 * Reports the first collision of this debris piece, with its world position, to the current
 * subscribers, then drops them and disables itself until it is enabled again.
 */
using System;
using Assets.Scripts.FX;
using UnityEngine;

namespace Assets.Scripts.FX {
    public class DebrisCollisionHandler : MonoBehaviour {

        public event Action<Vector3> Collided;
        private void OnCollisionEnter() {
            if (!enabled) return;
            Collided.SafeInvoke(transform.position);
            Collided = null;
            enabled = false;
        }
    }
}
