namespace Assets.Scripts.Tutorial
{
    /// <summary>
    /// The scenes the onboarding (tutorial) moves through, by build index. UI elements the tutorial's hand points
    /// at, in the lobby and in the game alike, register once MetaLobby has loaded: the tutorial elements scene,
    /// which holds the hand pointer (a first tutorial game runs without the lobby scene ever loading).
    /// </summary>
    public static class OnboardingMapNode
    {
        public const int MetaLobby = Scenes.TutorialElements;
    }
}
