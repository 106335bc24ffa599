namespace Assets.Scripts.Tutorial.Types
{
    /// <summary>
    /// Animator triggers of the tutorial controller. A step's completion and failure are the Advance
    /// and Fail triggers under the names TutorialStepBehaviour uses.
    /// </summary>
    public enum TutorialTriggerType
    {
        Advance,
        Fail,
        Stop,
        TutorialStepCompleteTriggerType = Advance,
        TutorialStepFailTriggerType = Fail
    }
}
