/*
 * One button in the unit selection grid, showing a unit's name and portrait and tinting its frame
 * by state. SetUnitButton fills the button in and stores a callback, and OnClick passes this
 * button and its unit type to that callback. The owner decides which button is selected and writes
 * IsSelected back, and every state change reruns SetVisuals.
 */
using System;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.UI;

public class UnitSelectionButtonController : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The Text field for the unit type")]
    private Text _unitNameText = null;

    [Tooltip("The Image component for the unit portrait")]
    [SerializeField]
    private Image _unitPortrait = null;

    [Tooltip("The Image component of the button frame")]
    [SerializeField]
    private Image _frameImage = null;

    [Tooltip("The base color of the button frame")]
    [SerializeField]
    private Color _baseColor = new Color();

    [Tooltip("The 'selected' color of the button frame")]
    [SerializeField]
    private Color _selectedColor = new Color();

    [SerializeField]
    [Tooltip("The 'suggested' color of the button frame")]
    private Color _suggestedColor = new Color();

    [SerializeField]
    [Tooltip("The 'suggested' indication on the button")]
    private GameObject _suggestedIndication = null;

    [Tooltip("The 'selected' indication on the button")]
    [SerializeField]
    private GameObject _selectedIndication = null;

    /// <summary>
    /// SetUnitButton clears the suggested state, and it only affects the frame color when the
    /// button is not selected.
    /// </summary>
    private bool _isSuggested = false;
    private bool _isSelected = false;

    public bool IsSelected
    {
        get { return _isSelected; }

        set
        {
            _isSelected = value;
            SetVisuals();
        }
    }

    private UnitType _unitType;
    private Action<UnitSelectionButtonController, UnitType> _selectUnitTypeAction;

    public void SetUnitButton(string unitName, UnitType unitType, Sprite unitPortraitSprite, Action<UnitSelectionButtonController, UnitType> selectUnitTypeAction)
    {
        _unitNameText.text = unitName;
        _unitPortrait.sprite = unitPortraitSprite;
        _unitType = unitType;
        _isSuggested = false;
        SetVisuals();
        _selectUnitTypeAction = selectUnitTypeAction;
    }

    private void SetVisuals()
    {
        _suggestedIndication.SetActive(_isSuggested);
        _selectedIndication.SetActive(IsSelected);
        // The selected color wins over the suggested one: a button that is both shows both
        // indicators but the selected frame color.
        if (_isSelected)
        {
            _frameImage.color = _selectedColor;
        }
        else
        {
            _frameImage.color = _isSuggested ? _suggestedColor : _baseColor;
        }
    }

    public void OnClick()
    {
        // SetUnitButton must run first; before that the callback is null and this call throws.
        _selectUnitTypeAction(this, _unitType);
    }
}
