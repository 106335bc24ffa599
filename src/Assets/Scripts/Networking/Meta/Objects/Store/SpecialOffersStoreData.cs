namespace Assets.Scripts.Networking.Meta.Objects.Store
{
    /// <summary>
    /// The current special offers and the seconds until they change.
    /// </summary>
    public class SpecialOffersStoreData
    {
        public InternalStorePackageData[] Packages { get; set; }

        public int TimeUntilRefresh { get; set; }
    }
}
