namespace Assets.Scripts.Networking.Meta.Objects.Chests
{
    /// <summary>
    /// Monster wins collected toward the monster chest.
    /// </summary>
    public class MonsterChestData : BaseChestData
    {
        public int Wins { get; set; }
    }
}
