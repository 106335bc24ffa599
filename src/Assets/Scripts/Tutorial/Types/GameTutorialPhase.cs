namespace Assets.Scripts.Tutorial.Types
{
    /// <summary>
    /// Game tutorial track, sent to the meta server as int. The phase names the last one completed, so
    /// FirstGame (the player still has the first tutorial game ahead) is New.
    /// </summary>
    public enum GameTutorialPhase
    {
        New = 0,
        PlaySoldier = 1,
        PlayHelicopter = 2,
        DefendCity = 3,
        PlayMonster = 4,
        Completed = 5,
        FirstGame = New
    }
}
