namespace Assets.Scripts.Types
{
    /// <summary>
    /// Player input events the server logs.
    /// </summary>
    public enum InputEventType
    {
        BadInputReceived,
        EmptyInputReceived,
        NonEmptyInputReceived,
        GeneralInputReceived,
        NoneIdleInputReceived
    }
}
