/*
 * Fades a full-screen blocker in and out around meta server requests. A request sent while
 * SceneUtil.IsSceneLoaded(1) is true starts a delayed show. Any response or error calls Close,
 * which cancels pending shows and fades the blocker out. Show and Close are also called directly,
 * as by the promotional popup during image loads.
 */
using System.Collections;
using Assets.Scripts.Utils;
using MideRel.ServerComms.EventArguments;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class RequestLoadingBlocker : MonoSingleton<RequestLoadingBlocker>
{
    #region Serialized Fields

    [SerializeField]
    private GameObject _blocker;

    #endregion

    #region Private Fields

    private CanvasGroup _canvasGroup;

    [Range(0, 5)]
    [Tooltip("The time to wait on a request before showing the loader")]
    [SerializeField]
    private float _requestTimeToShowLoader = 2f;

    [Range(0.1f, 1)]
    [Tooltip("The time to fade in/out the loader")]
    [SerializeField]
    private float _fadeTime = 0.5f;

    #endregion

    #region Unity Calls

    protected override void InternalInit()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _blocker.SetActive(false);
        // Subscribes to the static server events here and unsubscribes in InternalOnDestroy.
        MetaServerCommunicator.SendRequest += OnSendRequest;
        MetaServerCommunicator.Error += OnError;
        MetaServerCommunicator.ReceivedResponse += OnReceivedResponse;
    }

    protected override void InternalOnDestroy()
    {
        MetaServerCommunicator.SendRequest -= OnSendRequest;
        MetaServerCommunicator.Error -= OnError;
        MetaServerCommunicator.ReceivedResponse -= OnReceivedResponse;
    }

    private void OnReceivedResponse(ServerResponse serverResponse)
    {
        Close();
    }

    #endregion

    #region Private Methods

    public void Close()
    {
        // Cancels pending delayed shows and running fade-ins, so a response that arrives within
        // _requestTimeToShowLoader never shows the blocker.
        StopAllCoroutines();
        StartCoroutine(InternalClose());
    }

    private void OnError(ServerResponse serverResponse)
    {
        Close();
    }

    private IEnumerator InternalClose()
    {
        // Skips the fade if the blocker is already transparent.
        if (_canvasGroup.alpha > 0)
        {
            yield return FastTween.Tween(_canvasGroup.alpha,0,_fadeTime, (alpha) =>
            {
                _canvasGroup.alpha = alpha;
            }, TweenEases.EaseType.linear);
        }
        _blocker.SetActive(false);
        // Also cancels any show that started during the fade-out.
        StopAllCoroutines();
    }

    private void OnSendRequest(ServerRequestEventArgs serverRequestEventArgs)
    {
        if(!SceneUtil.IsSceneLoaded(1)) return;
        // Each request starts its own delayed show.
        StartCoroutine(DelayedShowLoader());
    }

    private IEnumerator DelayedShowLoader()
    {
        yield return new WaitForSeconds(_requestTimeToShowLoader);
        yield return InternalShow();
    }

    public void Show()
    {
        StartCoroutine(InternalShow());
    }

    /// <summary>
    /// Always tweens from 0, whatever the current alpha is.
    /// </summary>
    private IEnumerator InternalShow()
    {
        _blocker.SetActive(true);
        yield return FastTween.Tween (0, 1, _fadeTime, (alpha) =>
        {
            _canvasGroup.alpha = alpha;
        }, TweenEases.EaseType.linear);
    }

    #endregion
}
