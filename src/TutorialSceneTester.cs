using Assets.Scripts.Tutorial.Popups;
using UnityEngine;

/// <summary>
/// Editor helper whose public methods are wired to buttons to try tutorial pointers and popups
/// outside the normal flow.
/// </summary>
public class TutorialSceneTester : MonoBehaviour {
	/// <summary>
	/// Alows buttons in the Editor to play a Hand tap at Joystick position 
	/// </summary>
	public void PlayJoystickHandpointer() {
		// Needs the TutorialUiPointers singleton to exist in the loaded scenes.
		TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.Click);
	}

	/// <summary>
	/// Alows buttons in the Editor to play a Hand tap at MainAbilityButton position 
	/// </summary>
	public void PlayMainAbilityHandpointer() {
		TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
	}

	/// <summary>
	/// Alows buttons in the Editor to Stop the handpointer animation
	/// </summary>
	public void StopHandpointer() {
		TutorialUiPointers.instance.StopHandpointerAnimation();
	}

	/// <summary>
	/// Alows buttons in the Editor to Show the Narrator popup
	/// </summary>
	public void NarratorPopupShow() {
		// Fixed sample text, only for checking how the popup looks.
		var narratorPopupRequest = new NarratorPopupRequest {
			PopupText = "Hello, Sample Tester!",
		};

		TutorialPopups.instance.ShowNarratorPopup(narratorPopupRequest);
	}

	/// <summary>
	/// Alows buttons in the Editor to Close the Narrator popup
	/// </summary>
	public void NarratorPopupClose() {
		TutorialPopups.instance.CloseNarratorPopup();
	}
}
