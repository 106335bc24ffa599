/*
 * Writes a player's avatar sprite and name into the panel's serialized UI elements. Each setter
 * assigns one field and does no checks.
 */
using UnityEngine;
using Assets.Scripts.Managers;
using UnityEngine.Networking;
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Units;

/// <summary>
/// Displays and updates an individual player panel
/// </summary>
public class PlayerPanelUI : MonoBehaviour {

    /// <summary>
    /// These references must be assigned in the Inspector, because the setters use them directly.
    /// </summary>
    [SerializeField, Tooltip("The text displaying the player's username")]
    private UnityEngine.UI.Text _playerNameText;

    [Tooltip("The text displaying the player's level")]
    [SerializeField]
    private UnityEngine.UI.Text _playerLevelNumberText;

    [Tooltip("The image displaying the player's avatar")]
    [SerializeField]
    private UnityEngine.UI.Image _playerAvatar;

    public void SetPlayerAvatar(Sprite avatarSprite)
    {
        _playerAvatar.sprite = avatarSprite;
    }

    public void SetPlayerName(string name)
    {
        _playerNameText.text = name;
    }
}
