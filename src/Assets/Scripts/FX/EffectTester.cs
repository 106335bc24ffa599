/*
 * Each press of Z destroys the previously spawned effect, instantiates a fresh copy of the prefab
 * at this object's position, and plays it.
 */
using UnityEngine;

namespace Assets.Scripts.FX {
    public class EffectTester : MonoBehaviour {
        public BaseEffect BaseEffectPrefab;
        private BaseEffect _previous;

        void Update() {
            if (Input.GetKeyDown(KeyCode.Z)) {
                if (_previous != null) {
                    Destroy(_previous.gameObject);
                }
                _previous = Instantiate(BaseEffectPrefab);
                _previous.transform.position = transform.position;
                _previous.Play();
            }
        }
    }
}
