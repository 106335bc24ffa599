namespace Assets.Scripts.Lobby.Armory
{
    using System.Linq;

    using Assets.Scripts.Units;
    using MideRel.Extensions;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Holds and keeps track of the army unit buttons
    /// </summary>
    public class ArmoryUnitButtonRow : BaseArmoryButtonRow<ArmoryUnitButton, UnitType>
    {
        /// <summary>
        /// The index of the unitbutton that should be the visible to bottom of the scroll rect
        /// </summary>
        private const int VISIBLE_SCROLL_RECT_BOTTON_UNIT_BUTTON_INDEX = 4;

        /// <summary>
        /// Top scroll rect normalized value
        /// </summary>
        private const float SCROLL_RECT_TOP_VALUE = 1;
        /// <summary>
        /// Bottom scroll rect normalized value
        /// </summary>
        private const float SCROLL_RECT_BOTTOM_VALUE = 0;

        /// <summary>
        /// The scroll component
        /// </summary>
        [SerializeField] private ScrollRect _scrollRect;

        /// <summary>
        /// The selectable unit types
        /// </summary>
        private UnitType[] _selectableUnitTypes;

        /// <summary>
        /// Setup the row with the given unit types
        /// </summary>
        /// <param name="isMonsterSelection">
        /// The is monster selection.
        /// </param>
        /// <param name="previousSelectedUnitType">
        /// The previous selected unit type.
        /// </param>
        public void Setup(bool isMonsterSelection, UnitType? previousSelectedUnitType)
        {
            this.ClearButtons();
            // The position is forced to the top both before and after choosing the unit list, so
            // the row starts at the top whichever list is shown.
            this.ResetUnitRowPosition(SCROLL_RECT_TOP_VALUE);

            this._selectableUnitTypes = !isMonsterSelection ? Managers.UnitSelectionManager.SelectableArmyUnitTypes : Managers.UnitSelectionManager.SelectableMonsterUnitTypes;

            this.ResetUnitRowPosition(SCROLL_RECT_TOP_VALUE);

            for (var i = 0; i < this._selectableUnitTypes.Length; i++)
            {
                var button = this.CreateButton(this._selectableUnitTypes[i]);
                // Selects the previously chosen unit when one is given, otherwise the first unit.
                // If the previous unit is not in this list, nothing is selected.
                if ((previousSelectedUnitType.HasValue
                        && (this._selectableUnitTypes[i] == previousSelectedUnitType.Value))
                    || (!previousSelectedUnitType.HasValue && (i == 0)))
                {
                    // Runs after CreateButton has registered the button and hooked Clicked, so the
                    // row's handler finds it in _unitButtons.
                    button.OnClicked();
                }
            }
        }
        
        /// <summary>
        /// The Reset unit row position
        /// </summary>
        /// <param name="targetPosition">
        /// The target position.
        /// </param>
        private void ResetUnitRowPosition(float targetPosition)
        {
            // Layout is flushed before and after setting the position so the scroll rect uses the
            // current content size and the new position is drawn at once.
            Canvas.ForceUpdateCanvases();
            this._scrollRect.verticalNormalizedPosition = targetPosition;
            Canvas.ForceUpdateCanvases();
        }
        
        /// <summary>
        /// Resets the unit row position to added unit button
        /// </summary>
        /// <param name="unitType">Held unit type to modify position towards</param>
        public void ResetUnitRowPositionToUnitButton(UnitType unitType)
        {
            // Throws KeyNotFoundException if the unit type has no button in the current row.
            var unitButton = this._unitButtons[unitType];
            // The index comes from the dictionary's value order, which matches insertion order
            // only while no buttons have been removed since the last clear.
            var index = this._unitButtons.Values.ToList().GetIndexOf(unitButton);
            // Buttons at index 0 to 4 are shown by scrolling to the top; any later button scrolls
            // the row to the bottom.
            var targetPosition = index <= VISIBLE_SCROLL_RECT_BOTTON_UNIT_BUTTON_INDEX ? SCROLL_RECT_TOP_VALUE : SCROLL_RECT_BOTTOM_VALUE;
            this.ResetUnitRowPosition(targetPosition);
        }

        /// <summary>
        /// Refreshes all the unit buttons
        /// </summary>
        public void Refresh()
        {
            foreach (var unitButton in this._unitButtons)
            {
                unitButton.Value.Refresh();
            }
        }
    }
}
