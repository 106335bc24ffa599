namespace Assets.Scripts.Networking.Meta.Objects.Store
{
    /// <summary>
    /// A store package: its id, price and contents.
    /// </summary>
    public class BaseStorePackageData
    {
        public string Id { get; set; }

        public float Price { get; set; }

        public BasePackageContentData[] Items { get; set; }
    }
}
