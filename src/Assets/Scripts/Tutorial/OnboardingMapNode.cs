namespace Assets.Scripts.Tutorial
{
    /// <summary>
    /// The scenes the onboarding (tutorial) moves through, by build index.
    /// </summary>
    public static class OnboardingMapNode
    {
        public const int MetaLobby = (int)SceneIndexEnum.MetaScene;
    }
}
