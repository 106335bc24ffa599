/*
 * Monster chest version of the daily chest button. It is claimable while the stored win count is
 * above zero, and it shows a lock when the chest is neither claimable nor counting down. Claims go
 * through OpenMonsterChest; a good reply shows the unlocked chest, updates the client meta state
 * and calls Setup with the returned wins and countdown. Each state change registers a notification
 * event with the state and the remaining time.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Types;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class MonsterChestButton : BaseDailyChestButton<MonsterChestData>
    {
        [Tooltip("A lock image to show when timer is running")]
        [SerializeField]
        private GameObject _lockImageContainer;
        
        private int _wins;

        private void Start()
        {
            Setup(MetaServerWrapper.LoginResponse.MonsterChest);
        }

        protected override bool IsAvailableForClaim
        {
            // One or more stored wins make the chest claimable.
            get { return _wins > 0; }
        }

        protected override void InternalSetup(MonsterChestData chestData)
        {
            _wins = chestData.Wins;
        }

        protected override void PostButtonStateChanged()
        {
            base.PostButtonStateChanged();
            NotificationManager.RegisterNotificationEvent(new MonsterChestNotificationEvent(DailyChestStateType, TimeUntilNextChest));
        }

        protected override void TryClaimChest()
        {
            if (DailyChestStateType != DailyChestStateType.Available)
                return;

            // The pending flag is shared only with other buttons of the same chest data type.
            if (IsAwaitingResponse)
                return;

            IsAwaitingResponse = true;
            MetaServerWrapper.OpenMonsterChest(OpenMonsterChestCallback);
        }
        private void OpenMonsterChestCallback(Response<OpenMonsterChestResponse> response)
        {
            // Cleared on every reply, so a failed claim can be retried; failures change nothing
            // else.
            IsAwaitingResponse = false;
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }

            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
            PlayerMetaStateClientManager.UpdateMonsterChestData(response.ResponseData.Wins, response.ResponseData.NextChest);
            Setup(new MonsterChestData() { Wins = response.ResponseData.Wins, NextChest = response.ResponseData.NextChest });
        }

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            // Runs after the base colour and sprite updates on every state change.
            SetLockSpriteVisibility();
        }

        protected override void UpdateChestsImages()
        {
            base.UpdateChestsImages();
            ChestImage.sprite = SpriteManager.instance.GetChestImage(ChestType.Monster);
        }

        protected override void OnReprocessChests(Response<ReprocessChestsResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }
            // A valid reply without monster data is logged, and the current state is kept.
            if (response.ResponseData.MonsterChest == null)
            {
                Debug.LogError("OnReprocessedFreeChests, MonsterChestData is NULL");
                return;
            }
            Setup(response.ResponseData.MonsterChest);
        }

        private void SetLockSpriteVisibility()
        {
            // The lock shows only with zero wins and no running countdown, such as in
            // NeedMorePoints. In TimerRefresh the timer is created before the visuals update, so
            // IsTimerRunning can already see it.
            _lockImageContainer.SetActive(!IsTimerRunning && !IsAvailableForClaim);
        }

        protected override void InternalOnDestroy() { }
    }
}
