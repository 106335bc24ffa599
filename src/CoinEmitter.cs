/*
 * A scene-wide singleton that spawns pooled coins, which arc away from a point and are then pulled
 * toward a target transform. EmitCoins starts a coroutine that handles one coin per step. For each
 * coin it takes an instance from the pool, copies in the shared curves and randomized spin,
 * duration, radius and height, and calls Emit. The given delay is waited between consecutive coins
 * and is also copied into each coin. The pool is obtained in InternalInit, which runs before any
 * emission.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

public class CoinEmitter : MonoSingleton<CoinEmitter> {

    /// <summary>
    /// The magnet range given to non-collectable coins, so they are drawn in from much farther
    /// away. It is also the ceiling that every coin's range approaches once its auto-magnet timeout
    /// has passed.
    /// </summary>
    public const float MAX_MAGNET_THRESHOLD = 1000f;

    [SerializeField]
    [Range(0f, 1f)]
    [Tooltip("The random percent of the arcing animation duration")]
    private float _arcingDurationRandomPercentage = 0.2f;
    [Tooltip("The random percentage of the outwards radius of the arcing animation")]
    [Range(0f, 1f)]
    [SerializeField]
    private float _arcingRadiusRandomPercentage = 0.2f;
    [Range(0f, 1f)]
    [SerializeField]
    [Tooltip("The random percentage of the outwards radius of the arcing animation")]
    private float _arcingHeightRandomPercentage = 0.2f;
    [SerializeField]
    [Tooltip("The base rotation speed of the coin")]
    private float _rotationSpeed = 720f;
    [Range(0f, 1f)]
    [SerializeField]
    [Tooltip("The random percentage of the rotation speed of the coin")]
    private float _rotationSpeedRandomPercentage = 0.2f;
    [SerializeField]
    [Tooltip("The coin prefab")]
    private EmitableCoin _coinPrefab;
    [SerializeField]
    [Tooltip("The magnetization effect radius")]
    private float _magnetThresholdDistance;
    [SerializeField]
    [Tooltip("The strength of the magnetization force")]
    private float _magnetMagnitude;
    [SerializeField]
    [Tooltip("The duration after which the magnet threshold is raised to max, causing the coin to magnetize from any position")]
    private float _autoMagnetTimeout = 4f;
    [SerializeField]
    [Tooltip("The multiplier to apply to the number of emitted coin")]
    [Range(0f, 20f)]
    private float _emitCountMultiplier = 2.5f;
    [SerializeField]
    [Tooltip("The base duration of the arcing animation")]
    private float _arcingDuration;
    [Tooltip("The curve describing the y position of the coin over the arcing duration")]
    [SerializeField]
    private AnimationCurve _arcYCurve;
    [Tooltip("The curve describing the x and z position of the coin over the arcing duration")]
    [SerializeField]
    private AnimationCurve _arcRadiusCurve;
    [Tooltip("The strength of the magnetization as a function of distance from the unit")]
    [SerializeField]
    private AnimationCurve _magnetizationCurve;
    [Tooltip("The base outwards radius of the arcing animation")]
    [SerializeField]
    private float _arcingRadius;
    [Tooltip("The base outwards radius of the arcing animation")]
    [SerializeField]
    private float _arcingHeight;
    private ObjectPool<EmitableCoin> _coinPool;

    protected override void InternalInit() {
        // GetOrCreatePool gives one pool per prefab, so coins are reused across emissions.
        _coinPool = ObjectPool<EmitableCoin>.GetOrCreatePool(_coinPrefab, 0, 0, false);
    }

    protected override void InternalOnDestroy() {
    }

    public void EmitCoins(int amount, Vector3 position, Transform target, bool isCollectable, float delay) {
        StartCoroutine(BeginEmittingCoins(amount, position, target, isCollectable, delay));
    }

    private IEnumerator BeginEmittingCoins(int amount, Vector3 position, Transform target, bool isCollectable, float delay) {
        // The loop rounds the scaled count up. For example, amount 3 with multiplier 2.5 gives
        // 7.5, so indices 0 to 7 emit 8 coins. Amount 0 emits none.
        float multipliedAmount = amount * _emitCountMultiplier;

        for (int coinIndex = 0; coinIndex < multipliedAmount; coinIndex++) {
            EmitableCoin coinToEmit = _coinPool.Get();
            // The coin is kept inactive while its fields are set; Emit then positions and
            // activates it.
            coinToEmit.gameObject.SetActive(false);
            coinToEmit.Target = target;
            coinToEmit.StartPosition = position;
            // Each randomized value is the base times (1 + r), with r drawn from plus or minus the
            // percentage. For example, 720 with 0.2 gives a spin between 576 and 864 degrees per
            // second.
            coinToEmit.RotationSpeed = _rotationSpeed * (1 + Random.Range(-_rotationSpeedRandomPercentage, _rotationSpeedRandomPercentage));
            coinToEmit.ArcRadiusCurve = _arcRadiusCurve;
            coinToEmit.ArcYCurve = _arcYCurve;
            coinToEmit.MagnetizationCurve = _magnetizationCurve;
            coinToEmit.ArcingDuration = _arcingDuration * (1 + Random.Range(-_arcingDurationRandomPercentage, _arcingDurationRandomPercentage));
            coinToEmit.ArcRadius = _arcingRadius * (1 + Random.Range(-_arcingRadiusRandomPercentage, _arcingRadiusRandomPercentage));
            coinToEmit.ArcingHeight = _arcingHeight * (1 + Random.Range(-_arcingHeightRandomPercentage, _arcingHeightRandomPercentage));
            // A random unit direction on the ground plane; the coin maps its x to world x and its
            // y to world z.
            coinToEmit.Direction = Random.insideUnitCircle.normalized;
            // Non-collectable coins get the large range, so the target pulls them in from far
            // away. Collectable coins are only pulled within _magnetThresholdDistance.
            coinToEmit.MagnetThreshold = !isCollectable ? MAX_MAGNET_THRESHOLD : _magnetThresholdDistance;
            coinToEmit.MagnetMagnitude = _magnetMagnitude;
            coinToEmit.Delay = delay;
            coinToEmit.AutoMagnetTimeout = _autoMagnetTimeout;
            coinToEmit.Pool = _coinPool;
            coinToEmit.Emit();

            // Waiting here spreads the coins over time. For example, 8 coins with a 0.1 second
            // delay take about 0.8 seconds to emit.
            yield return new WaitForSeconds(delay);
        }
    }
}
