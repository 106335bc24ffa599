using UnityEngine.Networking;

namespace Assets.Scripts.Networking.Interfaces
{
    /// <summary>
    /// One rule of who may observe a networked object; the object is sent to a connection only when
    /// every registered rule lets it.
    /// </summary>
    public interface IObserverChecker
    {
        bool CanObserverSeeMe(NetworkConnection connection);
    }
}
