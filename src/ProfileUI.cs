/*
 * Shows one player's profile: unit portrait, frame and in-round rank. A new unit sets the portrait
 * and an army or monster frame, and a death swaps in a dead look. The white tint applied for each
 * new unit undoes the grey tint used when no dead frame is assigned. Only army units show the rank
 * container.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;

/// <summary>
/// The part of the profile UI that is owned by one specific player
/// </summary>
public class ProfileUI : MonoBehaviour {
    [SerializeField]
    [Tooltip("Portrait image of the unit")]
    private Image _portraitSprite;

    [SerializeField]
    [Tooltip("In round score container object")]
    private GameObject _inRoundScoreContainer;

    [SerializeField]
    [Tooltip("Player's relative rank in scores")]
    private Text _playerRelativeRankText;

    [SerializeField]
    [Tooltip("Total amount of army units in game")]
    private Text _totalArmyUnitsText;

    [SerializeField]
    [Tooltip("Profile frame image")]
    private Image _edgeImage;

    [SerializeField]
    [Tooltip("Profile background image")]
    private Image _backgroundImage;

    [SerializeField]
    [Tooltip("Profile frame image to use for army units")]
    private Sprite _armyProfileFrame;

    [SerializeField]
    [Tooltip("Profile frame image to use for monster units")]
    private Sprite _monsterProfileFrame;

    [SerializeField]
    [Tooltip("Profile frame image to use for dead player")]
    private Sprite _deadProfileFrame;

    private const string PORTRAIT_RESOURCE_PATH = "Portraits/{0}";

    public void SetRank(byte relativeRank, byte totalPlayers) {
        _playerRelativeRankText.text = relativeRank.ToString();
        _totalArmyUnitsText.text = totalPlayers.ToString();
    }

    public void SetUnit(global::Assets.Scripts.Units.UnitType unit) {
        // A missing sprite logs an error and leaves the previous portrait untouched.
        var sprite = SpriteManager.instance.GetUnitImage(unit);
        if (sprite == null) {
            Debug.LogError("Couldn't find portrait pic for " + unit);
            return;
        }

        // Missing image references return without a message and also leave the portrait unchanged.
        if (_portraitSprite == null || _backgroundImage == null) {
            return;
        }

        _portraitSprite.enabled = true;
        _portraitSprite.sprite = sprite;
        _backgroundImage.color = Color.white;
        // The rank texts are shown only for army unit types.
        _inRoundScoreContainer.SetActive(unit.IsArmyUnitType());
        _backgroundImage.sprite =  unit.IsArmyUnitType() ? _armyProfileFrame : _monsterProfileFrame;
    }

    public void SetDead()
    {
        // Returns when the background image or its object has been destroyed.
        if (_backgroundImage == null || !_backgroundImage || !_backgroundImage.gameObject)
        {
            return;
        }

        // With no dead frame assigned, the frame keeps its sprite and is tinted half grey (0.5,
        // 0.5, 0.5). Otherwise the sprite is swapped and the current tint is kept.
        if (_deadProfileFrame == null) {
            _backgroundImage.color = new Color(.5f, .5f, .5f, 1);
        } else {
            _backgroundImage.sprite = _deadProfileFrame;
        }
    }

    /// <summary>
    /// Only the portrait is hidden; the frame, tint and rank container keep their state until the
    /// next SetUnit.
    /// </summary>
    public void HideUnit() {
        _portraitSprite.enabled = false;
    }

    public void SetEdgeVisibility(bool isVisible) {
        _edgeImage.gameObject.SetActive(isVisible);
    }
}
