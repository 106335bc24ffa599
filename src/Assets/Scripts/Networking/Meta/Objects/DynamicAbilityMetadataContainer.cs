namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// The JSON document that holds every ability's metadata.
    /// </summary>
    public class DynamicAbilityMetadataContainer
    {
        public DynamicAbilityMetadata[] Abilities { get; set; }
    }
}
