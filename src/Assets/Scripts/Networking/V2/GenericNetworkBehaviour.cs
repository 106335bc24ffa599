/*
 * Base component that finds the CobraNetworkInterface under its root and hooks its virtual start
 * methods to that interface's events. It also forwards connection and role properties, so plain
 * MonoBehaviours can act like network behaviours.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
  [RequireComponent(typeof(CobraNetworkInterface))]
  public class GenericNetworkBehaviour : MonoBehaviour
  {
    protected CobraNetworkInterface Network { get; private set; }

    protected virtual void Awake()
    {
      // The search starts at the hierarchy root, so the interface found may sit on any object
      // under that root, not only this one.
      Network = transform.root.GetComponentInChildren<CobraNetworkInterface>();
      Network.StartClient += OnStartClient;
      Network.StartServer += OnStartServer;
      Network.StartLocalPlayer += OnStartLocalPlayer;
    }

    public NetworkConnection connectionToServer { get { return Network.connectionToServer; } }

    public bool isClient { get { return Network.isClient; } }

    public bool isServer { get { return Network.isServer; } }

    public bool isLocalPlayer { get { return Network.isLocalPlayer; } }

    protected NetworkConnection connectionToClient { get { return Network.connectionToClient; } }

    public virtual void OnStartClient()
    {
    }

    public virtual void OnStartServer()
    {
    }

    public virtual void OnStartLocalPlayer()
    {
    }
  }
}
