/*
 * Options shared by tutorial popup requests: whether the background blocker is shown and whether
 * it takes clicks.
 */
namespace Assets.Scripts.Tutorial.Popups
{
    public abstract class TutorialPopupBaseRequest
    {
        public bool ShowBackgroundBlocker { get; set; }
        public bool IsBackgroundBlockerClickable { get; set; }
    }
}
