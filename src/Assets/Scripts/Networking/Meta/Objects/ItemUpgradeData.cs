namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Price (Cash) and number of copies (Amount) the next level of an item needs.
    /// </summary>
    public class ItemUpgradeData
    {
        public int Cash { get; set; }

        public int Amount { get; set; }
    }
}
