using System;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Player
{
    [RequireComponent(typeof(PlayerControllerClient))]
    public class UnitSelectionControllerClient : BaseUnitSelectionController
    {
        /// <summary>
        /// Event triggered when the selection screen has been completely shown to the player
        /// </summary>
        public event Action UnitSelectionScreenShown;

        /// <summary>
        /// True if currently showing a selection prompt
        /// </summary>
        public bool IsShowingUnitSelection { get; set; }

        /// <summary>
        /// True if unit selection is monster and not army
        /// </summary>
        public bool IsMonsterSelection { private set; get; }
        
        /// <summary>
        /// True if user did not select, so server will auto-choose
        /// </summary>
        public bool IsAutoSelect { private set; get; }

        public UnitEquippedItems LastChosenUnitData
        {
            get;
            protected set;
        }

        #region Server

        /// <summary>
        /// Shows unit selection to client
        /// </summary>
        private void ShowUnitSelection(ShowUnitSelectionScreenMessage showUnitSelectionScreenMessage)
        {
            // Stays true until SelectUnit runs, so a screen that times out with no pick reads as
            // an auto-selection.
            IsAutoSelect = true;
            IsShowingUnitSelection = true;
            IsMonsterSelection = showUnitSelectionScreenMessage.IsMonsterSelection;

            Debug.Log("Received show screen request on client");

            if (!isServer)
            {
                // The server timestamp lets the client subtract network delay, so its countdown
                // ends near the server's. A host client skips this because it shares the server's
                // clock.
                showUnitSelectionScreenMessage.ScreenDuration -= NetworkUtil.GetDelay(connectionToServer, showUnitSelectionScreenMessage.ServerTimestamp);
            }

            MonoSingleton<MetaTopBarUIManager>.instance.SavePreGameTime(showUnitSelectionScreenMessage.ScreenDuration);

            // The UI display and UnitSelectionScreenShown are deferred, while the state flags above
            // are already set on this frame.
            StartCoroutine(DelayedShowUnitSelection(showUnitSelectionScreenMessage));
        }

        private System.Collections.IEnumerator DelayedShowUnitSelection(ShowUnitSelectionScreenMessage showUnitSelectionScreenMessage)
        {
            // Need to wait a frame due to `OnShowHUD` and `OnDisableHUD` all being called on the same frame
            yield return null;
            MonoSingleton<ArmoryUiManager>.instance.ShowUnitSelection(showUnitSelectionScreenMessage);
            UnitSelectionScreenShown.SafeInvoke();
        }

        /// <summary>
        /// Sends the currently selected unit type to the server
        /// </summary>
        /// <param name="type"></param>
        /// <param name="unitEquippedItems"></param>
        public void SelectUnit(UnitType type, UnitEquippedItems unitEquippedItems)
        {
            if (unitEquippedItems == null)
            {
                // Uses one empty ability slot when no loadout is given, so AbilitiesAsBytes always
                // has an array to convert.
                unitEquippedItems = new UnitEquippedItems(type, new AbilityType[1]);
            }

            IsAutoSelect = false;
            LastChosenUnitData = unitEquippedItems;

            SelectedUnit.SafeInvoke(type);
            // Listeners are told about the selection before the command goes to the server, not
            // after the server accepts it.
            PlayerController.OwningProxy.CallCmdSendSelection(type, unitEquippedItems.AbilitiesAsBytes);
        }
        
        /// <summary>
        /// Sends the currently selected unit type to the server
        /// </summary>
        /// <param name="type"></param>
        /// <param name="unitEquippedItems"></param>
        public void OverrideSelectedUnit(UnitType type, UnitEquippedItems unitEquippedItems)
        {
            if (unitEquippedItems == null)
            {
                unitEquippedItems = new UnitEquippedItems(type, new AbilityType[1]);
            }

            // Only stores an override on the server. No spawn happens until the auto-select
            // timeout uses it.
            PlayerController.OwningProxy.CallCmdOverrideSelection(type, unitEquippedItems.AbilitiesAsBytes);
        }

        #endregion
        #region Client
        /// <summary>
        /// Event triggered after a selection is made by the player
        /// </summary>
        public event Action<UnitType> SelectedUnit;

        /// <summary>
        /// Registers the events sent from the server
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            // Message ids 50 and 51 must match the ids the server sends on, for the screen and the
            // start countdown.
            connectionToServer.RegisterHandler((short)50, (msg) => ShowUnitSelection(msg.ReadMessage<ShowUnitSelectionScreenMessage>()));
            connectionToServer.RegisterHandler((short)51, (msg) => ShowGameStarting(msg.ReadMessage<GameStartingMessage>()));
        }

        private void ShowGameStarting(GameStartingMessage message)
        {
            if (!isServer)
            {
                // If we are making our own server then don't do this, because for some reason the client actually does the time update and we
                // get double counting
                message.Time -= NetworkUtil.GetDelay(connectionToServer, message.ServerTimestamp);
            }
   
            MonoSingleton<UnitSelectionUIController>.instance.ShowGameStarting(message);
        }

        public void SetMonsterOverride()
        {
            PlayerController.OwningProxy.CallCmdSetMonsterOverride();
        }

        #endregion

        private void OnDestroy()
        {
            // Clears subscribers so handlers on destroyed objects are not kept alive or called
            // after teardown.
            SelectedUnit = null;
            UnitSelectionScreenShown = null;
        }
    }
}
