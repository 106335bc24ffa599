namespace Assets.Scripts.Networking.Meta.Objects.Store
{
    /// <summary>
    /// A package bought through the app store; ExternalCode is the store's product id.
    /// </summary>
    public class IapStorePackageData : BaseStorePackageData
    {
        public string ExternalCode { get; set; }
    }
}
