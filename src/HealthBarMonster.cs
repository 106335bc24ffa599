/*
 * Multi-phase monster health bar: health is split across one fill slider per phase, and indication
 * sliders show recent damage that then fades. SetTarget subscribes to the target's HealthChanged
 * and Died events and to the static PlayerDamageAccumelator.DamageInflictedToMonsterClient event,
 * filtered by GameObject. Damage from that event accumulates into an indication fraction. Each
 * frame Update lerps every slider toward its target, and once the damage timeout passes it starts
 * a flush that animates the indication down to zero on a coroutine. _lastPhaseIndex catches up to
 * _currentPhaseIndex only when a flush ends, which keeps the old phase's indication visible until
 * then.
 */
using System.Collections;
using Assets.Scripts.Player;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.UI;


public class HealthBarMonster : BaseHealthBar
{
    [Header("UI Components")]
    [SerializeField][Tooltip("The slider component controlling the fill bar")]
    private Slider[] _healthBarFillSliders;
    [SerializeField][Tooltip("The slider component controlling the indication bar")]
    private Slider[] _healthBarIndicationSliders;
    [SerializeField][Tooltip("The images used to display the current phase of the health bar")]
    private Image[] _phaseImages;
    [SerializeField][Tooltip("The container used to show or hide the health bar")]
    private GameObject _container;

    private Damageable _target;

