using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends a message at a steady rate for the object it is added to: each tick the subclass
/// writes the message, and a tick with nothing to say sends nothing. By default the message goes
/// from the server to the owner's client (from a client, to the server).
/// </summary>
public abstract class NetworkSender : MonoBehaviour
{
    private Component _owner;
    private float _updateRate;
    private bool _persistent;

    protected NetworkWriter NetworkWriter { get; private set; }
    protected int Channel { get; private set; }

    protected NetworkSender()
    {
        NetworkWriter = new NetworkWriter();
        Channel = NetworkChannels.ALL_COST_DELIVERY;
    }

    /// <summary>
    /// A persistent sender sends every updateRate seconds until it is destroyed; any other sends
    /// once, after updateRate seconds, and goes.
    /// </summary>
    public static T AddToGameObject<T>(Component owner, float updateRate, bool persistent) where T : NetworkSender
    {
        T sender = owner.gameObject.AddComponent<T>();
        sender._owner = owner;
        sender._updateRate = updateRate;
        sender._persistent = persistent;
        return sender;
    }

    /// <returns>False when there is nothing to send this tick.</returns>
    protected abstract bool WriteMessage(NetworkWriter writer);

    protected virtual void Start()
    {
        if (_persistent)
        {
            InvokeRepeating("SendTick", _updateRate, _updateRate);
        }
        else
        {
            Invoke("SendTick", _updateRate);
        }
    }

    private void SendTick()
    {
        SendData();
        if (!_persistent)
        {
            Destroy(this);
        }
    }

    protected virtual void SendData()
    {
        NetworkConnection connection = GetOwnerConnection();
        if (connection == null || !connection.isReady || !WriteMessage(NetworkWriter))
        {
            return;
        }

        connection.SendWriter(NetworkWriter, Channel);
    }

    private NetworkConnection GetOwnerConnection()
    {
        NetworkBehaviour networkBehaviour = _owner as NetworkBehaviour;
        if (networkBehaviour != null)
        {
            return NetworkServer.active ? networkBehaviour.connectionToClient : networkBehaviour.connectionToServer;
        }

        INetworkBehaviour nestedObject = _owner as INetworkBehaviour;
        if (nestedObject != null)
        {
            return NetworkServer.active ? nestedObject.connectionToClient : nestedObject.connectionToServer;
        }

        return null;
    }
}
