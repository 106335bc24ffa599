namespace Assets.Scripts.Networking.Meta.Objects.Store
{
    /// <summary>
    /// One kind of content in a store package.
    /// </summary>
    public class BasePackageContentData
    {
        public string Type { get; set; }

        public string Name { get; set; }

        public int Amount { get; set; }
    }
}
