/*
 * Narrator popup request: the shared blocker options plus the text to display.
 */
namespace Assets.Scripts.Tutorial.Popups
{
    public class NarratorPopupRequest : TutorialPopupBaseRequest
    {
        public string PopupText { get; set; }
    }
}
