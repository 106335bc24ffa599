/*
 * Runs the store screen: it builds one group view per store section from a StoreModel, shows or
 * hides the screen, scrolls to a chosen section, and plays flying coin and gem animations.
 * ScrollToShopType only finds sections that DisplayItemsGroup registered in _shopViews, so
 * ApplyModel must run before scrolling can work. Each section picks the six-item or the
 * three-or-five layout prefab by item count. A section whose layout reports errors is destroyed
 * and never added to the scroll content. Popups, animators, camera and animation settings are
 * exposed as properties for the StoreScreenController made in InitializeController.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Types;
using Cobra.Script.UI.Animation;
using Cobra.Scripts.UI.Leaderboards;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class StoreScreenView : BaseScreenView
    {
        /// <summary>
        /// Groups with at least this many items use the six-item two-row layout; smaller groups use
        /// the three-or-five layout.
        /// </summary>
        private const int MAX_ITEMS_COUNT = 6;

        [Tooltip("Store scroll rect")] [SerializeField]
        private ScrollRect _storeScrollRect;

        [Tooltip("Store's scrollable content")] [SerializeField]
        private RectTransform _storeScrollListContent;

        [Tooltip("Prefab for group with layout for 3 or 5 elements")] [SerializeField]
        private GameObject _storeGroup3or5ItemsPrefab;

        [Tooltip("Prefab for group with layout for 6 elements")] [SerializeField]
        private GameObject _storeGroup6ItemsPrefab;

        [Tooltip("Not enough resources popup")] [SerializeField]
        private NotEnoughResourcePopupView _notEnoughResourcePopup;

        [Tooltip("Confirm coins purchase popup")] [SerializeField]
        private ConfirmCoinsPurchasePopupView _confirmCoinsPurchasePopup;

        [Tooltip("Get chest popup")] [SerializeField]
        private GetChestPopupView _getChestPopup;

        [Tooltip("Animator plays coins flight animation")] [SerializeField]
        private UiElementTrajectoryAnimator _coinsFlyAnimator;

        [Tooltip("Animator plays gems flight animation")] [SerializeField]
        private UiElementTrajectoryAnimator _gemsFlyAnimator;

        [Tooltip("Prefab used for coins flight animation")] [SerializeField]
        private GameObject _flyingCoinPrefab;

        [Tooltip("Prefab used for gems flight animation")] [SerializeField]
        private GameObject _flyingGemPrefab;


        [Tooltip("Depath in camera space animation plays at")] [SerializeField]
        private Transform _animationDepthRectTransform;

        [Tooltip("Camera used to render currency flight animation")] [SerializeField]
        private Camera _flyingAnimationCamera;

        [Tooltip("Canvas's scaler")] [SerializeField]
        private CanvasScaler _canvasScaler;

        [Tooltip("Text that should be shown to player when he comes to store before finishing tutorial")] [SerializeField]
        private TextMeshProUGUI _completeTutorialText;

        [Tooltip("When making scroll to shop, shop title's transform is set to this point")] [SerializeField]
        private Transform _itemsScrollToPoint;

        [Tooltip("Particles amount used by flying coins animation")] [SerializeField] [Range(1, 100)]
        private int _coinsAnimationParticlesAmount = 10;

        [Tooltip("Delay between instances of flying coins")] [SerializeField] [Range(0.01f, 2f)]
        private float _delayBetweenCoinsParticleInstances = 0.1f;

        [Tooltip("Particles amount used by flying gems animation")] [SerializeField] [Range(1, 100)]
        private int _gemsAnimationParticlesAmount = 10;

        [Tooltip("Delay between instances of flying gems")] [SerializeField] [Range(0.01f, 2f)]
        private float _delayBetweenGemsParticleInstances = 0.1f;

        /// <summary>
        /// Change in verticalNormalizedPosition per frame while auto-scrolling; at 0.05, a scroll
        /// across the whole list takes about 20 frames.
        /// </summary>
        [Tooltip("Scroll to shop speed")] [SerializeField] [Range(0.05f, 0.1f)]
        private float _scrollToShopSpeed = 0.05f;

        /// <summary>
        /// Holds section types in the order ApplyModel adds them (abilities, chests, gems, coins),
        /// including sections whose view was discarded for errors.
        /// </summary>
        private IList<StoreItemType> _storeGroupIndexByType = new List<StoreItemType>();

        /// <summary>
        /// Only sections built without errors are registered here, keyed by ItemsType; a second
        /// section with the same ItemsType makes Dictionary.Add throw.
        /// </summary>
        private IDictionary<StoreItemType, BaseStoreItemsGroupView> _shopViews =
            new Dictionary<StoreItemType, BaseStoreItemsGroupView>();

        /// <summary>
        /// Builds a request that spawns _coinsAnimationParticlesAmount coin prefabs one after
        /// another, spaced by the configured delay, each destroyed on reaching the target; from and
        /// to pass through unchanged.
        /// </summary>
        public void PlayFlyingCoinsAnimation(Vector3 from, Vector3 to)
        {
            var animationRequest = new PrefabTrajectoryAnimationRequest
            {
                DelayBetweenInstantiation = _delayBetweenCoinsParticleInstances,
                DestroyWhenTargetReached = true,
                FromPosition = from,
                ToPosition = to,
                ParticlesAmount = _coinsAnimationParticlesAmount,
                PrefabToInstantiate = _flyingCoinPrefab
            };

            _coinsFlyAnimator.AnimateWithInstantiatePrefab(animationRequest);
        }


        /// <summary>
        /// Same as the coin animation, but with the gem prefab, count, delay and animator.
        /// </summary>
        public void PlayFlyingGemsAnimation(Vector3 from, Vector3 to)
        {
            var animationRequest = new PrefabTrajectoryAnimationRequest
            {
                DelayBetweenInstantiation = _delayBetweenGemsParticleInstances,
                DestroyWhenTargetReached = true,
                FromPosition = from,
                ToPosition = to,
                ParticlesAmount = _gemsAnimationParticlesAmount,
                PrefabToInstantiate = _flyingGemPrefab
            };

            _gemsFlyAnimator.AnimateWithInstantiatePrefab(animationRequest);
        }


        public void Hide()
        {
            gameObject.SetActive(false);
            IsVisible = false;
        }

        /// <summary>
        /// During the tutorial only the completion hint is shown and the scrollable store is
        /// hidden.
        /// </summary>
        public void Show(bool isTutorialActive, StoreItemType scrollTo)
        {
            _completeTutorialText.gameObject.SetActive(isTutorialActive);
            _storeScrollRect.gameObject.SetActive(!isTutorialActive);

            // The GameObject is activated before scrolling because Unity can't start coroutines on
            // an inactive object. Passing StoreItemType.Undefined skips scrolling.
            gameObject.SetActive(true);
            IsVisible = true;

            if (scrollTo != StoreItemType.Undefined)
            {
                ScrollToShopType(scrollTo);
            }
        }

        public int FlyingCoinParticlesAmount => _coinsAnimationParticlesAmount;
        public float FlyingCoinsDelay => _delayBetweenCoinsParticleInstances;
        public int FlyingGemParticlesAmount => _gemsAnimationParticlesAmount;
        public float FlyingGemsDelay => _delayBetweenGemsParticleInstances;

        public NotEnoughResourcePopupView NotEnoughResourcePopup => _notEnoughResourcePopup;

        public ConfirmCoinsPurchasePopupView ConfirmCoinsPurchasePopup => _confirmCoinsPurchasePopup;

        public GetChestPopupView GetChestPopup => _getChestPopup;

        public bool IsModelApplied { get; private set; }

        public bool IsVisible { get; private set; }

        /// <summary>
        /// Sections are built and appended to the scroll content in this fixed order, which sets
        /// their top-to-bottom order in the list. IsModelApplied becomes true even if some sections
        /// failed.
        /// </summary>
        public void ApplyModel(StoreModel storeModel)
        {
            _storeGroupIndexByType.Clear();

            DisplayItemsGroup(storeModel.AbilitiesStore);
            _storeGroupIndexByType.Add(storeModel.AbilitiesStore.ItemsType);

            DisplayItemsGroup(storeModel.ChestsStore);
            _storeGroupIndexByType.Add(storeModel.ChestsStore.ItemsType);

            DisplayItemsGroup(storeModel.GemsStore);
            _storeGroupIndexByType.Add(storeModel.GemsStore.ItemsType);

            DisplayItemsGroup(storeModel.CoinsStore);
            _storeGroupIndexByType.Add(storeModel.CoinsStore.ItemsType);

            IsModelApplied = true;
        }

        /// <summary>
        /// Z of the marker transform's world position, used as the depth at which flight animations
        /// play.
        /// </summary>
        public float AnimationDepth => _animationDepthRectTransform.position.z;

        public Camera FlyingAnimationsCamera => _flyingAnimationCamera;

        public UiElementTrajectoryAnimator FlyingCoinsAnimator => _coinsFlyAnimator;

        public UiElementTrajectoryAnimator FlyingGemsAnimator => _gemsFlyAnimator;

        public CanvasScaler AnimationCanvasScaler => _canvasScaler;

        /// <summary>
        /// Compares the world y of the section's title with the target point and scrolls one way if
        /// the title is above it and the other way if below. If they are equal, or the type has no
        /// registered view, nothing happens.
        /// </summary>
        public void ScrollToShopType(StoreItemType shopType)
        {
            if (!_shopViews.ContainsKey(shopType))
            {
                return;
            }

            var shopView = _shopViews[shopType];
            var position = shopView.GroupTitleTransform.position;

            if (position.y > _itemsScrollToPoint.position.y)
            {
                StartCoroutine(ScrollTransformDown(shopView.GroupTitleTransform, _itemsScrollToPoint.position.y));
            }
            else if (position.y < _itemsScrollToPoint.position.y)
            {
                StartCoroutine(ScrollTransformUp(shopView.GroupTitleTransform, _itemsScrollToPoint.position.y));
            }
        }

        /// <summary>
        /// Each frame raises verticalNormalizedPosition, which moves the list toward its top and so
        /// lowers the title. It stops once the title is no higher than scrollToY or the position
        /// reaches 1. The check runs before each step, so the title can end up to one step past the
        /// target.
        /// </summary>
        private IEnumerator ScrollTransformDown(Transform scrolledTransform, float scrollToY)
        {
            while (scrolledTransform.position.y > scrollToY && _storeScrollRect.verticalNormalizedPosition < 1)
            {
                _storeScrollRect.verticalNormalizedPosition += _scrollToShopSpeed;
                yield return null;
            }
        }

        /// <summary>
        /// Mirror of ScrollTransformDown: lowers the normalized position each frame until the title
        /// reaches scrollToY or the position hits 0.
        /// </summary>
        private IEnumerator ScrollTransformUp(Transform scrolledTransform, float scrollToY)
        {
            while (scrolledTransform.position.y < scrollToY && _storeScrollRect.verticalNormalizedPosition > 0)
            {
                _storeScrollRect.verticalNormalizedPosition -= _scrollToShopSpeed;
                yield return null;
            }
        }

        private void DisplayItemsGroup(StoreItemsGroupModel group)
        {
            // Example: 6 or more items pick the six-item prefab; 3, 4 or 5 items pick the
            // three-or-five prefab.
            var templateToUse = group.Items.Count >= MAX_ITEMS_COUNT ? _storeGroup6ItemsPrefab : _storeGroup3or5ItemsPrefab;
            var instantiatedPrefab = Instantiate(templateToUse);

            if (instantiatedPrefab == null)
            {
                Debug.LogError($"Can't instantiate layout for group {group.Title}");
                return;
            }

            // Expects the prefab's root to carry a BaseStoreItemsGroupView.
            var groupView = instantiatedPrefab.GetComponent<BaseStoreItemsGroupView>();
            groupView.ApplyModel(group);

            if (groupView.HasErrors)
            {
                // A group that failed to create an item view is destroyed before being parented or
                // registered, so it never appears and ScrollToShopType ignores its type.
                Destroy(groupView.gameObject);
                return;
            }

            // With worldPositionStays set to false, the group keeps the prefab's local layout
            // values under the scroll content instead of preserving its world position.
            groupView.transform.SetParent(_storeScrollListContent, false);
            _shopViews.Add(group.ItemsType, groupView);
        }

        protected override BaseScreenController InitializeController()
        {
            return new StoreScreenController(this);
        }
    }
}
