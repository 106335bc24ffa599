namespace Assets.Scripts.Weapons.Utils
{
    /// <summary>
    /// An ability aimed by tapping the ground: it waits for the tap while IsListeningToTap.
    /// </summary>
    public interface ITappable
    {
        bool IsListeningToTap { get; set; }
    }
}
