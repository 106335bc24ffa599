namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Slot numbers of DynamicAbilityMetadata.Slot.
    /// </summary>
    public static class AbilitySlot
    {
        public const int MainBot = 0;
    }
}
