using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Used to configure how to visually handle abilities in the UI
    /// </summary>
    public class AbilityCooldownButton : MonoBehaviour
    {
        /// <summary>
        /// The image representing the specific ability
        /// </summary>
        [Tooltip("The image representing the specific ability")]
        [SerializeField]
        private Image _abilityImage;

        /// <summary>
        /// Cooldowns shorter than this in seconds get no countdown text or dimming, only an on/off
        /// ready state.
        /// </summary>
        [Tooltip("The minimum cooldown that will display a with a radial fill. Lower values will use on/off state")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _cooldownDisplayThreshold = 0.3f;

        /// <summary>
        /// The filler image used to display charge
        /// </summary>
        [Tooltip("The filler image used to display charge")]
        [SerializeField]
        private Image _fillerImage;

        /// <summary>
        /// The 'empty' image used to display charge
        /// </summary>
        [Tooltip("The 'empty' image used to display charge")]
        [SerializeField]
        private Image _emptyImage;

        /// <summary>
        /// The minimum value for the fill setting (used to adjust the fill amount min max according to sprite
        /// </summary>
        [Tooltip("The minimum value for the fill setting (used to adjust the fill amount min max according to sprite")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _fillRangeMin;

        /// <summary>
        /// The maximum value for the fill setting (used to adjust the fill amount min max according to sprite
        /// </summary>
        [Tooltip("The maximum value for the fill setting (used to adjust the fill amount min max according to sprite")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _fillRangeMax;

        /// <summary>
        /// The current count text for abilities that are capped by a max amount
        /// </summary>
        [Tooltip("The current count text for abilities that are capped by a max amount")]
        [SerializeField]
        private Text _abilityNumberCurrent;

        /// <summary>
        /// The max count text for abilities that are capped by a max amount
        /// </summary>
        [Tooltip("The max count text for abilities that are capped by a max amount")]
        [SerializeField]
        private Text _abilityNumberMax;

        /// <summary>
        /// The container holding the ability number
        /// </summary>
        [Tooltip("The container holding the ability number")]
        [SerializeField]
        private GameObject _abilityNumberContainer;

        /// <summary>
        /// Countdown text displaying cooldown recharge time
        /// </summary>
        [Tooltip("Countdown text displaying cooldown recharge time")]
        [SerializeField]
        private Text _cooldownTimerText;

        /// <summary>
        /// The button's click mask
        /// </summary>
        [Tooltip("The button's click mask")]
        [SerializeField]
        private Image _buttonClickMask;

        /// <summary>
        /// The button container
        /// </summary>
        [Tooltip("The button container")]
        [SerializeField]
        private GameObject _container;

        /// <summary>
        /// Images that is fading in / out when button becomes non interactable
        /// </summary>
        [Tooltip("Images that is fading in / out when button becomes non interactable")]
        [SerializeField]
        private Image[] _fadeInOutImages;

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// The ability tied to this HUD element
        /// </summary>
        private BaseAbility _ability;

        /// <summary>
        /// The cooldown tied to the ability
        /// </summary>
        private Cooldown _cooldown;

        /// <summary>
        /// Determines if the element should have capacity fill
        /// </summary>
        private bool _shouldFill;

        /// <summary>
        /// Determians if the element should count down for cooldowns
        /// </summary>
        private bool _shouldCountdown;
        /// <summary>
        /// False from activation until ready; while false, Clicked is ignored.
        /// </summary>
        private bool _isInteractable = true;

        /// <summary>
        /// Used to prevent unnecessary fill calls
        /// </summary>
        private float _previousReadiness;

        /// <summary>
        /// The original colors of the fading images
        /// </summary>
        private Color[] _containedImageColors;

        private void Awake()
        {
            IsEnabled = true;
            // The original colours are saved so SetVisibility can restore each image's own alpha;
            // it assumes every entry in the array is assigned.
            _containedImageColors = new Color[_fadeInOutImages.Length];
            for (int i = 0; i < _fadeInOutImages.Length; i++)
            {
                _containedImageColors[i] = _fadeInOutImages[i].color;
            }
        }

        public Text AbilityNumberCurrent
        {
            get
            {
                return _abilityNumberCurrent;
            }
        }

        public Text AbilityNumberMax
        {
            get
            {
                return _abilityNumberMax;
            }
        }

        public GameObject AbilityNumberContainer
        {
            get
            {
                return _abilityNumberContainer;
            }
        }

        public bool IsClicked { get; private set; }

        public void Clicked()
        {
            // A press during cooldown is never recorded.
            if (!_isInteractable)
            {
                return;
            }

            IsClicked = true;
        }

        public void Released()
        {
            IsClicked = false;
        }

        private void OnDisable()
        {
            // A disabled button gets no release event, so the click is cleared here to avoid a
            // stuck press.
            IsClicked = false;
        }

        /// <summary>
        /// Sets the HUD to represent a specific ability
        /// </summary>
        /// <param name="ability"></param>
        public void BindToAbility(BaseAbility ability)
        {
            if (ability == null)
            {
                _ability = null;
                // A null ability hides the whole object, unlike Clear, which hides only the
                // container.
                gameObject.SetActive(false);
                return;
            }

            // Binding the same ability again does nothing, so events are not subscribed twice.
            if (_ability == ability)
            {
                return;
            }

            if (_cooldown != null)
            {
                _cooldown.Activated -= Activated;
                _cooldown.Ready -= CooldownOnReady;
            }

            _ability = ability;
            _cooldown = ability.Cooldown;

            // Removing before adding keeps one subscription even when a cooldown is bound again.
            _cooldown.Ready -= CooldownOnReady;
            _cooldown.Ready += CooldownOnReady;

            // Set before Activated or SetButtonReady run, since both read it.
            _shouldCountdown = _cooldown.CooldownTime >= _cooldownDisplayThreshold;

            _cooldown.Activated -= Activated;
            _cooldown.Activated += Activated;

            // Binding mid-cooldown shows the dimmed, non-interactive state right away.
            if (_cooldown.CurrentCooldown > 0f)
            {
                Activated();
            }
            else
            {
                SetButtonReady(true);
            }

            // Abilities with a cap on max capacity only
            if (_ability.MaximumCapacity > 0)
            {
                // The fill then follows CurrentCapacity in Update instead of the cooldown.
                _shouldFill = true;
            }
            else
            {
                SetFill(1f);
                _shouldFill = false;
            }

            SetButtonImage();
        }

        /// <summary>
        /// Clears the HUD to no longer represent a specific ability
        /// </summary>
        public void Clear()
        {
            SetActive(false);

            _ability = null;
            // Unsubscribing keeps the released cooldown from driving this button afterwards.
            if (_cooldown != null)
            {
                _cooldown.Activated -= Activated;
                _cooldown.Ready -= CooldownOnReady;
            }
            _cooldown = null;
            _shouldCountdown = false;
            _abilityImage.sprite = null;
        }

        private void Activated()
        {
            _isInteractable = false;

            if (_shouldCountdown)
            {
                _cooldownTimerText.enabled = true;
                // Dims the icon to about a third opacity while cooling down.
                _abilityImage.color = new Color(1f, 1f, 1f, 0.33f);

                // if there is no other fill we need to manage then we will do a cooldown fill
                if (!_shouldFill)
                {
                    SetFill(EMPTY_FILL);
                }
            }
        }

        /// <summary>
        /// Sets the button sprite according to the HUD element
        /// </summary>
        private void SetButtonImage()
        {
            Sprite abilityButtonImage = MonoSingleton<SpriteManager>.instance.GetAbilityButtonImage(_ability.Type);
            // With no sprite for this type, the previous sprite stays.
            if (abilityButtonImage == null)
            {
                return;
            }

            _abilityImage.sprite = abilityButtonImage;
        }

        private void CooldownOnReady()
        {
            SetButtonReady(false);
        }

        private void SetButtonReady(bool isFirstTime)
        {
            // On first bind the ready look is always set, even for short cooldowns that show no
            // countdown.
            if (_shouldCountdown || isFirstTime)
            {
                _cooldownTimerText.enabled = false;
                _abilityImage.color = Color.white;

                // if there is no other fill we need to manage then we will do a cooldown fill
                if (!_shouldFill || isFirstTime)
                {
                    SetFill(FULL_FILL);
                }
            }

            _isInteractable = true;
        }

        private const float TRANSPARENT_ALPHA = 0.3f;
        private const float FULL_FILL = 1f;
        private const float EMPTY_FILL = 0f;

        private void SetFill(float fillAmount)
        {
            // Maps 0..1 into the sprite's usable range: with min 0.1 and max 0.9, a fill of 0.5
            // gives 0.5, and 1 gives 0.9.
            var fillImageValue = _fillRangeMin + fillAmount * (_fillRangeMax - _fillRangeMin);
            _fillerImage.fillAmount = fillImageValue;
            // The empty image covers the rest, so both fills add up to 1.
            _emptyImage.fillAmount = FULL_FILL - fillImageValue;
        }

        private void Update()
        {
            if (_ability == null)
            {
                return;
            }

            if (_shouldFill)
            {
                // If MaximumCapacity is an integer type, this is integer division and the fill
                // steps between 0 and 1.
                SetFill(_ability.CurrentCapacity / _ability.MaximumCapacity);
            }

            // Abilities with a fading out cooldown only
            // early out if no change in cooldown
            if (_cooldown == null || _cooldown.Readiness.Equals(_previousReadiness))
            {
                return;
            }

            _previousReadiness = _cooldown.Readiness;

            // cooldown jumps from !ready to ready with no gap (lag) + optimization
            if (_cooldown.Readiness >= FULL_FILL)
            {
                CooldownOnReady();
                return;
            }

            if (_shouldCountdown)
            {
                _cooldownTimerText.enabled = true;
                // Rounded up, so 0.2 seconds left shows 1 and the text never reads 0 while
                // cooling.
                _cooldownTimerText.text = Mathf.CeilToInt(_cooldown.CurrentCooldown).ToString();
            }
        }

        public bool IsReady
        {
            get
            {
                return _cooldown.IsReady;
            }
        }

        public void SetVisibility(bool isVisible)
        {
            // Repeated calls with the same state do nothing, so the saved alpha is not
            // overwritten.
            if (IsEnabled == isVisible)
            {
                return;
            }

            IsEnabled = isVisible;
            for (int i = 0; i < _fadeInOutImages.Length; i++)
            {
                var imageColor = _fadeInOutImages[i].color;
                // Hidden images drop to 0.3 alpha; shown ones get back the alpha saved in Awake.
                imageColor.a = !isVisible ? TRANSPARENT_ALPHA : _containedImageColors[i].a;
                _fadeInOutImages[i].color = imageColor;
            }
        }

        public void SetActive(bool isActive)
        {
            // The container stays hidden when no ability is bound, whatever isActive says.
            _container.SetActive(isActive && _ability);
            Released();
        }
    }
}
