using UnityEngine;

public class BounceAnimationController : MonoBehaviour
{
    [SerializeField] [Tooltip("The animation curve of this bounce animation")] private AnimationCurve _animationCurve;
    [SerializeField] [Tooltip("The time of a single animation loop")] private float _animationDuration;
    [SerializeField] [Tooltip("The strength of the bounce (max value)")] private float _bounceAmplitude;
    
    private Vector3 _initialLocalPosition;
    private float _animationTimer;

    private void Awake()
    {
        // A zero duration would divide by zero when computing the loop fraction in Update, so only
        // this component is removed and the GameObject stays.
        if (_animationDuration == 0)
        {
            Debug.LogWarning("AnimationDuration is 0f, cannot play animation, destroying");
            Destroy(this);
            return;
        }
        // The base position is captured once, and each frame overwrites localPosition with it plus
        // the Y offset.
        _initialLocalPosition = transform.localPosition;
        _animationTimer = _animationDuration;
    }

    private void Update()
    {
        UpdateTimer();

        // The timer counts down, so this fraction runs from 0 to 1 per loop; duration 2 and timer
        // 1.5 give 0.25.
        float percentage = (_animationDuration - _animationTimer) / _animationDuration;
        float animCurveValue = _animationCurve.Evaluate(percentage);
        float positionChangeInY = animCurveValue * _bounceAmplitude;
        transform.localPosition = new Vector3(_initialLocalPosition.x, _initialLocalPosition.y + positionChangeInY, _initialLocalPosition.z); 
    }

    private void UpdateTimer()
    {
        _animationTimer -= Time.deltaTime;
        if (_animationTimer <= 0)
        {
            // Adding keeps the overshoot so loops don't drift: duration 1 and timer -0.1 become
            // 0.9.
            _animationTimer += _animationDuration;
        }
    }
}
