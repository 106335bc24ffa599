/*
 * Shows server-driven promotional popups one at a time. ShowPopup validates the data, then shows
 * it at once or queues it if another popup is in use. Showing activates the object, fades in the
 * backdrop under the loading blocker, and downloads both images. It then places the buttons, sets
 * the button text (the store price for IAP), raises PromotionalPopupOpened and fades the content
 * in. Confirm and close clicks run Close, which either moves straight to the next queued popup
 * behind the same backdrop or fades everything out. Queued popups also resume when the meta screen
 * changes to the Lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.PromotionalPopup;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using MideRel.Utils;
using TMPro;
using Types;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// InternalInit reads the CanvasGroup that this attribute guarantees is present.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class PromotionalPopupManager : MonoSingleton<PromotionalPopupManager>
{
    #region Serialized Fields

    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Image _buttonImage;
    [SerializeField]
    private TextMeshProUGUI _buttonText;
    [SerializeField]
    private Image _closeButtonImage;
    [Tooltip("The time fade in/out will tween")]
    [Range(0, 2)]
    [SerializeField]
    private float _fadeTime = 0.5f;
    /// <summary>
    /// Each of the two image loads gets this timeout, and they run one after another, so the total
    /// wait can reach twice this value.
    /// </summary>
    [Tooltip("The time to wait before timing out on image load")]
    [Range(1, 20)]
    [SerializeField]
    private int _imageLoadTimeout = 5;
    /// <summary>
    /// Fades separately from the root CanvasGroup, so one queued popup can replace another while
    /// the backdrop stays visible.
    /// </summary>
    [Tooltip("The canvas group for the content")]
    [SerializeField]
    private CanvasGroup _contentCanvasGroup;

    #endregion

    #region Private Fields

    /// <summary>
    /// Holds requests that were already validated while another popup was shown. Close and
    /// OnChangeInMetaScreen take from it, and both check Count before doing so.
    /// </summary>
    private readonly Queue<PromotionalPopupData> _popupDataQueue = new Queue<PromotionalPopupData>();
    /// <summary>
    /// Non-null from Show until Close starts. TryShow uses it to choose between queuing and
    /// showing, and both click handlers ignore clicks while it is null.
    /// </summary>
    private PromotionalPopupData _displayedPopupData;
    private CanvasGroup _canvasGroup;

    public event Action<PromotionalPopupData> PromotionalPopupOpened;
    public event Action<PromotionalPopupData> PromotionalPopupClosed;
    public event Action<string> PromotionalPopupRequestFailed;
    public event Action Destroyed;
    /// <summary>
    /// Static, so listeners can subscribe before any instance exists.
    /// </summary>
    public static event Action Initialized;

    #endregion

    #region Unity Calls

    /// <summary>
    /// Deactivates the object after raising Initialized, so the popup stays hidden until Show
    /// activates it.
    /// </summary>
    protected override void InternalInit()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        ActionExtensions.SafeInvoke(Initialized, true);
        gameObject.SetActive(false);
    }

    void Start()
    {
        MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
    }

    /// <summary>
    /// The top bar may already be destroyed, so the handler is removed only if its instance still
    /// exists.
    /// </summary>
    protected override void InternalOnDestroy()
    {
        if (MonoSingleton<MetaTopBarUIManager>.instance)
        {
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }

        _popupDataQueue.Clear();
        _displayedPopupData = null;
        PromotionalPopupClosed = null;
        PromotionalPopupOpened = null;
        PromotionalPopupRequestFailed = null;
        // Destroyed is raised before its listeners are dropped, so subscribers hear it exactly
        // once.
        ActionExtensions.SafeInvoke(Destroyed, true);
        Destroyed = null;
    }

    private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
        // Any screen other than Lobby, or an empty queue, leaves the queue untouched.
        if (metaScreenType != MetaScreenType.Lobby || _popupDataQueue.Count == 0) return;
        ProceedWithPopupQueue();
    }

    #endregion

    #region Private Methods
    public void ShowPopup(PromotionalPopupData data)
    {
        // Null is logged and dropped here, so PromotionalPopupRequestFailed is not raised for it.
        if (data == null)
        {
            Debug.LogWarning("Attempted to show null popup data.");
            return;
        }
        TryShow(data);
    }

    private void TryShow(PromotionalPopupData data)
    {
        if (!ValidatePopupRequest(data)) return;
        if (_displayedPopupData != null)
        {
            _popupDataQueue.Enqueue(data);
        }
        else
        {
            Show(data);
        }
    }

    /// <summary>
    /// Runs the checks in order, and the first one that fails raises PromotionalPopupRequestFailed
    /// with its message and returns false. Both image URLs are always required. DirectIap needs
    /// IapData with an Id, every other type needs ButtonText, and ExternalRedirect also needs
    /// ExternalUrl. For example, an ExternalRedirect with text but an empty URL passes the first
    /// checks and fails at the last one.
    /// </summary>
    private bool ValidatePopupRequest(PromotionalPopupData data)
    {
        var errorMessage = string.Empty;

        if (data == null)
        {
            errorMessage = "PromotionalPopupData is null";
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            return false;
        }

        if (data.BackgroundImageUrl.IsNullOrEmpty() || data.ButtonImageUrl.IsNullOrEmpty())
        {
            errorMessage = "Popup button or background is null";
            Debug.LogError(errorMessage);
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            return false;
        }

        // DirectIap does not need ButtonText, because SetupPopupButtonText shows the store price
        // instead.
        if (data.Type == PromotionalPopupType.DirectIap)
        {
            if (data.IapData == null || String.IsNullOrEmpty(data.IapData.Id))
            {
                errorMessage = "Popup IAP type with invalid IAP parameters";
                Debug.LogError(errorMessage);
                ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
                return false;
            }
        }
        else if (data.ButtonText.IsNullOrEmpty())
        {
            errorMessage = "Invalid button text received";
            Debug.Log(errorMessage);
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            return false;
        }

        if (data.Type == PromotionalPopupType.ExternalRedirect && data.ExternalUrl.IsNullOrEmpty())
        {
            errorMessage = "External redirect with empty URL";
            Debug.LogError(errorMessage);
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            return false;
        }

        return true;
    }

    private void Show(PromotionalPopupData data)
    {
        // Set first, so any request arriving during loading is queued instead of starting a second
        // display.
        _displayedPopupData = data;
        // Keeps the content hidden so that only the backdrop fades in while the images load.
        _contentCanvasGroup.alpha = 0;
        gameObject.SetActive(true);
        // The loading coroutine starts one frame after the object is activated.
        PromiseUtils.WaitForEndOfFrame(1).Done(() => StartCoroutine(LoadPopup()));
    }

    private IEnumerator LoadPopup()
    {
        // First, fade in the background
        StartCoroutine(Fade(0,1, _fadeTime, _canvasGroup));
        
        // Show request loading blocker while loading promo content
        MonoSingleton<RequestLoadingBlocker>.instance.Show();
        
        // Load requested images
        Texture2D background = null;
        Texture2D button = null;
        yield return LoadImage(_displayedPopupData.BackgroundImageUrl, texture => background = texture);
        // The loads run one after the other; a failed load never calls its callback, so its
        // texture stays null.
        yield return LoadImage(_displayedPopupData.ButtonImageUrl, texture => button = texture);
        
        MonoSingleton<RequestLoadingBlocker>.instance.Close();
        
        // A null texture here means that load timed out or returned an error.
        if (background == null || button == null)
        {
            var errorMessage = "Promotional Popup failed loading assets";
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            StopPopupDisplay();
            yield break;
        }
        SetImageSprite(_buttonImage, button);
        SetImageSprite(_backgroundImage, background);
        _buttonImage.rectTransform.anchoredPosition = _displayedPopupData.ConfirmButtonPosition;
        _closeButtonImage.rectTransform.anchoredPosition = _displayedPopupData.CloseButtonPosition;
        SetupPopupButtonText();
        ActionExtensions.SafeInvoke(PromotionalPopupOpened, _displayedPopupData, true);
        yield return Fade(0, 1, _fadeTime, _contentCanvasGroup);
    }

    /// <summary>
    /// Stops this component's coroutines, then runs Close on JBMonoHelper.HelperGameObject, so the
    /// close itself is not among those stopped. It passes true, so a queued popup can still follow.
    /// </summary>
    private void StopPopupDisplay()
    {
        StopAllCoroutines();
        JBMonoHelper.HelperGameObject.StartCoroutine(Close(shouldProceedWithQueue: true));
    }

    /// <summary>
    /// The product is matched by IapData.ExternalCode, while the error message reports IapData.Id.
    /// On any IAP failure the display is stopped through StopPopupDisplay.
    /// </summary>
    private void SetupPopupButtonText()
    {
        if (_displayedPopupData.Type != PromotionalPopupType.DirectIap)
        {
            _buttonText.text = _displayedPopupData.ButtonText;
            return;
        }
        
        // Get price from store
        var errorMessage = string.Empty;
        if (!StoreManager.BillingManager.IsBillingInitialized)
        {
            errorMessage = "Tried to display IAP popup before IAP was initialized!";
            Debug.LogError(errorMessage);
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            StopPopupDisplay();
            return;
        }

        var product = StoreManager.BillingManager.AvailableProducts.FirstOrDefault(availableProduct => availableProduct != null && availableProduct.ProductId == _displayedPopupData.IapData.ExternalCode);
        if (product == null)
        {
            errorMessage = $"Tried to display IAP, but failed to find IAP product in billing manager: '{_displayedPopupData.IapData.Id}'";

            Debug.LogError(errorMessage);
            ActionExtensions.SafeInvoke(PromotionalPopupRequestFailed, errorMessage, true);
            StopPopupDisplay();
            return;
        }
        _buttonText.text = product.FormattedPrice;
    }

    /// <summary>
    /// Returns at once if the alpha is already at the target. Otherwise it tweens linearly from the
    /// given start value, not from the current alpha.
    /// </summary>
    private IEnumerator Fade(float from, float to, float time, CanvasGroup canvasGroup)
    {
        if (canvasGroup.alpha.Equals(to)) yield break;

        yield return FastTween.Tween(from, to, time, alpha =>
        {
            canvasGroup.alpha = alpha;
        }, TweenEases.EaseType.linear);
    }

    private static void SetImageSprite(Image image, Texture2D texture)
    {
        // The pivot sits at the centre of the texture, and SetNativeSize then sizes the image to
        // the texture's pixel size.
        image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width * 0.5f, texture.height * 0.5f));
        image.SetNativeSize();
    }

    /// <summary>
    /// Invokes the callback only after a successful download. With a null callback, nothing is
    /// downloaded.
    /// </summary>
    private IEnumerator LoadImage(string url, Action<Texture2D> callback)
    {
        if (callback != null)
        {
            Debug.LogFormat("Loading {0}", url);
            var www = new WWW(url);
            yield return WWWUtil.WaitForWww(www, _imageLoadTimeout);
            if (!www.isDone || !www.error.IsNullOrEmpty())
            {
                Debug.LogFormat("Failed to load popup image");
                yield break;
            }

            callback(www.textureNonReadable);
        }
    }
    
    #endregion

    #region Public Methods

    /// <summary>
    /// NoAction and ExternalRedirect close with the queue continuing. DirectIap and InGameRedirect
    /// close without continuing, which fades the whole popup out even when items are queued. An
    /// unknown type throws before Close starts.
    /// </summary>
    public void ConfirmClicked()
    {
        if (_displayedPopupData == null) return;
        var isLinkOut = false;
        
        switch (_displayedPopupData.Type)
        {
            case PromotionalPopupType.NoAction:
                isLinkOut = true;
                break;
            case PromotionalPopupType.DirectIap:
                HandleIapPromo();
                break;
            case PromotionalPopupType.InGameRedirect:
                HandleInGameRedirectPromo();
                break;
            case PromotionalPopupType.ExternalRedirect:
                Application.OpenURL(_displayedPopupData.ExternalUrl);
                isLinkOut = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        StartCoroutine(Close(shouldProceedWithQueue : isLinkOut));
    }

    private void HandleInGameRedirectPromo()
    {
        var triggeredByData = new TriggeredByData(TriggeredByType.PromotionalPopup, _displayedPopupData.Id);
        
        // The three store targets pass PromoPopupNavigationData to the Store screen. Settings
        // takes no action, but ConfirmClicked still closes the popup.
        switch (_displayedPopupData.RedirectionType)
        {
            case InGameRedirectionType.SpecialOffersStore:
            case InGameRedirectionType.GemsStore:
            case InGameRedirectionType.CoinStore:
                ScreenNavigationData screenNavigationData = new PromoPopupNavigationData(_displayedPopupData.RedirectionType);
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Store, triggeredByData, screenNavigationData);
                break;
            case InGameRedirectionType.Leaderboards:
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.LeaderBoard, triggeredByData);
                break;
            case InGameRedirectionType.MonsterArmory:
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Monstery, triggeredByData);
                break;
            case InGameRedirectionType.ArmyArmory:
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Armory, triggeredByData);
                break;
            case InGameRedirectionType.Settings:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void HandleIapPromo()
    {
        // Passes the popup's Id as the trigger source of the purchase.
        StoreManager.IapPurchase(_displayedPopupData.IapData.Id, TriggeredByType.PromotionalPopup, _displayedPopupData.Id);
    }

    public void CloseClicked()
    {
        if (_displayedPopupData == null) return;
        StartCoroutine(Close(true));
    }

    /// <summary>
    /// Raises PromotionalPopupClosed before clearing the displayed data, so listeners receive the
    /// popup that closed.
    /// </summary>
    private IEnumerator Close(bool shouldProceedWithQueue)
    {
        ActionExtensions.SafeInvoke(PromotionalPopupClosed, _displayedPopupData, true);
        _displayedPopupData = null;
        
        // Animate out
        shouldProceedWithQueue = shouldProceedWithQueue && _popupDataQueue.Count > 0;
        yield return Fade(1, 0, _fadeTime, !shouldProceedWithQueue ? _canvasGroup : _contentCanvasGroup);

        if (shouldProceedWithQueue)
        {
            ProceedWithPopupQueue();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void ProceedWithPopupQueue()
    {
        Show(_popupDataQueue.Dequeue());
    }

    #endregion
}
