namespace Assets.Scripts.Networking.Meta.Objects.Store
{
    /// <summary>
    /// A package bought with the game's own currency, named by PriceType.
    /// </summary>
    public class InternalStorePackageData : BaseStorePackageData
    {
        public string PriceType { get; set; }
    }
}
