namespace Assets.Scripts.Types
{
    /// <summary>
    /// Network message ids, cast to short. Damage to game objects uses GameNetworkMessageType's
    /// DamageInflicted code (53), which no other message takes.
    /// </summary>
    public enum MessageType : short
    {
        DamageInflictedToGameObject = (short)GameNetworkMessageType.DamageInflicted
    }
}
