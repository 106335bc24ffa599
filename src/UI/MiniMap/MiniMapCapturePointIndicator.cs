using System;
using Assets.Scripts.UI.MiniMap;
using UnityEngine;

namespace UI.MiniMap
{
  /// <summary>
  /// Marks a capture point on the minimap and fades out, then destroys itself once the point is
  /// captured.
  /// </summary>
  public class MiniMapCapturePointIndicator : MiniMapBaseIndicator
  {
    // The target capture point of this mini map indicator
    private CapturePoint _capturePoint;

    #region setup functions

    /// <summary>
    /// Sets the indicator by setting the target capture point of it, the current size of the map and the active segment
    /// </summary>
    /// <param name="capturePoint"></param>
    /// <param name="miniMapSize"></param>
    /// <param name="activeSegmentRect"></param>
    public void Setup(CapturePoint capturePoint, Vector2 miniMapSize, Rect activeSegmentRect)
    {
      _capturePoint = capturePoint;
      // Subscribing happens before Show, so a capture during the fade-in still triggers Hide,
      // which stops the fade-in.
      _capturePoint.Captured += OnPointCaptured;
      FollowTarget = capturePoint.transform;
      MiniMapSize = miniMapSize;
      ActiveSegmentRect = activeSegmentRect;

      //position and show it
      PositionIndicator(ConvertWorldPositionToMiniMapPosition(FollowTarget.position));
      Show();
    }

    /// <summary>
    /// Called when the point was captured
    /// </summary>
    private void OnPointCaptured(CapturePoint capturePoint)
    {
      //hide the indicator and do the cleanup
      Hide(Cleanup);
    }

    #endregion

    #region Functions

    /// <summary>
    /// Shows the indicator in the map and plays the fade-in animation, plus invokes the given callback if the animation wasn't interrupted
    /// </summary>
    /// <param name="callback"></param>
    public override void Show(Action callback = null)
    {
      gameObject.SetActive(true);
      StopAllCoroutines();
      StartCoroutine(FadeIn(callback));
    }

    /// <summary>
    /// Hides the indicator from the map and plays the fade-out animation, plus invokes the given callback if the animation wasn't interrupted
    /// </summary>
    /// <param name="callback"></param>
    public override void Hide(Action callback = null)
    {
      // The stopped fade-in's callback is dropped; only Cleanup runs, after the fade-out
      // completes.
      StopAllCoroutines();
      StartCoroutine(FadeOut(callback));
    }

    /// <summary>
    /// Unsubscribes from events
    /// </summary>
    protected override void ClearEventListeners()
    {
      // This is null before Setup and after Cleanup, so the second call from OnDestroy returns
      // without unsubscribing again.
      if (_capturePoint == null)
      {
        return;
      }
      _capturePoint.Captured -= OnPointCaptured;
    }

    /// <summary>
    /// Does the clean up of the indicator
    /// </summary>
    protected override void Cleanup()
    {
      ClearEventListeners();
      _capturePoint = null;
      // Listeners are notified while the indicator is still alive; the Destroy that follows is
      // deferred to the end of the frame.
      OnDestroyed();
      Destroy(gameObject);
    }

    #endregion
  }
}
