/*
 * Shows a chest and its gem price, colouring the price to flag whether the player has enough gems.
 * Requests without a chest, or with chest type None, are closed at once through Hide.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    public class OpenArmyChestWithGemsPopup : BasePopup<OpenArmyChestWithGemsPopupRequest>
    {
        [SerializeField]
        private Text _gemsText;

        [SerializeField]
        private Image _chestImage;

        [SerializeField]
        private Color _normalPriceTextColor;

        [SerializeField]
        private Color _notEnoughGemsTextColor;

        public override string Name { get { return "OpenArmyChestWithGemsPopup"; } }

        protected override void ShowInternal(OpenArmyChestWithGemsPopupRequest request)
        {
            if (request.ChestData == null || request.ChestData.ChestType == ChestType.None)
            {
                Hide(false);
                return;
            }

            _chestImage.sprite = SpriteManager.instance.GetChestImage(request.ChestData.ChestType);
            _gemsText.color = !request.HasEnoughGems ? _notEnoughGemsTextColor : _normalPriceTextColor;
            // The price is formatted with group separators and no decimals, e.g. 1500 gems shows
            // as "1,500" under a comma-separator culture.
            _gemsText.text = request.ChestData.Gems.ToString("N0");
        }

        protected override void HideInternal()
        {
        }
    }
}
