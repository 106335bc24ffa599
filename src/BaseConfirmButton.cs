/*
 * Unity button base that forwards OnClicked calls to Clicked's subscribers.
 */
using UnityEngine;

public abstract class BaseConfirmButton : MonoBehaviour
{
    public event System.Action Clicked;

    public void OnClicked() =>
        Clicked.SafeInvoke(true);

    /// <summary>
    /// Destroying the component drops every subscribed handler.
    /// </summary>
    void OnDestroy() =>
        Clicked = null;
}
