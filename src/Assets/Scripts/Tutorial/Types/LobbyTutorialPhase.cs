namespace Assets.Scripts.Tutorial.Types
{
    /// <summary>
    /// Lobby tutorial track, sent to the meta server as int.
    /// </summary>
    public enum LobbyTutorialPhase
    {
        New = 0,
        UnlockTutorialChest = 1,
        UpgradeAbility = 2,
        UnlockMonsterChest = 3,
        WaitingForGamePhaseCompletion = 4,
        Completed = 5
    }
}
