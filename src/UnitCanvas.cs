/*
 * Shows a unit's health bar and name only when both requested and on screen. It combines a
 * visibility flag set by callers with an on-screen flag pushed by the follow component's
 * IsInScreen event.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[NoNeedToSkip]
public class UnitCanvas : MonoBehaviour
{
    // managed privately
    [SerializeField]
    private BaseHealthBar _basehealthBar;

    [SerializeField]
    private NameCanvas _nameCanvas;

    [SerializeField]
    private CanvasFollowWorldObject _canvasFollowWorldObject;

    private bool _shouldShow;
    private bool _isInScreen;

    // properties
    public BaseHealthBar HealthBar { get { return _basehealthBar; } }
    public NameCanvas NameCanvas { get { return _nameCanvas; } }
    public CanvasFollowWorldObject CanvasFollowWorldObject { get { return _canvasFollowWorldObject; } }

    public void SetFollowTarget(Transform target, BaseUnit baseUnit, Vector3 offset)
    {
        _canvasFollowWorldObject.Follow(target, baseUnit, offset);
    }    

    public void SetVisibility(bool show)
    {
        _shouldShow = show;
        // Reapplies the last known on-screen state so a visibility change takes effect
        // immediately.
        OnIsInScreen(_isInScreen);
    }

    // Unity Method
    // Use this for initialization
    public void Awake()
    {
        if (_canvasFollowWorldObject != null)
        {
            // Removing before adding keeps a single subscription even if Awake runs more than
            // once.
            _canvasFollowWorldObject.IsInScreen -= OnIsInScreen;
            _canvasFollowWorldObject.IsInScreen += OnIsInScreen;
        }

        // Starts hidden; _isInScreen stays false until the event first fires.
        SetVisibility(false);
    }
    
    private void OnIsInScreen(bool isOnScreen)
    {
        _isInScreen = isOnScreen;
        _basehealthBar.SetVisibility(isOnScreen && _shouldShow);
        _nameCanvas.SetVisibility(isOnScreen && _shouldShow);
    }

    private void OnDestroy()
    {
        if (_canvasFollowWorldObject != null)
        {
            _canvasFollowWorldObject.IsInScreen -= OnIsInScreen;
        }
    }
}
