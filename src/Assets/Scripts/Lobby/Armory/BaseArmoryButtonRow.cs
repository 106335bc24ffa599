namespace Assets.Scripts.Lobby.Armory
{
    using System;
    using System.Collections.Generic;

    using MideRel.Extensions;

    using UnityEngine;

    /// <summary>
    /// Holds and keeps track of base armory buttons
    /// </summary>
    /// <typeparam name="TArmoryButtonType">The armory button type</typeparam>
    /// <typeparam name="TArmoryButtonIdentifier">The armory button indentifier</typeparam>
    public abstract class BaseArmoryButtonRow<TArmoryButtonType, TArmoryButtonIdentifier> : MonoBehaviour
        where TArmoryButtonType : BaseArmoryButton<TArmoryButtonIdentifier>
    {
        /// <summary>
        /// The armory unit button prefab
        /// </summary>
        [SerializeField]
        private TArmoryButtonType _armoryUnitButtonPrefab;

        /// <summary>Occurs when selected armory button type changed.</summary>
        public event Action<TArmoryButtonIdentifier> SelectedTypeChanged;

        /// <summary>
        /// The button queue
        /// </summary>
        private readonly Queue<TArmoryButtonType> _buttonQueue = new Queue<TArmoryButtonType>();

        /// <summary>
        /// The unit buttons
        /// </summary>
        protected readonly Dictionary<TArmoryButtonIdentifier, TArmoryButtonType> _unitButtons =
            new Dictionary<TArmoryButtonIdentifier, TArmoryButtonType>();

        /// <summary>
        /// The create button.
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <returns>
        /// The <see cref="TArmoryButtonType"/>.
        /// </returns>
        protected TArmoryButtonType CreateButton(TArmoryButtonIdentifier identifier)
        {
            // Pooled buttons are reused before new ones are made.
            var unitButton = this._buttonQueue.Count > 0
                                 ? this._buttonQueue.Dequeue()
                                 : Instantiate(this._armoryUnitButtonPrefab);
            unitButton.transform.SetParent(this.transform, false);
            unitButton.gameObject.SetActive(true);
            unitButton.Setup(identifier);
            // Throws if the identifier already has a button; duplicates in the list are not
            // allowed.
            this._unitButtons.Add(identifier, unitButton);
            unitButton.Clicked += this.ButtonOnClicked;
            return unitButton;
        }

        /// <summary>
        /// Method to clear all the buttons in the armory row
        /// </summary>
        protected void ClearButtons()
        {
            foreach (var unitButton in this._unitButtons.Values)
            {
                unitButton.Cleanup();
                // Cleared buttons are moved under the shared armory container so they leave the
                // row's layout while they wait in the pool.
                unitButton.transform.SetParent(MonoSingleton<ArmoryUiManager>.instance.ArmoryContainer.transform, false);
                unitButton.gameObject.SetActive(false);
                this._buttonQueue.Enqueue(unitButton);
            }

            this._unitButtons.Clear();
        }

        /// <summary>
        /// The button on clicked.
        /// </summary>
        /// <param name="unitType">
        /// The unit type.
        /// </param>
        private void ButtonOnClicked(TArmoryButtonIdentifier unitType)
        {
            // Every button is deselected first so only the clicked one ends up scaled up.
            foreach (var unitButton in this._unitButtons.Values)
            {
                unitButton.SetClicked(false);
            }

            // Listeners are told of the change before the clicked button is enlarged.
            this.SelectedTypeChanged.SafeInvoke(unitType, true);
            var currentUnitButton = this._unitButtons[unitType];
            currentUnitButton.SetClicked(true);
        }

        /// <summary>
        /// The GetBaseArmoryButton
        /// </summary>
        /// <param name="armoryButtonIdentifier">
        /// The armoryButtonIdentifier.
        /// </param>
        /// <returns>
        /// Returns the BaseArmoryButton of the given ArmoryButtonIdentifier. Returns null if not held
        /// </returns>
        public BaseArmoryButton<TArmoryButtonIdentifier> GetBaseArmoryButton(
            TArmoryButtonIdentifier armoryButtonIdentifier)
        {
            // An empty row is reported as an error and returns null.
            if (this._unitButtons.IsNullOrEmpty())
            {
                Debug.LogError("Unit buttons are null");
                return null;
            }

            if (this._unitButtons.TryGetValue(armoryButtonIdentifier, out TArmoryButtonType armoryUnitButton))
            {
                return armoryUnitButton;
            }

            Debug.LogErrorFormat("Did not find army unit button for ArmoryButtonIdentifer: {0}", armoryButtonIdentifier);
            return null;
        }

        /// <summary>
        /// The on destroy.
        /// </summary>
        private void OnDestroy()
        {
            // Drops all listeners so no outside handler stays attached to a destroyed row.
            this.SelectedTypeChanged = null;
        }
    }
}
