namespace Assets.Scripts.Analytics.Events.Data
{
    /// <summary>
    /// An army chest opened early with gems, as analytics reports it.
    /// </summary>
    public class OpenedArmyChestWithGemsData
    {
        public int Index { get; set; }

        public int PaidGems { get; set; }

        public int RemainingTime { get; set; }
    }
}
