/*
 * Keeps a UI element positioned over a world-space target every frame and reports when it moves on
 * or off screen. Follow stores the target, an optional screen-space offset and, in one overload, a
 * BaseUnit. LateUpdate then projects the target to screen coordinates and checks visibility,
 * raising IsInScreen only when that state changes. Subclasses can override GetFollowPosition and
 * SetVisibility.
 */
using System;
using UnityEngine;

public class CanvasFollowWorldObject : MonoBehaviour
{

    /// <summary>
    /// Holds the previous visibility result; each new result is compared with it so IsInScreen
    /// fires only on transitions.
    /// </summary>
    private bool               _lastOnScreenState;
    private Transform           _transform;
    private Camera              _camera;

    protected CanvasGroup       CanvasGroup             { get; private set; }
    protected Transform         TargetTransform         { get; private set; }
    protected Vector3           ScreenBoundsOffset      { get; private set; }
    protected BaseUnit          BaseUnit                { get; private set; }

    public event Action<bool> IsInScreen;

    protected virtual void Awake()
    {
        CanvasGroup = GetComponent<CanvasGroup>();
        _transform = transform;
        _camera = Camera.main;

        // The first-time flag makes IsInScreen fire with the initial state even when it equals the
        // default false.
        HandleUiCulling(true);
    }

    protected virtual Vector3 GetFollowPosition()
    {
        var worldPosition = TargetTransform.position;
        // WorldToScreenPoint gives pixel coordinates with z as the distance from the camera, and
        // the offset is added in those same screen units.
        Vector3 screenPosition = _camera.WorldToScreenPoint(worldPosition) + ScreenBoundsOffset;
        return screenPosition;
    }

    protected virtual void SetVisibility(bool isVisible)
    {
        if (CanvasGroup == null)
        {
            return;
        }

        CanvasGroup.alpha = isVisible ? 1.0f : 0.0f;
    }

    public void Follow(Transform transform, Vector3 screenBoundsOffset = default(Vector3))
    {
        TargetTransform = transform;
        ScreenBoundsOffset = screenBoundsOffset;
    }

    public void Follow(Transform transform, BaseUnit baseUnit, Vector3 screenBoundsOffset = default(Vector3))
    {
        BaseUnit = baseUnit;
        TargetTransform = transform;
        ScreenBoundsOffset = screenBoundsOffset;
    }

    private void LateUpdate()
    {
        // Until Follow supplies a target, the element neither moves nor reports visibility.
        if (TargetTransform == null)
        {
            return;
        }
        FollowTarget();
        HandleUiCulling();
    }

    private void FollowTarget()
    {
        _transform.position = GetFollowPosition();
    }

    private void HandleUiCulling(bool isFirstTime = false)
    {
        bool isOnScreen = UiUtil.IsScreenPointOnScreen(_transform.position);

        if (isOnScreen == _lastOnScreenState && !isFirstTime)
        {
            return;
        }

        IsInScreen.SafeInvoke(isOnScreen);

        _lastOnScreenState = isOnScreen;
    }
}
