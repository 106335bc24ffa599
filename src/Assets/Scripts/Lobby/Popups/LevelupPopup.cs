/*
 * Fills the level-up popup with the new level and the name and image of the chest received. A
 * button spacer is shown only for confirm-style requests, and nothing needs undoing on hide.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    public class LevelupPopup : BasePopup<LevelupPopupRequest>
    {
        [Tooltip("The text indicating the player's new level")]
        [SerializeField]
        private Text _levelText;

        [Tooltip("The Image component displaying the received chest type")]
        [SerializeField]
        private Image _chestTypeImage;

        [Tooltip("The Text component indicating the type of chest")]
        [SerializeField]
        private Text _chestTypeText;

        [Tooltip("The GameObject used for justification of the shared button element in relation to non-shared popup components")]
        [SerializeField]
        private GameObject _buttonSpacePlaceholder;

        /// <summary>
        /// N0 adds group separators and drops decimals, e.g. level 1234 shows as "Level 1,234" in
        /// cultures that use a comma separator.
        /// </summary>
        private readonly string LevelTextFormat = "Level {0:N0}";

        public override string Name { get { return "LevelupPopup"; } }

        protected override void ShowInternal(LevelupPopupRequest request)
        {
            _levelText.text = string.Format(LevelTextFormat, request.Level);
            _chestTypeText.text = string.Format("{0} Chest", DisplayNameManager.instance.GetChestName(request.ChestType));
            _chestTypeImage.sprite = SpriteManager.instance.GetChestImage(request.ChestType);
            // The placeholder is active only for confirm-type requests and hidden for any other
            // button type.
            _buttonSpacePlaceholder.SetActive(request.ButtonType == PopupButtonType.Confirm);
        }

        protected override void HideInternal()
        {
        }
    }
}
