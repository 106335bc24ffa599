/*
 * Breaks an object into rigidbody pieces that are blown apart, puff rubble when they first hit
 * something, and then sink out of view. Initialization hides the object and captures each piece's
 * local pose. Play applies a randomized explosion force to every piece and starts a cleanup
 * coroutine. That coroutine disables the colliders after a delay, lowers the pieces to a final
 * height, and deactivates them. ResetObject restores colliders, handlers, activity and the
 * captured poses, but only after a first Play. Each piece's collision handler fires once and then
 * drops its subscribers, so Play subscribes again every time.
 */
using System.Collections;
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using UnityEngine;

public class DebrisEffect : BaseEffect {
    [SerializeField]
    private DebrisCollisionHandler[] _debris;
    [SerializeField]
    private float _explosionForce;
    [SerializeField]
    private float _explosionRadius;
    [SerializeField]
    private float _explosionRandomness = 0.2f;
    [SerializeField]
    private float _cleanupDelay = 5f;
    [SerializeField]
    private float _cleanupTime = 5f;
    [SerializeField]
    private float _cleanupFinalHeight = -1;
    [SerializeField]
    private ParticleSystem _rubbleParticleSystem;

    private bool _isInit;
    private DebrisData[] _debrisDatas;

    protected override void Awake() {
        Init();
        base.Awake();
    }

    /// <summary>
    /// Runs in Awake and again on the first Play. Each time it deactivates the object and records
    /// every piece's local rotation and position.
    /// </summary>
    private void Init() {
        gameObject.SetActive(false);
        _debrisDatas = new DebrisData[_debris.Length];
        for (int i = 0; i < _debris.Length; i++) {
            Transform debrisTransform = _debris[i].transform;
            _debrisDatas[i] = new DebrisData {
                Rotation = debrisTransform.localRotation,
                LocalPosition = debrisTransform.localPosition
            };
        }
    }

    /// <summary>
    /// Before the first play nothing has moved, so there is nothing to restore.
    /// </summary>
    protected override void ResetObject() {
        if (!_isInit) return;

        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rigidbody in rigidbodies) {
            Collider col = rigidbody.GetComponent<Collider>();
            if (col == null) continue;
            // Colliders come back on so the pieces collide with the ground again on the next play.
            col.enabled = true;
        }
        for (int i = 0; i < _debris.Length; i++) {
            DebrisCollisionHandler debris = _debris[i];
            debris.enabled = true;
            debris.gameObject.SetActive(true);
            debris.transform.localPosition = _debrisDatas[i].LocalPosition;
            debris.transform.localRotation = _debrisDatas[i].Rotation;
        }
        base.ResetObject();
    }

    public override void Play() {
        // On the first play the poses are captured again and Play re-enters; that inner call sees
        // the flag set and runs the explosion, then this call returns.
        if (!_isInit) {
            _isInit = true;
            Init();
            Play();
            return;
        }

        base.Play();
        // Each call to GetExplosionRandomFactor draws a new value, so the center offset, radius
        // and force vary independently.
        Vector3 explosionPosition = transform.position + Random.insideUnitSphere * GetExplosionRandomFactor();
        float explosionRadius = _explosionRadius * GetExplosionRandomFactor();
        float explosionForce = _explosionForce * GetExplosionRandomFactor();
        foreach (DebrisCollisionHandler debris in _debris) {
            // The handler clears its subscribers after firing, so subscribing on every play yields
            // at most one rubble burst per piece per play.
            debris.Collided += DebrisOnCollided;
            debris.GetComponent<Rigidbody>().AddExplosionForce(explosionForce, explosionPosition, explosionRadius);
        }
        StartCoroutine(Cleanup());
    }

    private IEnumerator Cleanup() {
        yield return new WaitForSeconds(_cleanupDelay);
        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rigidbody in rigidbodies) {
            // Colliders are switched off before the sink so the pieces can pass through the ground
            // they were resting on.
            rigidbody.GetComponent<Collider>().enabled = false;
        }
        // Start heights are sampled after the cleanup delay, so each piece sinks from wherever it
        // came to rest.
        float[] originalDebrisY = new float[_debris.Length];
        for (int i = 0; i < _debris.Length; i++) {
            originalDebrisY[i] = _debris[i].transform.position.y;
        }
        // f runs from 0 to 1 over _cleanupTime, and only y changes. For example, a piece at y 2
        // with a final height of -1 is at y 0.5 halfway through.
        yield return FastTween.Tween(0f, 1f, _cleanupTime, f => {
            for (int i = 0; i < _debris.Length; i++) {
                DebrisCollisionHandler debris = _debris[i];
                Vector3 position = debris.transform.position;
                position.y = Mathf.Lerp(originalDebrisY[i], _cleanupFinalHeight, f);
                debris.transform.position = position;
            }
        });
        foreach (DebrisCollisionHandler debris in _debris) {
            debris.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the single shared rubble system to the reporting piece's position and emits 30
    /// particles there, so every piece reuses one system.
    /// </summary>
    private void DebrisOnCollided(Vector3 position) {
        _rubbleParticleSystem.transform.position = position;
        _rubbleParticleSystem.Emit(30);
    }

    /// <summary>
    /// Returns a multiplier within 1 plus or minus _explosionRandomness; with 0.2 that is 0.8 to
    /// 1.2.
    /// </summary>
    private float GetExplosionRandomFactor() {
        return 1f + Random.Range(-_explosionRandomness, _explosionRandomness);
    }

    private class DebrisData {
        public Quaternion Rotation;
        public Vector3 LocalPosition;
    }
}
