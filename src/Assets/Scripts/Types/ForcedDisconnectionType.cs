namespace Assets.Scripts.Types
{
    /// <summary>
    /// Why the server dropped a client; sent as Int32 in ForceDisconnectionMessage.
    /// </summary>
    public enum ForcedDisconnectionType
    {
        General,
        Idle,
        NormalDisconnection,
        ShouldReconnect,
        Timeout,
        WrongCredentials,
        WrongVersion,
        ConnectedFromAnotherDevice
    }
}
