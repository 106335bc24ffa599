using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The armory unit info.
/// </summary>
public class ArmoryUnitInfo : MonoBehaviour
{
    /// <summary>
    /// The title.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI _title;

    /// <summary>
    /// The unit name.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI _unitName;

    /// <summary>
    /// The special ability name.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI _specialAbilityName;

    /// <summary>
    /// The special ability image.
    /// </summary>
    [SerializeField]
    private Image _specialAbilityImage;

    /// <summary>
    /// The set selected unit info.
    /// </summary>
    /// <param name="unitType">
    /// The unit type.
    /// </param>
    public void SetSelectedUnitInfo(UnitType unitType)
    {
        this.SetTexts(unitType);
        this.SetButtonImage();
    }

    /// <summary>
    /// The set button image.
    /// </summary>
    private void SetButtonImage()
    {
        try
        {
            // The sprite is looked up by the displayed ability name, so it depends on SetTexts
            // having run first.
            var imagePath = "UI/Textures/AbilityButtons/" + this._specialAbilityName.text;
            var ability1Sprite = Resources.Load<Sprite>(imagePath);

            // Units with no matching sprite, such as those with an empty ability name, hide the
            // image rather than keep the last unit's sprite.
            if (!ability1Sprite)
            {
                this._specialAbilityImage.enabled = false;
                return;
            }

            this._specialAbilityImage.sprite = ability1Sprite;
            this._specialAbilityImage.enabled = true;
        }
        catch
        {
        }
    }

    /// <summary>
    /// The set texts.
    /// </summary>
    /// <param name="unitType">
    /// The unit type.
    /// </param>
    private void SetTexts(UnitType unitType)
    {
        this._title.text = MonoSingleton<ArmoryUiManager>.instance.IsMonsterSelection ? "Monsters" : "Army";
        this._unitName.text = MonoSingleton<DisplayNameManager>.instance.GetUnitName(unitType);
        this._specialAbilityName.text = this.GetSpecialAbilityName(unitType);
    }

    /// <summary>
    /// The get special ability name.
    /// </summary>
    /// <param name="unitType">
    /// The unit type.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    private string GetSpecialAbilityName(UnitType unitType)
    {
        // Unit types not listed here get an empty name, which hides the special ability image.
        var abilityName = string.Empty;

        switch (unitType)
        {
            case UnitType.Bruiser:
                abilityName = "Swipe";
                break;
            case UnitType.Soldier:
                abilityName = "Blink";
                break;
            case UnitType.JetFighter:
                abilityName = "Boost";
                break;
            case UnitType.Helicopter:
                abilityName = string.Empty;
                break;
            case UnitType.Artillery:
                abilityName = string.Empty;
                break;
            case UnitType.Engineer:
                abilityName = "Blink";
                break;
            case UnitType.Mech:
                abilityName = "Boost";
                break;
            case UnitType.Crawler:
                abilityName = "Bite";
                break;
            case UnitType.Medic:
                abilityName = "Blink";
                break;
        }

        return abilityName;
    }
}
