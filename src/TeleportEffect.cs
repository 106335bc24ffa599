using System.Collections;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds and initiates The effect applied over the screen when the player is teleported (when a trap is teleporting him)
/// </summary>
public class TeleportEffect : MonoSingleton<TeleportEffect>
{
    #region Inspector fields

    [Tooltip("Duration in seconds of the teleport effect")]
    [SerializeField] private float _duration = 1f;

    #endregion

    #region Methods

    /// <summary>
    /// Activates the animation
    /// </summary>
    public void Activate()
    {
        StartCoroutine(Animate());
    }

    /// <summary>
    /// Coroutine for animating the teleport effect
    /// </summary>
    /// <returns></returns>
    private IEnumerator Animate()
    {
        Image image = GetComponent<Image>();
        
        // Fades the image from opaque to transparent over _duration. Calling Activate again while
        // a fade is running starts a second, overlapping coroutine.
        yield return FastTween.FadeUiImage(image, 1f, 0f, _duration, EaseType.linear);
    }

    #endregion

    protected override void InternalInit()
    {
        
    }

    protected override void InternalOnDestroy()
    {
        
    }
}
