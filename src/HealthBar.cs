/*
 * Single-segment health bar bound to one Damageable at a time. SetTarget detaches from the
 * previous target, subscribes to HealthChanged and optionally Died, and then syncs the fill at
 * once. Each health change sets the progress bar to current life over starting life, and a death
 * unsubscribes and destroys the bar's GameObject. Colour and visibility calls become no-ops when
 * the progress bar or container is missing.
 */
using UnityEngine;
using UnityEngine.UI;


public class HealthBar : BaseHealthBar
{        
    
    [SerializeField][Tooltip("True if this is the screen top own unit health bar")]
    private bool _isMainHealthBar;
    [SerializeField][Tooltip("The progress bar component of this health bar")]
    private ProgressBar _progressBar;
    [SerializeField]
    private GameObject _healthBarContainer;

    private Damageable _target;

    public override GameObject Container { get { return _healthBarContainer; } }
    public override bool IsMainHealthBar { get { return _isMainHealthBar; } set { _isMainHealthBar = value; } }

    #region MB

    protected override void Awake()
    {
        base.Awake();
        // Falls back to a ProgressBar on the container when none was assigned in the inspector.
        if (!_progressBar)
        {
            _progressBar = _healthBarContainer.GetComponent<ProgressBar>();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Detaches from the target so its events stop calling into a destroyed bar.
        ClearEventListenersFromCurrentTarget();
    }

    #endregion

    protected override void ClearEventListenersFromCurrentTarget()
    {
        if (_target == null)
        {
            return;
        }
        
        _target.Died -= TargetOnDied;
        _target.HealthChanged -= TargetOnHealthChanged;
    }

    private void TargetOnHealthChanged(Damageable damageable, float deltaHealth)
    {
        // The fill is a plain ratio, so 30 of 120 life gives 0.25; the delta argument is not used.
        _progressBar.Value = damageable.CurrentLife / _target.StartingLife;
    }

    private void TargetOnDied(Damageable damageable)
    {
        ClearEventListenersFromCurrentTarget();

        Destroy(gameObject);
    }

    public override void SetTarget(Damageable target, Transform followTarget, Vector3 uiOffset, bool destroyOnDeath = true, bool follow = false)
    {
        // Setting the same target again returns early, so listeners are never added twice.
        if (target == _target)
        {
            return;
        }
        ClearEventListenersFromCurrentTarget();

        // A null target leaves the bar detached and hides its whole GameObject.
        if (target == null)
        {
            _target = null;
            gameObject.SetActive(false);
            return;
        }
        _target = target;

        if (destroyOnDeath)
        {
            _target.Died += TargetOnDied;
        }
        _target.HealthChanged += TargetOnHealthChanged;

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

        // Syncs the fill right away instead of waiting for the first HealthChanged event.
        TargetOnHealthChanged(target, target.CurrentLife);
        gameObject.SetActive(true);
    }

    public override void SetColors(Color lightColor, Color darkColor)
    {
        if (_progressBar == null)
        {
            return;
        }

        _progressBar.FillImage.color = lightColor;
        _progressBar.BackgroundImage.color = darkColor;
    }

    public override void SetVisibility(bool show)
    {
        if (_healthBarContainer == null)
        {
            return;
        }
        
        // The container shows only when the caller asks and the inherited _shouldShowHealthBar
        // flag also allows it.
        _healthBarContainer.SetActive(show && _shouldShowHealthBar);
    }
}
