/*
 * Crown chest version of the daily chest button. It reads availability from the client meta state,
 * shows collected points against the server maximum when more are needed, and shows one progress
 * bar per point. Claiming sends an open request; a good reply shows the unlocked chest, updates
 * the client meta state and runs Setup with the returned points and countdown. Every state change
 * also registers a notification event carrying the state and the remaining time.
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
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class CrownChestButton : BaseDailyChestButton<CrownChestData>
    {
        [SerializeField]
        private GameObject _progressBarContainer;

        [Tooltip("Progress bar image for crown chest")]
        [SerializeField]
        protected Image[] ProgressionBars;

        private int _pointAmount;

        /// <summary>
        /// Initial data comes from the stored login response; Awake has already cached the Button.
        /// </summary>
        private void Start()
        {
            Setup(MetaServerWrapper.LoginResponse.CrownChest);
        }

        /// <summary>
        /// Availability comes from the shared client meta state, not from the stored points.
        /// </summary>
        protected override bool IsAvailableForClaim
        {
            get { return PlayerMetaStateClientManager.HasStarChest; }
        }

        protected override void InternalSetup(CrownChestData chestData)
        {
            _pointAmount = chestData.Points;
        }

        protected override void PostButtonStateChanged()
        {
            base.PostButtonStateChanged();
            NotificationManager.RegisterNotificationEvent(new MutationChestNotificationEvent(DailyChestStateType, TimeUntilNextChest));
        }

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            UpdateFillBar();
        }

        protected override void SetNeedMorePointsState()
        {
            Button.interactable = false;
            // Shows progress as points over the maximum: 3 points with a maximum of 5 reads 3/5.
            ButtonText.text = string.Format(
                "{0}/{1}",
                _pointAmount,
                MetaServerWrapper.LoginResponse.ClientVariables.CrownChestMaxPoints);
            ChestImage.color = new Color(1, 1, 1, 0.2f);
            SetTextsVisibility(false);
        }

        protected override void TryClaimChest()
        {
            // Only the claimable state may send a request, and only one crown request can be
            // pending at a time.
            if (DailyChestStateType != DailyChestStateType.Available)
                return;

            if (IsAwaitingResponse)
                return;

            IsAwaitingResponse = true;
            MetaServerWrapper.OpenCrownChest(OnOpenCrownChestCallback);
        }

        private void OnOpenCrownChestCallback(Response<OpenCrownChestResponse> response)
        {
            // Cleared on every reply, so a failed request allows a retry; failures change nothing
            // else.
            IsAwaitingResponse = false;
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }
            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
            PlayerMetaStateClientManager.UpdateCrownChestData(response.ResponseData.Points, response.ResponseData.NextChest);
            // Setup picks the new state from the returned points and time to the next chest.
            Setup(new CrownChestData() { Points = response.ResponseData.Points, NextChest = response.ResponseData.NextChest });
        }

        protected override void OnReprocessChests(Response<ReprocessChestsResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }
            // A valid reply without crown data is logged, and the current state is kept.
            if (response.ResponseData.CrownChest == null)
            {
                Debug.LogError("OnReprocessedFreeChests, CrownChestData is NULL");
                return;
            }
            Setup(response.ResponseData.CrownChest);
        }

        protected override void UpdateChestsImages()
        {
            base.UpdateChestsImages();
            ChestImage.sprite = SpriteManager.instance.GetChestImage(ChestType.Crown);
        }

        private void UpdateFillBar()
        {
            if (DailyChestStateType == DailyChestStateType.TimerRefresh)
            {
                // The container is hidden here and shown again in every other state.
                _progressBarContainer.SetActive(false);
                return;
            }

            _progressBarContainer.SetActive(true);
            for (int i = 0; i < ProgressionBars.Length; i++)
            {
                // Bar i shows when the points exceed i: 3 points show bars 0, 1 and 2 and hide the
                // rest.
                bool activeBar = _pointAmount > i;
                ProgressionBars[i].gameObject.SetActive(activeBar);
            }
        }

        protected override void InternalOnDestroy() { }
    }
}
