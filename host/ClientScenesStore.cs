// Scene 4 (the store screen): asked for by the lobby, kept on the way to a match, unloaded on the way back to the
// preloader. Its view starts active (Start builds the groups from the login's stores, then hides it) and opens on
// the StoreScreen meta screen (the top bar's Shop button, or a currency button that scrolls to its packages).
using Cobra.Script.UI.Animation;
using Cobra.Scripts.UI.Store;
using UnityEngine;
using UnityEngine.UI;
using static Host.ClientUi;

namespace Host
{
    internal static partial class ClientScenes
    {
        /// <summary>
        /// Builds the store's canvas and its StoreScreenView; every Set passes a part under the
        /// name of one of the view's fields, so each string here has to match that field's name
        /// exactly.
        /// </summary>
        private static void BuildStoreScene()
        {
            GameObject canvas = Canvas("StoreScreen");
            var view = canvas.AddComponent<StoreScreenView>();
            // Groups is the list content under the scroll rect, and ScrollToPoint is a sibling
            // marker under the same scroll node.
            GameObject scroll = Node(canvas, "StoreScroll", typeof(ScrollRect));
            Set(view, "_storeScrollRect", scroll.GetComponent<ScrollRect>());
            Set(view, "_storeScrollListContent", (RectTransform)Node(scroll, "Groups").transform);
            Set(view, "_itemsScrollToPoint", Node(scroll, "ScrollToPoint").transform);
            // There are two group prefabs, one per view type: one for groups of three or five
            // items and one for groups of six. Both get the same four kinds of item prefab from
            // StoreGroupPrefab.
            Set(view, "_storeGroup3or5ItemsPrefab", StoreGroupPrefab<StoreItems3Or5GroupView>("StoreGroup"));
            Set(view, "_storeGroup6ItemsPrefab", StoreGroupPrefab<StoreItems6GroupView>("StoreGroupOfSix"));
            // The tutorial notice is built hidden, and the view receives only its TextMeshProUGUI,
            // not the object that holds it.
            Set(view, "_completeTutorialText", Hidden(TmpLabel(canvas, "CompleteTutorial", "COMPLETE THE TUTORIAL TO OPEN THE STORE").gameObject).GetComponent<TMPro.TextMeshProUGUI>());

            // The not-enough popup confirms with OK and the two buying popups confirm with BUY;
            // each popup also gets its own hidden background button.
            Set(view, "_notEnoughResourcePopup", StorePopup<NotEnoughResourcePopupView>(canvas, "NotEnoughPopup", "OK"));
            Set(view, "_confirmCoinsPurchasePopup", StorePopup<ConfirmCoinsPurchasePopupView>(canvas, "ConfirmCoinsPopup", "BUY"));
            Set(view, "_getChestPopup", StorePopup<GetChestPopupView>(canvas, "ChestPopup", "BUY"));

            // FlyingCurrency serves twice: as the view's animation-depth transform and as the
            // parent under which both fly animators place their prefabs.
            GameObject flying = Node(canvas, "FlyingCurrency");
            Set(view, "_animationDepthRectTransform", flying.transform);
            Set(view, "_coinsFlyAnimator", FlyAnimator(flying, "CoinsFly"));
            Set(view, "_gemsFlyAnimator", FlyAnimator(flying, "GemsFly"));
            // The coin and gem images are built with no parent and turned into prefabs, so neither
            // is part of the store canvas.
            Set(view, "_flyingCoinPrefab", Prefab(Image(null, "FlyingCoin")).gameObject);
            Set(view, "_flyingGemPrefab", Prefab(Image(null, "FlyingGem")).gameObject);
            // The animation camera is a new root object outside the canvas.
            Set(view, "_flyingAnimationCamera", new GameObject("StoreAnimationCamera").AddComponent<Camera>());
            Set(view, "_canvasScaler", canvas.GetComponent<CanvasScaler>());
        }

        /// <summary>A group of store items: title, the row(s) its items go in, and an item prefab per kind.</summary>
        private static GameObject StoreGroupPrefab<T>(string name) where T : BaseStoreItemsGroupView
        {
            // A null parent builds the group as a root of its own rather than under the store
            // canvas.
            GameObject node = Node((Transform)null, name);
            T group = node.AddComponent<T>();
            GameObject title = Node(node, "GroupTitle");
            Set(group, "_groupTitleTransform", title.transform);
            Set(group, "_groupTitleText", TmpLabel(title, "Title"));
            // Each group builds its own four item prefabs, one per item kind, so the two group
            // prefabs make eight item prefabs in all.
            Set(group, "_abilityItemPrefab", StoreItemPrefab<StoreAbilityItemView>("AbilityItem"));
            Set(group, "_chestItemPrefab", StoreItemPrefab<StoreChestItemView>("ChestItem"));
            Set(group, "_coinsItemPrefab", StoreItemPrefab<StoreCoinsItemView>("CoinsItem"));
            Set(group, "_gemsItemPrefab", StoreItemPrefab<StoreGemsItemView>("GemsItem"));
            return Prefab(Fill(group)).gameObject;
        }

        private static BaseStoreItemView StoreItemPrefab<T>(string name) where T : BaseStoreItemView
        {
            // The item root carries an Image and a Button, and the button's click goes to the
            // item's ItemViewClick, which is named here as a string.
            GameObject node = Node((Transform)null, name, typeof(Image));
            T item = node.AddComponent<T>();
            Wire(node.AddComponent<Button>(), item, "ItemViewClick");
            Set(item, "_selfRectTransform", (RectTransform)node.transform);
            return Prefab(Fill(item));
        }

        /// <summary>A store popup: starts hidden with its background; close, confirm and background as its targets.</summary>
        private static T StorePopup<T>(GameObject canvas, string name, string confirm) where T : BaseStorePopupView
        {
            // The background is built first, as a separate sibling under the canvas, so Unity's UI
            // draws it behind the popup that follows. Both objects start hidden.
            Button background = Button(canvas, name + "Background", null);
            Hidden(background.gameObject);
            GameObject node = Hidden(Node(canvas, name));
            T popup = node.AddComponent<T>();
            Set(popup, "_backgroundButton", background);
            Set(popup, "_popupTitleText", TmpLabel(node, "Title"));
            // Confirm shows the text passed in (OK or BUY) and Close shows X; both click handlers
            // are the popup's own methods.
            Button(node, "Confirm", confirm, popup.OnConfirmButtonClicked);
            Button(node, "Close", "X", popup.OnPopupCloseButtonClick);
            return Fill(popup);
        }

        private static UiElementTrajectoryAnimator FlyAnimator(GameObject parent, string name)
        {
            var animator = Node(parent, name).AddComponent<UiElementTrajectoryAnimator>();
            Set(animator, "_parentForAnimatedPrefabs", parent.transform);
            // The duration is one second and the multiplier below is 1. Within that time the
            // movement curve runs linearly from 0 to 1, scale stays at 1, and the rotation and
            // deviation curves stay at 0 throughout.
            Set(animator, "_animationDuration", 1f);
            Set(animator, "_movementCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Set(animator, "_scaleOverDistanceCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            Set(animator, "_rotationXOverDistance", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
            Set(animator, "_rotationYOverDistance", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
            Set(animator, "_rotationZOverDistance", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
            Set(animator, "_targetDeviationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
            animator.AnimationDurationMultiplier = 1f;
            return animator;
        }
    }
}
