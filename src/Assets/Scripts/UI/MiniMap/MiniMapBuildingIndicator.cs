using System;
using UnityEngine;

namespace Assets.Scripts.UI.MiniMap
{
  /// <summary>
  /// Marks a building on the minimap and fades out, then destroys itself when the building dies.
  /// </summary>
  public class MiniMapBuildingIndicator : MiniMapBaseIndicator
  {
    /// <summary>
    /// The target building of this mini map indicator
    /// </summary>
    private Building _building;

    #region setup functions

    /// <summary>
    /// Sets the indicator by setting the target building of it, the current size of the map and the active segment
    /// </summary>
    /// <param name="building"></param>
    /// <param name="miniMapSize"></param>
    /// <param name="activeSegmentRect"></param>
    public void Setup(Building building, Vector2 miniMapSize, Rect activeSegmentRect)
    {
      _building = building;
      // The building's position is read once at setup; nothing in this class moves the marker
      // afterwards.
      FollowTarget = building.transform;
      MiniMapSize = miniMapSize;
      ActiveSegmentRect = activeSegmentRect;

      //subscribe to the died event to cleanup, etc
      _building.Damageable.Died += OnBuildingDied;

      //finally position and show it
      PositionIndicator(ConvertWorldPositionToMiniMapPosition(FollowTarget.position));
      // Show runs after positioning, so the marker is never visible at the wrong place.
      Show();
    }

    /// <summary>
    /// The callback that is called when the building dies
    /// </summary>
    private void OnBuildingDied(Damageable damageable)
    {
      //hide the indicator and do the clean up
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
      // Stopping first keeps a pending fade from finishing and running its callback once a new
      // fade starts.
      StopAllCoroutines();
      StartCoroutine(FadeIn(callback));
    }

    /// <summary>
    /// Hides the indicator from the map and plays the fade-out animation, plus invokes the given callback if the animation wasn't interrupted
    /// </summary>
    /// <param name="callback"></param>
    public override void Hide(Action callback = null)
    {
      // Stopping the fade-in drops its callback; only the fade-out's callback, Cleanup on death,
      // will run.
      StopAllCoroutines();
      StartCoroutine(FadeOut(callback));
    }

    /// <summary>
    /// Unsubscribes from events
    /// </summary>
    protected override void ClearEventListeners()
    {
      // The building or its Damageable may already be destroyed, or Setup may never have run.
      if (_building == null || _building.Damageable == null)
      {
        return;
      }
      _building.Damageable.Died -= OnBuildingDied;
    }

    /// <summary>
    /// Does the clean up of the indicator
    /// </summary>
    protected override void Cleanup()
    {
      ClearEventListeners();
      _building = null;
      // Listeners are notified before the object is destroyed, while it is still valid.
      OnDestroyed();
      Destroy(gameObject);
    }

    #endregion
  }
}