    [Space]
    [Header("Animation Variables")]
    [SerializeField][Tooltip("The duration (in seconds) it should take the health indication flushing animation to complete")][Range(0, 1)]
    private float _healthIndicationFlushDuration = 0.2f;
    [SerializeField][Tooltip("The duration to wait before flushing the indication, since last damage occured")][Range(0, 2)]
    private float _healthIndicationFlushTimeout = 0.5f;
    [SerializeField][Tooltip("The duration (in seconds) it should take the health indication flushing animation to complete")]
    private AnimationCurve _healthIndicationFlushCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField][Tooltip("How fast should the bar lerp to its target value")][Range(0.001f, 1)]
    private float _barLerpingSpeed = 0.05f;

    private float _currentHealthFraction = 1;
    private int _currentPhaseIndex = 2, _lastPhaseIndex = 2;
    private float _currentHealthIndicationFraction;
    private float _displayedHealthIndicationFraction;
    private float _lastHealthIndicationFraction;
    /// <summary>
    /// MaxValue means no flush is pending; damage sets this to the time at which the flush should
    /// start.
    /// </summary>
    private float _lastDamageTimeout = float.MaxValue;
    private bool _isFlushing;

    /// <summary>
    /// While flushing, the animated value drives the indication; otherwise the accumulated damage
    /// fraction does.
    /// </summary>
    private float DisplayedHealthIndicationFraction { get { return _isFlushing ? _displayedHealthIndicationFraction : _currentHealthIndicationFraction; } }

    public override GameObject Container { get { return _container; } }
    /// <summary>
    /// Never the main bar; assignments are ignored.
    /// </summary>
    public override bool IsMainHealthBar { get { return false; } set { } }
    
    #region MB

    private void Update()
    {
        UpdateBarValues();
        TryFlushHealthIndication();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ClearEventListenersFromCurrentTarget();
    }

    #endregion

    public override void SetTarget(Damageable target, Transform followTarget, Vector3 uiOffset, bool destroyOnDeath = true, bool follow = false)
    {
        if (target == _target)
        {
            return;
        }
        ClearEventListenersFromCurrentTarget();

        if (target == null)
        {
            _target = null;
            gameObject.SetActive(false);
            return;
        }

        SetVisibility(true);

        _target = target;

        if (destroyOnDeath)
        {
            _target.Died += TargetOnDied;
        }
        _target.HealthChanged += TargetOnHealthChanged;
        // ClearEventListenersFromCurrentTarget removed this handler from the static event first,
        // so this bar holds at most one subscription to it.
        PlayerDamageAccumelator.DamageInflictedToMonsterClient += OnHealthIndicationFractionChanged;

        if (follow && _canvasFollowWorldObject)
        {
            if (target.BaseUnit)
            {
                _canvasFollowWorldObject.Follow(followTarget, target.BaseUnit, uiOffset);
            }
            else
            {
                _canvasFollowWorldObject.Follow(followTarget, uiOffset);
            }

        }

        // Initial sync of phase and fill; the handler ignores its second argument.
        TargetOnHealthChanged(target, target.CurrentLife);
        gameObject.SetActive(true);
        
    }

    public override void SetVisibility(bool show)
    {
        // _container must be assigned, since it is used here without a null check.
        _container.SetActive(show);
    }

    /// <summary>
    /// Does nothing; this bar ignores colour changes.
    /// </summary>
    public override void SetColors(Color lightColor, Color darkColor)
    {

    }

    protected override void ClearEventListenersFromCurrentTarget()
    {
        // Removed before the null check so the static subscription is dropped even when no target
        // is set.
        PlayerDamageAccumelator.DamageInflictedToMonsterClient -= OnHealthIndicationFractionChanged;
        if (_target == null)
        {
            return;
        }

        _target.Died -= TargetOnDied;
        _target.HealthChanged -= TargetOnHealthChanged;
    }

    private void TargetOnHealthChanged(Damageable damageable, float deltaHealth)
    {
        _currentHealthFraction = damageable.LifeRatio;
        // The phase is floor(fraction × phase count), clamped to a valid index: with 3 phase
        // images, 0.5 gives 1, and full health (3.0) clamps to 2.
        _currentPhaseIndex = (int)Mathf.Clamp(Mathf.Floor(_currentHealthFraction * _phaseImages.Length), 0, _phaseImages.Length - 1);


        if (_lastPhaseIndex != _currentPhaseIndex)
        {
            // Only one image toggles per change: dropping a phase hides the image of the phase
            // just left, and rising shows the image of the new phase.
            if (_lastPhaseIndex > _currentPhaseIndex)
            {
                _phaseImages[_lastPhaseIndex].enabled = false;
            }
            else
            {
                _phaseImages[_currentPhaseIndex].enabled = true;
            }

            // A phase change flushes the pending indication unless a flush is already running.
            if (!_isFlushing)
            {
                FlushHealthIndicationFraction();
            }
        }
        
    }

    private void UpdateBarValues()
    {
        // This is the position within the current phase: with 3 phases at 0.5 health, 1.5 % 1
        // gives 0.5.
        float currentPhaseValue = (_currentHealthFraction * _phaseImages.Length) % 1;
        // An exact multiple gives 0 and is shown as 1, so at full health (3 % 1 = 0) the top phase
        // stays full rather than empty.
        currentPhaseValue = !Mathf.Approximately(currentPhaseValue, 0) ? currentPhaseValue : 1;

        // for all fill sliders
        for (int i = 0; i < _healthBarFillSliders.Length; i++)
        {
            // Both updates index their arrays with the same i, so a non-empty indication array
            // needs at least as many entries as the fill array.
            UpdateHealthBarValues(i, currentPhaseValue);
            UpdateIndicationBarValues(i, currentPhaseValue);
        }
    }

    private void UpdateHealthBarValues(int phaseIndex, float currentPhaseValue)
    {
        Slider fillBarSlider = _healthBarFillSliders[phaseIndex];

        // Phases below the current one are full and phases above it are empty; only the current
        // one moves, by _barLerpingSpeed of the remaining gap per frame.
        if (phaseIndex < _currentPhaseIndex)
        {
            fillBarSlider.normalizedValue = 1;
        }
        else if (phaseIndex == _currentPhaseIndex)
        {
            fillBarSlider.normalizedValue = Mathf.Lerp(fillBarSlider.normalizedValue, currentPhaseValue, _barLerpingSpeed);

            if (_isFlushing)
            {
                Slider indicationSlider = _healthBarIndicationSliders[phaseIndex];
                // The indication fraction covers the whole bar, so multiplying by the slider count
                // rescales it to one phase: 0.05 over 3 phases is 0.15 of a slider.
                indicationSlider.normalizedValue = Mathf.Lerp(indicationSlider.normalizedValue, Mathf.Clamp01(fillBarSlider.normalizedValue + (_currentHealthIndicationFraction * _healthBarFillSliders.Length)), _barLerpingSpeed);
            }
        }
        else
        {
            fillBarSlider.normalizedValue = 0;
        }
        
        if (_isFlushing)
        {
            fillBarSlider.normalizedValue = Mathf.Lerp(fillBarSlider.normalizedValue, Mathf.Clamp01(fillBarSlider.normalizedValue + _currentHealthIndicationFraction), _barLerpingSpeed);
        }
    }

    private void UpdateIndicationBarValues(int phaseIndex, float currentPhaseValue)
    {
        // There is nothing to draw when no indication sliders are assigned.
        if (_healthBarIndicationSliders.Length <= 0)
        {
            return;
        }

        Slider indicationSlider = _healthBarIndicationSliders[phaseIndex];
        if (phaseIndex < _lastPhaseIndex)
        {
            // While a flush runs, the current phase's indication slider is left to
            // UpdateHealthBarValues.
            if (!_isFlushing || phaseIndex != _currentPhaseIndex)
            {
                indicationSlider.normalizedValue = 0;
            }
        }
        else if (phaseIndex == _lastPhaseIndex)
        {
            // Once the phase has dropped, the old phase's indication starts from 0 instead of the
            // fill level, so only the damage portion shows there.
            float adjustablePhaseValue = _lastPhaseIndex != _currentPhaseIndex ? 0 : currentPhaseValue;
            indicationSlider.normalizedValue = Mathf.Lerp(indicationSlider.normalizedValue, Mathf.Clamp01(adjustablePhaseValue + (DisplayedHealthIndicationFraction * _healthBarFillSliders.Length)), _barLerpingSpeed);
        }
        else if (!_isFlushing || phaseIndex != _currentPhaseIndex)
        {
            indicationSlider.normalizedValue = 0;
        }
    }

    private void FlushHealthIndicationFraction()
    {
        // Reset first so the Update check does not flush again every frame, even when a flush is
        // already running.
        _lastDamageTimeout = float.MaxValue;

        if (_isFlushing)
        {
            return;
        }

        // The accumulated fraction moves into _lastHealthIndicationFraction for the animation and
        // is then cleared, so new damage starts a fresh accumulation.
        _lastHealthIndicationFraction = _currentHealthIndicationFraction;
        _isFlushing = true;
        _currentHealthIndicationFraction = 0;
        
        if (gameObject.activeInHierarchy)
        {
            // The coroutine is started on the helper object rather than on this bar.
            JBMonoHelper.HelperGameObject.StartCoroutine(HandleHealthIndicationFlushAnimation());
        }
        else
        {
            // Without an active hierarchy, the animation is skipped and the flush finishes at
            // once.
            _displayedHealthIndicationFraction = 0;
            _isFlushing = false;
            _lastPhaseIndex = _currentPhaseIndex;
        }
    }

    private IEnumerator HandleHealthIndicationFlushAnimation()
    {
        // This is the absolute time at which the remaining-time ratio reaches 0.
        float healthIndicationFlushTimeout = Time.time + _healthIndicationFlushDuration;

        while (_isFlushing)
        {
            // The clamped remaining-time ratio times the flushed fraction is passed to the curve:
            // with a duration of 0.2 and a fraction of 0.3, the curve gets 0.15 halfway through.
            _displayedHealthIndicationFraction = _healthIndicationFlushCurve.Evaluate(Mathf.Clamp01((healthIndicationFlushTimeout - Time.time) / _healthIndicationFlushDuration) * _lastHealthIndicationFraction);
            
            // With the default curve, which returns 0 at 0, the loop ends when the remaining time
            // runs out, and the phase index then catches up.
            if (_displayedHealthIndicationFraction <= 0)
            {
                _isFlushing = false;
                _lastPhaseIndex = _currentPhaseIndex;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    private void OnHealthIndicationFractionChanged(float deltaHealth, GameObject monsterGameObject)
    {
        if(monsterGameObject == null)
        {
            Debug.LogError("OnHealthIndicationFractionChanged was invoked for a null monster gameobject");
            return;
        }

        if (_target == null)
        {
            Debug.LogError("OnHealthIndicationFractionChanged was invoked but the target damageable of this healthbar is null");
            return;
        }

        if (_target.gameObject == null)
        {
            Debug.LogError("OnHealthIndicationFractionChanged was invoked but the target gameobject of this healthbar is null");
            return;
        }

        // The static event fires for every monster, so damage to other monsters is ignored here.
        if (monsterGameObject != _target.gameObject)
        {
            return;
        }
        
        // Damage accumulates as a fraction of starting life, clamped to 0..1: 50 damage on 1000
        // starting life adds 0.05. Each hit also pushes the flush start back by
        // _healthIndicationFlushTimeout.
        _currentHealthIndicationFraction = Mathf.Clamp01(_currentHealthIndicationFraction + (deltaHealth / _target.StartingLife));
        _lastDamageTimeout = Time.time + _healthIndicationFlushTimeout;
    }

    private void TryFlushHealthIndication()
    {
        // Called every frame; a flush starts only once the time set by the last damage has passed.
        if (Time.time < _lastDamageTimeout)
        {
            return;
        }

        FlushHealthIndicationFraction();
    }

    private void TargetOnDied(Damageable damageable)
    {
        ClearEventListenersFromCurrentTarget();
        // The delay is one flush timeout plus one flush duration, the time a pending flush takes
        // to start and finish.
        StartCoroutine(DestroyDelayed());
    }

    private IEnumerator DestroyDelayed()
    {
        yield return new WaitForSeconds(_healthIndicationFlushTimeout + _healthIndicationFlushDuration);

        Destroy(gameObject);
    }

}
