namespace Assets.Scripts.Networking.Meta.Objects.Chests
{
    /// <summary>
    /// Crown points collected toward the crown chest.
    /// </summary>
    public class CrownChestData : BaseChestData
    {
        public int Points { get; set; }
    }
}
