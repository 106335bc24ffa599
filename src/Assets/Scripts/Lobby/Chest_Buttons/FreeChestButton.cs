/*
 * Free chest version of the daily chest button. It is claimable while the stored free chest count
 * is above zero, and it shows that count through a front and a back chest image. Claims go through
 * OpenFreeChest; a good reply shows the unlocked chest, updates the client meta state and calls
 * Setup with the new count and the time to the next free chest. Each state change registers a
 * notification event with the count and the remaining time.
 */
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Notifications;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Types;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class FreeChestButton : BaseDailyChestButton<FreeChestData>
    {
        [Tooltip("Image for the chest in the back")]
        [SerializeField]
        protected Image ChestInBack;

        [Tooltip("Image for the chest in the front")]
        [SerializeField]
        protected Image ChestInFront;

        private int _freeChestAmount;

        private void Start()
        {
            Setup(MetaServerWrapper.LoginResponse.FreeChest);
        }

        protected override bool IsAvailableForClaim
        {
            // Any stored free chest makes the button claimable, even when a time to the next one
            // is also set.
            get { return _freeChestAmount > 0; }
        }

        protected override void InternalSetup(FreeChestData chestData)
        {
            _freeChestAmount = chestData.Amount;
        }

        protected override void PostButtonStateChanged()
        {
            base.PostButtonStateChanged();
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(_freeChestAmount, TimeUntilNextChest));
        }

        protected override void TryClaimChest()
        {
            if (DailyChestStateType != DailyChestStateType.Available)
                return;

            // The pending flag is shared only with other buttons of the same chest data type.
            if (IsAwaitingResponse)
                return;

            IsAwaitingResponse = true;
            MetaServerWrapper.OpenFreeChest(OpenFreeChestCallback);
        }

        private void OpenFreeChestCallback(Response<OpenFreeChestResponse> response)
        {
            // Cleared on every reply, so a failed claim can be retried.
            IsAwaitingResponse = false;

            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }
            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
            PlayerMetaStateClientManager.UpdateFreeChestData(response.ResponseData.FreeChests, response.ResponseData.TimeUntilNextFreeChest);
            Setup(new FreeChestData { Amount = response.ResponseData.FreeChests, NextChest = response.ResponseData.TimeUntilNextFreeChest });
        }

        protected override void OnReprocessChests(Response<ReprocessChestsResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                // An invalid reply is logged here before being ignored.
                Debug.LogError("OnReprocessedFreeChests, response not valid");
                return;
            }
            if (response.ResponseData.FreeChest == null)
            {
                Debug.LogError("OnReprocessedFreeChests, FreeChestData is NULL");
                return;
            }
            Setup(response.ResponseData.FreeChest);
        }

        protected override void UpdateChestsImages()
        {
            // Replaces the base colouring entirely, so the single ChestImage is left unchanged. A
            // count of 1 lights only the front chest; a count of 2 lights both.
            ChestInFront.color = _freeChestAmount >= 1 ? _chestAvailableColor : _chestUnavailableColor;
            ChestInBack.color = _freeChestAmount >= 2 ? _chestAvailableColor : _chestUnavailableColor;
            
            // Counts above two are logged but still show as two lit chests.
            if (_freeChestAmount > 2)
            {
                Debug.LogError("More then two free chests");
            }
        }

        protected override void InternalOnDestroy() { }
    }
}
