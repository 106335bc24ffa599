namespace Assets.Scripts.Types
{
    /// <summary>
    /// Timed stat modifiers. Contiguous from 0: the values index arrays and a bit mask, and go on the wire
    /// as a byte.
    /// </summary>
    public enum TemporalStatModifierType : byte
    {
        Speed = 0,
        DamageDone,
        DamageReceived,
        HealthRegeneration,
        Freeze,
        Burrow,
        RotationLock,
        MovementLock,
        AbilityInputLock,
        MovementInputLock,
        ForwardBoosters
    }
}
