using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Spectating;
using Assets.Scripts.Utils;
using UnityEngine;

public class MonsterCanvasFollowWorldObject : CanvasFollowWorldObject
{
    /// <summary>
    ///     <para>
    ///         This defines the CanvasFollowMode, which defines whether the component
    ///         should follow it's world position when the target is positioned out of view
    ///         or whether it should hide it altogether
    ///         It's configurable per monster type in the inspector
    ///     </para>
    /// </summary>
    private enum CanvasFollowMode
    {
        Normal = 0,
        Offscreen = 1
    }
    [SerializeField]
    [Tooltip("Canvas Follow Mode - determines whether we should follow the target transform when it's not in screen space")]
    private CanvasFollowMode _canvasFollowMode;
    private bool _shouldFollowTargetWhenOffScreen;
    [SerializeField]
    [Range(0.0f, 150.0f)]
    private float _yOffset = 60f;
    [SerializeField]
    [Range(0.0f, 300.0f)]
    private float _xOffset = 210f;

    protected override void Awake()
    {
        base.Awake();
        // Offscreen mode starts with edge clamping on; spectating later switches it off and back
        // on.
        _shouldFollowTargetWhenOffScreen = _canvasFollowMode == CanvasFollowMode.Offscreen;
        SetVisibility(true);

        SpectatingManager.StartSpectating += OnStartSpectating;
        SpectatingManager.StopSpectating += OnStopSpectating;
    }

    private void OnDestroy()
    {
        SpectatingManager.StartSpectating -= OnStartSpectating;
        SpectatingManager.StopSpectating -= OnStopSpectating;
    }

    private void OnStartSpectating(GameObject spectatedGameObject)
    {
        // Normal mode never clamps to the screen edge, so spectating changes nothing for it.
        if(_canvasFollowMode == CanvasFollowMode.Normal)
        {
            return;
        }

        SetVisibility(true);
        _shouldFollowTargetWhenOffScreen = false;
    }

    private void OnStopSpectating()
    {
        if(_canvasFollowMode == CanvasFollowMode.Normal)
        {
            return;
        }

        SetVisibility(true);
        _shouldFollowTargetWhenOffScreen = true;
    }

    protected override Vector3 GetFollowPosition()
    {
        var worldPosition = TargetTransform.position;

        // Calculate the position we should follow
        var followPosition = Camera.main.WorldToScreenPoint(worldPosition) + ScreenBoundsOffset;

        // Check if we should disable visibility when the target transform is not in screen space
        if(!_shouldFollowTargetWhenOffScreen ||
            PlayerControllerClient.Me &&
            PlayerControllerClient.Me.Unit &&
            PlayerControllerClient.Me.Unit.Type.IsUnitTypeMonster())
        {
            SetVisibility(true);
            return followPosition;
        }

        // Put the UI element on the border of the screen
        followPosition.x = Mathf.Clamp(followPosition.x, _xOffset, Screen.width - _xOffset);
        followPosition.y = Mathf.Clamp(followPosition.y, _yOffset, Screen.height - _yOffset);

        // Show it only when the monster is close to the center of the screen.
        var show = CameraManager.instance.IsMonsterInRange(BaseUnit as BaseMonster);
        SetVisibility(show);

        return followPosition;
    }
}
