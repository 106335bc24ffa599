namespace Assets.Scripts.Lobby.Armory
{
    using UnityEngine;

    /// <summary>
    /// Class that holds methods for handling the countdown text object that appears in the unit selection screen when selecting units during assault mode
    /// </summary>
    public class ArmoryUnitSelectionCountdown : MonoBehaviour
    {
        /// <summary>
        /// The selection duration text
        /// </summary>
        [SerializeField]
        private TimerText _selectionDurationText;

        /// <summary>
        /// Method that is called when the text countdown should be shown
        /// </summary>
        /// <param name="duration"> The duration of time for the countdown </param>
        public void Show(float duration)
        {
            // A zero or negative duration hides the countdown instead of starting it.
            if (duration > 0)
            {
                this.gameObject.SetActive(true);
                // The countdown hides this object itself when it finishes.
                this._selectionDurationText.StartCountdown(duration, () => { this.gameObject.SetActive(false); }, true, 0.2f, 0.8f);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The method for hiding the text countdown object
        /// </summary>
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
