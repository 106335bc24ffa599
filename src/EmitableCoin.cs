/*
 * A pooled coin whose position each frame is its start point plus an arc offset plus an
 * accumulated magnet offset. Emit activates the coin and starts three coroutines. The first
 * animates the arc, moving the coin outward and back down over ArcingDuration. The second pulls
 * the coin toward Target, but only while it is within MagnetThreshold. The third waits for a
 * timeout and then keeps widening that threshold. The coin returns to its pool once its arc is
 * finished and it has come within removal distance of the target, or immediately if the target is
 * gone. Returning stops all coroutines and clears the offsets, so the next Emit starts fresh.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

public class EmitableCoin : PoolableMonoBehaviour<EmitableCoin>, IPoolableObject<EmitableCoin> {
    public Transform Target;
    public float ArcingDuration;
    public AnimationCurve ArcYCurve;
    public AnimationCurve ArcRadiusCurve;
    public AnimationCurve MagnetizationCurve;
    public float ArcRadius;
    public float ArcingHeight;
    public float MagnetThreshold;
    public float MagnetMagnitude;
    public float Delay;
    public float RotationSpeed;
    public Vector2 Direction;
    public ObjectPool<EmitableCoin> Pool;
    public Vector3 StartPosition;
    public float AutoMagnetTimeout;

    private const float COIN_REMOVAL_DISTANCE = 1f;
    private const float MIN_ROTATION_SPEED_PERCENTAGE = 0.15f;
    private Vector3 _arcingOffset;
    private Vector3 _magnetOffset;
    private float _relativeTime;
    private float _rotationSpeed;
    private bool _readyToRemove;

    private void Update() {
        UpdatePosition();
        UpdateRotation();
        TryRemoveCoin();
    }

    private void UpdateRotation() {
        transform.Rotate(Vector3.up, _rotationSpeed * Time.deltaTime);
        // Each frame the spin closes 5% of the gap toward 15% of the starting speed. For example,
        // a starting speed of 720 heads toward 108 degrees per second.
        _rotationSpeed = Mathf.Lerp(_rotationSpeed, RotationSpeed * MIN_ROTATION_SPEED_PERCENTAGE, 0.05f);
    }

    private void UpdatePosition() {
        Vector3 newPosition = StartPosition + _arcingOffset + _magnetOffset;
        if (newPosition.magnitude == 0) {
            ReturnToPool();
            return;
        }
        transform.position = newPosition;
    }

    public void Emit() {
        transform.position = StartPosition;
        gameObject.SetActive(true);
        _rotationSpeed = RotationSpeed;
        StartCoroutine(AnimateArcToFloor());
        StartCoroutine(Magnetize());
        StartCoroutine(AutoMagnet(AutoMagnetTimeout));
    }

    /// <summary>
    /// After the timeout, each frame closes 1% of the gap to the maximum range. For example, a
    /// range of 5 becomes about 15 after the first frame.
    /// </summary>
    private IEnumerator AutoMagnet(float autoMagnetTimeout) {
        yield return new WaitForSeconds(autoMagnetTimeout);
        while (true) {
            MagnetThreshold = Mathf.Lerp(MagnetThreshold, CoinEmitter.MAX_MAGNET_THRESHOLD, 0.01f);
            yield return new WaitForEndOfFrame();
        }
    }

    private void TryRemoveCoin() {
        // Removal needs both conditions: the target has been reached, which Magnetize flags, and
        // the arc has finished. A coin that reaches the target mid-arc therefore keeps animating
        // until the arc ends.
        if (!Target || (_readyToRemove && _relativeTime >= 1)) {
            ReturnToPool();
        }
    }

    private void ReturnToPool() {
        _readyToRemove = false;
        // Coroutines are stopped first so the arc and magnet loops cannot write offsets after the
        // coin has been recycled.
        StopAllCoroutines();
        gameObject.SetActive(false);
        _relativeTime = 0f;
        _arcingOffset = Vector3.zero;
        _magnetOffset = Vector3.zero;
        Pool.Recycle(this);
    }

    private IEnumerator AnimateArcToFloor() {
        _relativeTime = 0f;
        _arcingOffset = new Vector3();
        while (_relativeTime < 1f) {
            // Progress advances by frame time divided by the duration. For example, a 0.5 second
            // arc adds about 0.033 per 1/60 second frame and reaches 1 after about 30 frames.
            _relativeTime += Time.deltaTime / ArcingDuration;
            Vector2 radiusOffset = Direction * (ArcRadiusCurve.Evaluate(_relativeTime) * ArcRadius);
            _arcingOffset.x = radiusOffset.x;
            _arcingOffset.z = radiusOffset.y;
            _arcingOffset.y = ArcingHeight * ArcYCurve.Evaluate(_relativeTime);
            yield return new WaitForEndOfFrame();
        }
        // Snaps to the end state: the full outward radius at the start height, regardless of the
        // curves' last sampled values.
        _relativeTime = 1;
        _arcingOffset.x = Direction.x * ArcRadius;
        _arcingOffset.y = 0f; 
        _arcingOffset.z = Direction.y * ArcRadius;
    }

    private IEnumerator Magnetize() {
        while (true) {
            if (!Target) break;
            Vector3 direction = Target.position - transform.position;
            if (direction.magnitude > MagnetThreshold) {
                yield return new WaitForEndOfFrame();
                continue;
            }
            // Within 1 unit of the target the magnet offset stops growing and the coin is flagged;
            // TryRemoveCoin recycles it once the arc has ended.
            if (direction.magnitude < COIN_REMOVAL_DISTANCE) {
                _readyToRemove = true;
                yield return new WaitForEndOfFrame();
                continue;
            }
            // The pull scales with arc progress, so it is zero when the arc starts and strongest
            // once the arc is done. The curve is sampled at distance divided by range, which runs
            // from near 0 at the target to 1 at the edge of the range.
            float strength = MagnetizationCurve.Evaluate(direction.magnitude / MagnetThreshold) * MagnetMagnitude * Time.deltaTime * _relativeTime;
            _magnetOffset.x += direction.normalized.x * strength;
            _magnetOffset.y += direction.normalized.y * strength;
            _magnetOffset.z += direction.normalized.z * strength;
            yield return new WaitForEndOfFrame();
        }
    }

    protected override void ResetObject() {
    }

    void IPoolableObject<EmitableCoin>.Created(ObjectPool<EmitableCoin> pool) {
        Created(pool);
    }
}
