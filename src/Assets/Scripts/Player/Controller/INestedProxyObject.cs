namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// A part of a player's objects that answers to the player's proxy.
    /// </summary>
    public interface INestedProxyObject
    {
        PlayerProxy OwningProxy { get; }

        void BindToProxy(PlayerProxy proxy);
    }
}
