/*
 * Flashes a unit's material with an additive color whose strength follows a curve over a fixed
 * duration, and records and announces predicted deaths. PlayIndication runs one flash at a time,
 * tracked by _animationCoroutine. Calls made while a flash is pending start no new flash, but a
 * death flag still sets DidPredictDeath and raises the event on every call. PlayIndicationLoop
 * chains several flashes back to back without using that guard.
 */
using System;
using System.Collections;
using Assets.Scripts.FX;
using UnityEngine;

[RequireComponent(typeof(MaterialController))]
public class HitIndicationController : MonoBehaviour {

    public event Action PredictedDeath;

    [Tooltip("The color of the indication (Additive)")]
    [SerializeField]
    Color _indicationColor;
    [SerializeField]
    [Tooltip("The duration of the indication")]
    float _indicationDuration;
    [Tooltip("The animation curve of the indication")]
    [SerializeField]
    AnimationCurve _indicationCurve;

    MaterialController _materialController;
    float _animationTime;
    IEnumerator _animationCoroutine;
    public bool DidPredictDeath { get; private set; }

    void OnDisable() {
        // Deactivating the object stops running coroutines, so the single-shot flash can no longer
        // clear its guard.
        _animationCoroutine = null;
    }

    public void PlayIndication(float delay, bool didDie) {
        if (didDie) {
            DidPredictDeath = true;
            PredictedDeath.SafeInvoke();
        }
        if (_animationCoroutine != null) {
            return;
        }
        _animationCoroutine = HandleIndicationAnimation(delay);
        StartCoroutine(_animationCoroutine);
    }

    public void PlayIndicationLoop(int iterations = 5, float delay = 0f) {
        StartCoroutine(InternalPlayIndicationLoop(iterations, delay));
    }

    private IEnumerator InternalPlayIndicationLoop(int iterations, float delay = 0f) {
        while (iterations > 0) {
            // Every iteration waits the same delay before its flash. For example, five iterations
            // with a 0.2 second delay spend 1 second on delays alone.
            yield return HandleIndicationAnimation(delay);
            iterations--;
        }
    }

    private IEnumerator HandleIndicationAnimation(float delay) {
        if (_materialController == null) {
            _materialController = GetComponent<MaterialController>();
        }
        if (_materialController != null) {
            _materialController.SetAdditiveColor(_indicationColor);
        }
        else {
            yield break;
        }
        yield return new WaitForSeconds(delay);
        // Strength is the curve sampled at elapsed time divided by duration. For example, 0.1
        // seconds into a 0.4 second flash samples the curve at 0.25.
        while (_animationTime < _indicationDuration) {
            _animationTime += Time.deltaTime;
            UpdateAdditiveProperty();
            yield return null;
        }
        _animationTime = 0f;
        // Clearing the guard lets the next PlayIndication call start a new flash.
        _animationCoroutine = null;
    }

    private void UpdateAdditiveProperty() {
        _materialController.SetMaterialProperty(MaterialProperty.AdditiveMagnitude, _indicationCurve.Evaluate(_animationTime / _indicationDuration));
    }
}
