/*
 * A plain MonoBehaviour that answers the INetworkBehaviour queries for connections, server or
 * client role, local player and authority by forwarding each one to the PlayerProxy it is bound
 * to.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    public class NestedProxyObject : MonoBehaviour, INestedProxyObject, INetworkBehaviour
    {
        public PlayerProxy OwningProxy { get; private set; }
        
        public NetworkConnection connectionToClient => OwningProxy.connectionToClient;
        public NetworkConnection connectionToServer => OwningProxy.connectionToServer;

        public bool isServer => OwningProxy.isServer;
        public bool isClient => OwningProxy.isClient;
        public bool isLocalPlayer => OwningProxy.isLocalPlayer;
        public bool hasAuthority => OwningProxy.hasAuthority;


        /// <summary>
        /// Must be called before any forwarding property is read; until then OwningProxy is null
        /// and each of them throws NullReferenceException.
        /// </summary>
        public void BindToProxy(PlayerProxy newOnwer)
        {
            OwningProxy = newOnwer;
        }

        /// <summary>
        /// Empty hooks that subclasses override.
        /// </summary>
        public virtual void OnStartServer(){}
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartClient(){}

        GameObject INetworkBehaviour.gameObject => gameObject;
    }

}
