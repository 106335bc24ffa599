using System;
using System.Collections;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MiniMap
{
  /// <summary>
  /// Shared base for minimap markers: converts world positions to minimap coordinates and runs the
  /// fade and pulse animations. Subclasses decide when to show, hide and clean up.
  /// </summary>
  public abstract class MiniMapBaseIndicator : MonoBehaviour, IResource<MiniMapUnitType>
  {
    [Tooltip("The duration of the fade-in/out animation")]
    [Range(0, 1)]
    [SerializeField]
    private float _fadeAnimationDuration = 0.5f;

    [Tooltip("The image component of this base indicator")]
    [SerializeField]
    private Image _image;

    [Tooltip("The type of this base indicator")]
    [SerializeField]
    private MiniMapUnitType _type;

    /// <summary>
    /// The rect transform of the mini map indicator 
    /// </summary>
    protected RectTransform RectTransform;

    /// <summary>
    /// The current mini map size of this indicator in the parent container
    /// </summary>
    protected Vector2 MiniMapSize;

    /// <summary>
    /// The mini map active segment rect
    /// </summary>
    protected Rect ActiveSegmentRect;

    /// <summary>
    /// The target game object to follow if this indicator is a following one
    /// </summary>
    protected Transform FollowTarget;

    /// <summary>
    /// The type of this mini map indicator
    /// </summary>
    public MiniMapUnitType Type => _type;

    /// <summary>
    /// The mini map indicator's image component
    /// </summary>
    protected Image Image => _image;

    public event Action<MiniMapBaseIndicator> Destroyed;

    #region lifecycle functions

    protected virtual void Awake()
    {
      RectTransform = GetComponent<RectTransform>();
      // Indicators start hidden; Show activates them, so the fade-in always begins from an
      // inactive object.
      gameObject.SetActive(false);
    }

    protected virtual void OnDestroy()
    {
      // Unsubscribing here covers destruction that does not go through Cleanup, such as a scene
      // unload, so a dead indicator no longer receives events.
      ClearEventListeners();
    }

    #endregion

    #region abstract functions

    /// <summary>
    /// Shows the indicator in the map and plays the fade-in animation, plus invokes the given callback if the animation wasn't interrupted
    /// </summary>
    /// <param name="callback"></param>
    public abstract void Show(Action callback = null);

    /// <summary>
    /// Hides the indicator from the map and plays the fade-out animation, plus invokes the given callback if the animation wasn't interrupted
    /// </summary>
    /// <param name="callback"></param>
    public abstract void Hide(Action callback = null);

    /// <summary>
    /// Unsubscribes from events
    /// </summary>
    protected abstract void ClearEventListeners();

    /// <summary>
    /// Does the clean up of the indicator
    /// </summary>
    protected abstract void Cleanup();

    #endregion

    /// <summary>
    /// Updates the current size of the mini map container and camera active segment rect
    /// This function is called by <cref="MiniMapContainer.SetupIndicators"/>
    /// </summary>
    /// <param name="miniMapSize"></param>
    /// <param name="activeSegmentRect"></param>
    public virtual void UpdateActiveSegmentMapData(Vector2 miniMapSize, Rect activeSegmentRect)
    {
      ActiveSegmentRect = activeSegmentRect;
      MiniMapSize = miniMapSize;
    }

    /// <summary>
    /// Sets the follow of the mini map indicator by the given target
    /// </summary>
    /// <param name="followTarget"></param>
    public virtual void OverrideFollowTarget(Transform followTarget)
    {
      FollowTarget = followTarget;
    }

    /// <summary>
    /// Invokes the destroy event etc.
    /// </summary>
    protected virtual void OnDestroyed()
    {
      // Listeners are cleared after the single invoke, so Destroyed fires at most once and drops
      // its references to subscribers.
      Destroyed.SafeInvoke(this);
      Destroyed = null;
    }

    /// <summary>
    /// Moves the indicator RectTransform by the given mini map position
    /// </summary>
    /// <param name="position"></param>
    protected virtual void PositionIndicator(Vector2 position)
    {
      RectTransform.anchoredPosition = position;
    }

    /// <summary>
    /// Converts the given Vector3 world position to a Vector2. The returned postion is relative to the mini map's size
    /// that is current displayed on screen
    /// </summary>
    /// <param name="worldPosition"></param>
    /// <returns></returns>
    protected virtual Vector2 ConvertWorldPositionToMiniMapPosition(Vector3 worldPosition)
    {
      //first find the normalized position of the target
      var normalizedX = Mathf.InverseLerp(ActiveSegmentRect.xMin, ActiveSegmentRect.xMax, worldPosition.x);
      // World z maps to minimap y because the map views the ground plane from above. InverseLerp
      // clamps to 0..1, so targets outside the active segment stick to the map edge. Example: with
      // xMin 0, xMax 200 and world x 50, the result is 0.25.
      var normalizedY = Mathf.InverseLerp(ActiveSegmentRect.yMin, ActiveSegmentRect.yMax, worldPosition.z);

      //use the normalized position of the target and then apply it the mini map's size (since its pivot is at 0.5/0.5)
      var posX = normalizedX * MiniMapSize.x;
      // Example: normalized 0.25 on a minimap 400 wide gives 100.
      var posY = normalizedY * MiniMapSize.y;

      //return the converted position
      return new Vector2(posX, posY);
    }

    #region animations

    /// <summary>
    /// Plays a fade-in animation on the indicator's image
    /// </summary>
    /// <param name="callback"></param>
    protected IEnumerator FadeIn(Action callback = null)
    {
      // Alpha always starts at 0, so an interrupted fade-out that is followed by a Show jumps to
      // transparent before fading in.
      yield return FastTween.FadeUiImage(_image, 0, 1, _fadeAnimationDuration, TweenEases.EaseType.linear, callback);
    }

    /// <summary>
    /// Plays a fade-out animation on the indicator's image
    /// </summary>
    /// <param name="callback"></param>
    protected IEnumerator FadeOut(Action callback = null)
    {
      // Alpha always starts at 1, whatever the current alpha is.
      yield return FastTween.FadeUiImage(_image, 1, 0, _fadeAnimationDuration, TweenEases.EaseType.linear, callback);
    }

    /// <summary>
    /// Converts the indicator into a short pulse animation
    /// </summary>
    /// <param name="pulseIterations">The number of pulses</param>
    public void Pulse(int pulseIterations = 5)
    {
      // This coroutine is on the same MonoBehaviour, so a later Show or Hide calls
      // StopAllCoroutines and cuts the pulse short. The scale can then stay between 1 and maxSize.
      StartCoroutine(PulseTween(pulseIterations));
    }

    /// <summary>
    /// Each iteration grows the scale and then shrinks it, each half taking tweenDuration / 2. With
    /// the defaults, 5 pulses of 0.72 s last 3.6 s and peak at 1.5x. Zero or a negative count does
    /// nothing.
    /// </summary>
    private IEnumerator PulseTween(int pulseIterations, float tweenDuration = 0.72f, float maxSize = 1.5f)
    {
      while (pulseIterations > 0)
      {
        //Increase the scale from 1f to maxSize over the tween duration
        yield return FastTween.Tween(1f, maxSize, tweenDuration / 2, scale =>
        {
          RectTransform.localScale = Vector3Util.One * scale;
        }, TweenEases.EaseType.linear);

        //Decrease the scale from maxSize to 1f over the tween duration
        yield return FastTween.Tween(maxSize, 1f, tweenDuration / 2, scale =>
        {
          RectTransform.localScale = Vector3Util.One * scale;
        }, TweenEases.EaseType.linear);

        pulseIterations--;
      }
    }

    #endregion
  }
}
