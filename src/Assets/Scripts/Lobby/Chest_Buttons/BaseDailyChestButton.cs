/*
 * Drives a lobby button for a daily chest whose data type is supplied by a subclass. Setup stores
 * the chest data and lets the subclass copy its counters through InternalSetup. It then picks one
 * of three states: claimable, counting down, or needing more progress. Each state change sets the
 * button, texts and visuals and then calls PostButtonStateChanged, which subclasses extend. When a
 * countdown ends, the button turns available and asks the server to reprocess chests; the reply
 * reaches the subclass, which passes valid data back into Setup.
 */
using System;
using System.Collections;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    /// <summary>
    /// Subclasses supply the availability rule, the claim request and the reprocess handler. The
    /// Button component is required because every state writes its interactable flag.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public abstract class BaseDailyChestButton<TChestData> : MonoBehaviour where TChestData : BaseChestData
    {
        /// <summary>
        /// Message texts: the pending text is the countdown prefix, the available text is used when
        /// claimable, and the not-available text is used when more progress is needed.
        /// </summary>
        [TextArea]
        [SerializeField]
        private string _chestPendingText;

        [SerializeField]
        [TextArea]
        private string _chestAvailableText;

        [TextArea]
        [SerializeField]
        private string _chestNotAvailableText;

        [SerializeField]
        [Tooltip("The text component where the call to action messages are placed")]
        protected Text _buttonText;

        /// <summary>
        /// Optional. When it is left unassigned, the countdown goes into the button text after the
        /// pending text, and SetTextsVisibility leaves every text as it is.
        /// </summary>
        [Tooltip("The text component where the chest cooldown timer is placed")]
        [SerializeField]
        protected Text _timerText;

        [SerializeField]
        [Tooltip("The text component displaying the chest cooldown timer text prefix")]
        protected Text _timerPrefixText;

        [SerializeField]
        [Tooltip("The outline component for call to action animation")]
        private Outline _outline;

        [Header("Background Sprite")]
        [SerializeField]
        [Space]
        [Tooltip("Image for the chest")]
        protected Image _backgroundImage;

        [SerializeField]
        [Tooltip("The color property of the sprite when the chest is available")]
        protected Sprite _chestAvailableBackgroundSprite;

        [Tooltip("The color property of the sprite when the chest is available")]
        [SerializeField]
        protected Sprite _chestUnvailableBackgroundSprite;

        [Tooltip("The color property of the sprite when the chest is available")]
        [SerializeField]
        protected Color _chestAvailableColor = Color.white;

        [Tooltip("The color property of the sprite when the chest is available")]
        [SerializeField]
        protected Color _chestUnavailableColor = new Color(0.25f, 0.25f, 0.4f, 1.0f);

        [Tooltip("Image for the chest")]
        [SerializeField]
        [Header("Chest Sprite")]
        [Space]
        protected Image ChestImage;

        /// <summary>
        /// End points of the outline pulse: fully transparent white and 30% opaque white.
        /// </summary>
        private readonly Color _whiteTransparent = new Color(1, 1, 1, 0);
        private readonly Color _whiteThirdTransparent = new Color(1, 1, 1, 0.3f);
        private Coroutine _animateCallToActionCoroutine;

        protected BaseDailyChestButton()
        {
        }

        /// <summary>
        /// Static in a generic class, so there is one flag per closed chest data type. It blocks
        /// repeat claims from every button of the same chest type while a request is out, but
        /// buttons of different chest types do not share it.
        /// </summary>
        protected static bool IsAwaitingResponse { get; set; }

        protected Button Button { get; private set; }

        protected int TimeUntilNextChest { get; private set; }

        protected DailyChestStateType DailyChestStateType { get; private set; }

        protected Timer Timer { get; private set; }

        protected TChestData BaseChestData { get; private set; }

        protected Text ButtonText { get { return _buttonText; } }

        protected Text TimerText { get { return _timerText; } }

        protected Text TimerPrefixText { get { return _timerPrefixText; } }

        /// <summary>
        /// True only while counting down: the stored state must be TimerRefresh, a timer must
        /// exist, and that timer must not report finished.
        /// </summary>
        protected virtual bool IsTimerRunning { get { return DailyChestStateType == DailyChestStateType.TimerRefresh && Timer != null && !Timer.Finished; } }

        protected abstract bool IsAvailableForClaim { get; }

        private void Awake()
        {
            // Awake runs before Start, so the Button is cached before the subclasses' Start calls
            // Setup, whose state setters write Button.interactable.
            Button = GetComponent<Button>();
        }

        private void OnDestroy()
        {
            if (Timer != null)
                Timer.Dispose();

            InternalOnDestroy();
        }

        private void OnEnable()
        {
            // Reapplies the outline pulse each time the object is enabled, because Setup only
            // starts it while the object is active.
            SetCallToActionVisible(IsAvailableForClaim);
        }

        public void SetVisibility(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public void Setup(TChestData baseChestData)
        {
            // Null data is logged and ignored, so the button keeps whatever state it had.
            if (baseChestData == null)
            {
                Debug.LogError("Base chest data null, BaseDailyChestButton");
                return;
            }
            
            // The old countdown is dropped first, so IsTimerRunning reads false until a new timer
            // is made.
            if (Timer != null)
            {
                Timer.Dispose();
                Timer = null;
            }

            BaseChestData = baseChestData;
            TimeUntilNextChest = baseChestData.NextChest;
            // Subclasses must store their counters here, because IsAvailableForClaim is read right
            // after.
            InternalSetup(BaseChestData);

            // Unity cannot start a coroutine on an inactive object; OnEnable covers that case
            // later.
            if (gameObject.activeInHierarchy)
            {
                SetCallToActionVisible(IsAvailableForClaim);
            }

            // Claimable takes priority over a countdown. With free chests, one chest and NextChest
            // 3600 shows Available, zero chests and 3600 counts down, and zero and 0 needs more
            // points.
            if (IsAvailableForClaim)
            {
                SetChestButtonState(DailyChestStateType.Available);
            }
            else if (TimeUntilNextChest > 0)
            {
                SetChestButtonState(DailyChestStateType.TimerRefresh, TimeUntilNextChest);
            }
            else
            {
                SetChestButtonState(DailyChestStateType.NeedMorePoints);
            }
        }

        private void SetChestButtonState(DailyChestStateType dailyChestStateType, int timeUntilNextDailyChest = 0)
        {
            DailyChestStateType = dailyChestStateType;

            switch (dailyChestStateType)
            {
                case DailyChestStateType.Available:
                    SetAvailableState();
                    break;
                case DailyChestStateType.NeedMorePoints:
                    SetNeedMorePointsState();
                    break;
                case DailyChestStateType.TimerRefresh:
                    SetTimerRefreshState(timeUntilNextDailyChest);
                    break;
                default:
                    // Any value outside the three handled states throws before
                    // PostButtonStateChanged runs.
                    throw new ArgumentOutOfRangeException("dailyChestStateType", dailyChestStateType, null);
            }

            // Runs after the state is stored, so overrides read the new DailyChestStateType.
            PostButtonStateChanged();
        }

        protected virtual void SetAvailableState()
        {
            Button.interactable = true;
            _buttonText.text = _chestAvailableText;
            SetTextsVisibility(false);
        }

        protected virtual void SetNeedMorePointsState()
        {
            Button.interactable = false;
            _buttonText.text = _chestNotAvailableText;
            SetTextsVisibility(false);
        }

        protected virtual void SetTimerRefreshState(int timeUntilNextDailyChest)
        {
            Button.interactable = false;
            TimeUntilNextChest = timeUntilNextDailyChest;
            // Setup disposes any earlier Timer before this runs; OnTimerTick ignores ticks
            // unless the state is still TimerRefresh.
            Timer = new Timer(TimeUntilNextChest, OnTimerTick, true, OnTimerCompleted);
            SetTextsVisibility(true);
        }

        protected void SetTextsVisibility(bool timerOn)
        {
            // Without a timer text, the button text stays visible and carries the countdown
            // instead.
            if (_timerText == null) return;

            _buttonText.enabled = !timerOn;
            _timerPrefixText.enabled = timerOn;
            _timerText.enabled = timerOn;
        }

        private void OnTimerTick(int remainingTime)
        {
            if (!IsTimerRunning)
                return;

            // remainingTime is taken as seconds and turned into letter-formatted text.
            string formattedTime = TimeSpanUtil.GetLetterFormattedTime(TimeSpanUtil.AsTimeSpanFromSeconds(remainingTime));

            // Special case
            if (_timerText != null)
            {
                _timerPrefixText.text = _chestPendingText;
                _timerText.text = formattedTime;
                return;
            }

            // Single-text mode: the pending text and the time are joined by one space in the
            // button text.
            string result = string.Format("{0} {1}", _chestPendingText, formattedTime);
            _buttonText.text = result;
        }

        private void OnTimerCompleted()
        {
            // Cleared before the state change, so IsTimerRunning is false when the visuals update.
            Timer = null;
            // The button shows as claimable at once. The server reply reaches the subclass's
            // OnReprocessChests, which can call Setup with fresh data.
            SetChestButtonState(DailyChestStateType.Available);
            MetaServerWrapper.ReprocessChests(OnReprocessChests);
        }

        private void SetCallToActionVisible(bool isVisible)
        {
            // Without an outline nothing is animated and only an error is logged.
            if (_outline == null)
            {
                Debug.LogErrorFormat("Missing reference to 'outline' on {0}", GetType());
                return;
            }

            if (!isVisible)
            {
                if (_animateCallToActionCoroutine != null)
                {
                    StopCoroutine(_animateCallToActionCoroutine);
                }

                _outline.enabled = false;
                return;
            }

            _outline.enabled = true;
            // The handle is kept so a later hide can stop this loop.
            _animateCallToActionCoroutine = StartCoroutine(AnimateCallToAction());
        }

        private IEnumerator AnimateCallToAction()
        {
            // Loops until stopped, awaiting a fade of the outline from transparent to 30% white
            // and then a fade back.
            while (true)
            {
                // the gameobject is hidden in battle scene while this coroutine is running.
                // this caused tween invocations that have already started to continue to
                // the start target value, and not stopping at a mid-step value (effectcolor...)
                // to prevent this, we check for this here - and yield. This might introduce issues
                // down the road as this is not a perfect solution.
                if (gameObject.activeInHierarchy)
                {
                    yield return FastTween.Tween(
                        _whiteTransparent, _whiteThirdTransparent,
                        1.0f,
                        color => { _outline.effectColor = color; },
                        TweenEases.EaseType.easeInOutSine);

                    yield return FastTween.Tween(
                        _whiteThirdTransparent, _whiteTransparent,
                        1.0f,
                        color => { _outline.effectColor = color; },
                        TweenEases.EaseType.easeInOutSine);
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// Called by Setup before availability is read; implementations store their own counters
        /// from the data.
        /// </summary>
        protected abstract void InternalSetup(TChestData chestData);

        /// <summary>
        /// Reached after every state change through PostButtonStateChanged.
        /// </summary>
        protected virtual void UpdateVisuals()
        {
            UpdateChestsImages();
            UpdateBackgroundSprite();
        }

        protected virtual void UpdateChestsImages()
        {
            // Colour and sprite follow IsAvailableForClaim, not the stored state type.
            ChestImage.color = !IsAvailableForClaim ? _chestUnavailableColor : _chestAvailableColor;
        }

        private void UpdateBackgroundSprite()
        {
            _backgroundImage.sprite = !IsAvailableForClaim ? _chestUnvailableBackgroundSprite : _chestAvailableBackgroundSprite;
        }

        /// <summary>
        /// Overrides call base first to keep the visuals in step; the shown subclasses then
        /// register a notification event.
        /// </summary>
        protected virtual void PostButtonStateChanged()
        {
            UpdateVisuals();
        }

        protected abstract void TryClaimChest();

        protected abstract void OnReprocessChests(Response<ReprocessChestsResponse> response);

        /// <summary>
        /// Public entry point for a click; the guards against invalid claims live in each subclass.
        /// </summary>
        public void Clicked()
        {
            TryClaimChest();
        }

        /// <summary>
        /// Called from OnDestroy after the timer is disposed.
        /// </summary>
        protected abstract void InternalOnDestroy();
    }
}
