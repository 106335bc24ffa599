/*
 * Armory confirm button built on BaseConfirmButton, holding a serialized UI Text reference and a
 * two-flag Setup method.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory {
    public class ArmoryConfirmButton : BaseConfirmButton {
        [SerializeField]
        private Text _text;

        public void Setup(bool isArmory, bool isAbilitySelection) {
        }
    }
}
