using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using UnityEngine;

/// <summary>
/// This behaviour creates the row of army chests at the bottom of the screen.
/// This class is really only responsible for creating and destroying the row,
/// but sets up and configures single chests just after instantiation.
/// 
/// See: ArmyChestButton.cs
/// 
/// Lobby UI > CHEST BUTTON ROW
/// </summary>
public class ArmyChestButtonRow : MonoSingleton<ArmyChestButtonRow>
{
    [SerializeField] private ArmyChestButton _armyChestButtonPrefab;
    [Tooltip("How many army chests the player can have max")]
    [SerializeField, Range(1,6)] private int _chestAmount = 4;

    private readonly List<ArmyChestButton> _buttons = new List<ArmyChestButton>();
    public ArmyChestButton this[int index] { get { return _buttons[index]; } }
    public List<ArmyChestButton> Buttons { get { return _buttons; } }

    public List<ArmyChestButton> GetArmyChestButtonsWithChestType(ChestType chestType)
    {
        return _buttons.Where(x => x.ChestData != null && x.ChestData.ChestType == chestType).ToList();
    }

    protected override void InternalInit()
    {
        for (int i = 0; i < _chestAmount; i++)
        {
            var newButton = Instantiate(_armyChestButtonPrefab);
            newButton.transform.SetParent(transform, false);
            _buttons.Add(newButton);

            newButton.ButtonStateUpdated += OnButtonStateUpdated;
        }
        Init(MetaServerWrapper.LoginResponse.Chests);
    }

    /// <summary>
    /// Get a button that is currently unlocking.
    /// </summary>
    /// <returns>
    /// A button that is currently unlocking, if one exists. Null if the player has no unlocking chest.
    /// </returns>
    public ArmyChestButton GetButtonCurrentlyUnlocking()
    {
        return _buttons.FirstOrDefault(button => button.IsBeingUnlocked);
    }

    /// <summary>
    /// Indicates whether any of the buttons is currently awaiting
    /// a response from the server.
    /// </summary>
    /// <returns>True if any button is currently awaiting a request, false if they're all available.</returns>
    public bool IsAnyButtonAwaitingResponse()
    {
        return _buttons.FirstOrDefault(button => button.IsAwaitingResponse) != null;
    }

    protected override void InternalOnDestroy()
    {
    }

    public void Init(ArmyChestData[] chestData)
    {
        // Every slot is cleared first, so slots missing from the server data end up empty and not
        // stale.
        for (int i = 0; i < _chestAmount; i++)
        {
            _buttons[i].Setup(i, null);
        }

        if (chestData == null)
        {
            return;
        }

        foreach (ArmyChestData armyChestData in chestData)
        {
            // Indices at or above the slot count are logged and skipped. A negative index is not
            // checked and would throw.
            if (armyChestData.Index >= _chestAmount)
            {
                Debug.LogError("Received army chest index greater than the amount of chest slots!");
                continue;
            }
            // Each chest goes into the slot named by its own Index, not by its position in the
            // array. A duplicate index means the later entry wins.
            _buttons[armyChestData.Index].Setup(armyChestData.Index, armyChestData);
        }
    }

    private void OnButtonStateUpdated(ArmyChestButton armyChestButton)
    {
        // If no chest is unlocking, the event reports ChestType.None with zero time left.
        ChestType chestTypeCurrentlyUnlocking = ChestType.None;
        float unlockTimeLeftCurrentlyUnlocking = 0;
        int chestsCurrentlyLocked = 0;
        int chestsCurrentlyReady = 0;
        // Empty slots are not counted. Every other chest is counted once, as unlocking, ready or
        // locked, in that order of precedence.
        foreach (var button in _buttons)
        {
            if (button.ChestData == null || button.ChestData.ChestType == ChestType.None)
            {
                continue;
            }
            if (button.IsBeingUnlocked)
            {
                chestTypeCurrentlyUnlocking = button.ChestData.ChestType;
                // This is the OpenEndTime stored in the chest data, not the timer's live
                // countdown.
                unlockTimeLeftCurrentlyUnlocking = button.ChestData.OpenEndTime;
            }
            else if (button.IsReady)
            {
                chestsCurrentlyReady++;
            }
            else
            {
                chestsCurrentlyLocked++;
            }
        }
        NotificationManager.RegisterNotificationEvent(new ArmyChestNotificationEvent(chestTypeCurrentlyUnlocking, unlockTimeLeftCurrentlyUnlocking, chestsCurrentlyLocked, chestsCurrentlyReady));
    }
}
