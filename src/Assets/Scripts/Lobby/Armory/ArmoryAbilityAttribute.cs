/*
 * Shows one ability attribute in the armory UI: icon, name, current value and the change the next
 * level would bring. Bind chooses the attribute and clears the texts; RefreshData, which needs
 * Bind first, computes the value for the player's level with some types scaled by 100, and shows
 * the upgrade difference only when allowed. RunAttributeValueFromZero counts the shown number up
 * from zero to the stored value.
 */
using System;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Abilities;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityAttribute : MonoBehaviour
    {
        /// <summary>
        /// Seconds the count-up in RunAttributeValueFromZero takes.
        /// </summary>
        private const float RUNNING_NUMBER_TIME = 1f;

        [SerializeField, Tooltip("The attribute type image component")]
        private Image _attributeImage = null;

        [SerializeField, Tooltip("The progress bar text component")]
        private TextMeshProUGUI _valueText = null;

        [SerializeField, Tooltip("The upgrade progress bar text component")]
        private TextMeshProUGUI _upgradeValueText = null;

        [SerializeField, Tooltip("The name of the attribute")]
        private TextMeshProUGUI _name = null;

        [SerializeField, Tooltip("The name of the attribute")]
        private GameObject _atttributeData = null;

        private SimpleAttributeType _attributeType;
        private SimpleAbilityAttribute _attribute;
        private bool _isInArmory;

        /// <summary>
        /// Both keep GetMultiplier's factor; for Cooldown, _currentValue keeps it but
        /// _currentUpgradeValue is already divided by 100.
        /// </summary>
        private float _currentUpgradeValue;
        private float _currentValue;

        public float CurrentUpgradeValue
        {
            get => _currentUpgradeValue;
        }

        public float CurrentValue
        {
            get => _currentValue;
        }

        public SimpleAttributeType AttributeType
        {
            get => _attributeType;
        }

        /// <summary>
        /// Only stores the attribute and resets the texts; values appear after RefreshData. The
        /// name field may be unset.
        /// </summary>
        public void Bind(SimpleAbilityAttribute attribute, bool isInArmory = false)
        {
            if (_name != null)
            {
                var attributeName = attribute.Type.ToString();
                _name.text = attributeName;
            }

            _isInArmory = isInArmory;
            _attributeType = attribute.Type;
            _attribute = attribute;
            _valueText.text = "0";
            _upgradeValueText.text = string.Empty;
            SetIcon();
        }

        /// <summary>
        /// With no item data it uses level 1 and AbilityType.None and hides the upgrade text. The
        /// upgrade text shows when an upgrade is affordable or showUpgradeValueOverride is set;
        /// setTextValue false updates the stored value only.
        /// </summary>
        public void RefreshData(ArmoryItemData abilityData, bool showUpgradeValueOverride = false, bool setTextValue = true)
        {
            if (_attribute == null) return;

            var multiplicationFactor = GetMultiplier();

            if (abilityData != null)
            {
                // Calculate's result goes through ToString and float.Parse, then the multiplier,
                // e.g. Damage 0.25 becomes 25.
                _currentValue = float.Parse(_attribute.Calculate(abilityData.Level, abilityData.Id).ToString()) * multiplicationFactor;

                if (abilityData.HasEnoughItemsForUpgrade || showUpgradeValueOverride)
                {
                    SetUpgradeValue(abilityData.Level, abilityData.Id);
                }
                else
                {
                    _upgradeValueText.gameObject.SetActive(false);
                }
            }
            else
            {
                _currentValue = float.Parse(_attribute.Calculate(1, AbilityType.None).ToString()) * multiplicationFactor;
                _upgradeValueText.gameObject.SetActive(false);
            }

            if (setTextValue)
            {
                //proper setup of cooldown value
                var currentValue = _currentValue;

                // Cooldown was multiplied by 100 in GetMultiplier and is divided back here, so 1.5
                // is stored as 150 and shown as 1.5.
                if (AttributeType == SimpleAttributeType.Cooldown)
                {
                    currentValue = currentValue / 100;
                }

                SetAttribteText(currentValue);
            }
        }

        /// <summary>
        /// Difference between level+1 and the current value, e.g. Damage 0.25 then 0.3 gives +5.
        /// Zero hides the text; positive values get a plus sign, negative ones keep their minus,
        /// with up to three decimals.
        /// </summary>
        private void SetUpgradeValue(int level, AbilityType id)
        {
            var upgradeLevel = level + 1;
            var nextValue = float.Parse(_attribute.Calculate(upgradeLevel, id).ToString()) * GetMultiplier();
            _currentUpgradeValue = nextValue - _currentValue;

            if (AttributeType == SimpleAttributeType.Cooldown)
            {
                _currentUpgradeValue = _currentUpgradeValue / 100;
            }

            var satisfied = _currentUpgradeValue != 0;

            if (satisfied)
            {
                _upgradeValueText.text = string.Format("{0}{1:N2}", _currentUpgradeValue > 0 ? "+" : string.Empty, _currentUpgradeValue.ToString("0.###"));
            }

            _upgradeValueText.gameObject.SetActive(satisfied);
        }

        /// <summary>
        /// Returns 100 for Damage, Speed, FireRate, Power and Cooldown, 1 for Range, Duration and
        /// Amount, and throws for any other type, which stops RefreshData.
        /// </summary>
        private int GetMultiplier()
        {
            var multiplicationFactor = 1;
            switch (_attribute.Type)
            {
                case SimpleAttributeType.Damage:
                case SimpleAttributeType.Speed:
                case SimpleAttributeType.FireRate:
                case SimpleAttributeType.Power:
                case SimpleAttributeType.Cooldown:
                    multiplicationFactor = 100;
                    break;
                case SimpleAttributeType.Range:
                case SimpleAttributeType.Duration:
                case SimpleAttributeType.Amount:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return multiplicationFactor;
        }

        private void SetIcon()
        {
            _attributeImage.sprite = SpriteManager.instance.GetAttributeImage(_attributeType);
        }

        public void RunAttributeValueFromZero()
        {
            // Animates from zero to the stored value, with the same Cooldown division used in
            // RefreshData.
            var targetValue = AttributeType == SimpleAttributeType.Cooldown ? _currentValue / 100 : _currentValue;
            // Calls SetAttribteText every tween step; without a prior RefreshData the stored value
            // is 0 and the count ends there.
            StartCoroutine(FastTween.Tween(0, targetValue, RUNNING_NUMBER_TIME, SetAttribteText, TweenEases.EaseType.linear));
        }

        /// <summary>
        /// Shows up to two decimals with no trailing zeros, e.g. 12.5 stays 12.5 and 3.14159 shows
        /// as 3.14.
        /// </summary>
        private void SetAttribteText(float value)
        {
            _valueText.text = string.Format("{0:N2}", value.ToString("0.##"));
        }

        public void Reset()
        {
            _attributeImage.gameObject.SetActive(false);
            _name.gameObject.SetActive(false);
            _atttributeData.gameObject.SetActive(false);
        }
    }
}
