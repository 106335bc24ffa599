/*
 * Fills a chest popup with the chest's sprite and the given text; the sprite is looked up by
 * ChestType through SpriteManager's shared instance.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ChestPopupUi
    {
        [SerializeField]
        private Image _chestImage;

        [SerializeField]
        private Text _chestText;

        public void Setup(ChestType chestType, string popupText)
        {
            _chestImage.sprite = SpriteManager.instance.GetChestImage(chestType);
            _chestText.text = popupText;
        }
    }
}
