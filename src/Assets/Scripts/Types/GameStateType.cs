namespace Assets.Scripts.Types
{
    /// <summary>
    /// States of the game's state machine, synced to clients as Int32.
    /// </summary>
    public enum GameStateType
    {
        StartingGameServer,
        UnitSelection,
        RoundInitialization,
        Running,
        RoundOver,
        RestartRound,
        Intermission
    }
}
