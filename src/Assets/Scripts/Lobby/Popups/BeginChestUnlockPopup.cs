/*
 * Shows the chest to be unlocked and how long unlocking takes, filled into a serialized text
 * format. Requests with no chest, or with a chest of type None, are closed straight away through
 * Hide.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    public class BeginChestUnlockPopup : BasePopup<BeginChestUnlockPopupRequest>
    {
        [SerializeField]
        private Image _chestImage;

        [SerializeField]
        private string _textFormat = "It will take {0} to unlock";

        public override string Name { get { return "BeginChestUnlockPopup"; } }

        protected override void ShowInternal(BeginChestUnlockPopupRequest request)
        {
            if (request.ChestData == null || request.ChestData.ChestType == ChestType.None)
            {
                Hide(false);
                return;
            }

            _chestImage.sprite = SpriteManager.instance.GetChestImage(request.ChestData.ChestType);

            var timespan = request.ChestData.OpenEndTime.AsTimeSpanFromSeconds();
            // At one hour or more the total hours are printed as a raw number, which may have a
            // fraction; shorter spans use the letter-formatted time.
            var format = timespan.TotalHours >= 1
                         ? string.Format("{0} Hours", timespan.TotalHours)
                         : timespan.GetLetterFormattedTime();

            Text.text = string.Format(_textFormat, format);
        }

        protected override void HideInternal()
        {
        }
    }
}
