/*
 * Re-publishes the network start callbacks (server, client, local player, and client once a local
 * player controller is assigned) as C# events for components that are not network behaviours. Each
 * override runs the base handler first and then raises its event. Destroying the object clears all
 * four events.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
  public class CobraNetworkInterface : CobraNetworkBehaviour
  {
    public event Action StartClient;
    public event Action StartServer;
    public event Action StartLocalPlayer;
    public event Action StartClientWithLocalPlayerControllerAssigned;

    /// <summary>
    /// Dropping every subscriber here means the interface keeps no references to listeners after it
    /// is destroyed.
    /// </summary>
    protected override void OnInternalDestroy()
    {
      StartClient = null;
      StartServer = null;
      StartLocalPlayer = null;
      StartClientWithLocalPlayerControllerAssigned = null;
    }

    public override void OnStartServer()
    {
      base.OnStartServer();
      StartServer.SafeInvoke(true);
    }

    public override void OnStartClient()
    {
      base.OnStartClient();
      StartClient.SafeInvoke(true);
    }

    public override void OnStartLocalPlayer()
    {
      base.OnStartLocalPlayer();
      StartLocalPlayer.SafeInvoke(true);
    }

    protected override void OnStartClientWithLocalPlayerControllerAssigned()
    {
      base.OnStartClientWithLocalPlayerControllerAssigned();
      StartClientWithLocalPlayerControllerAssigned.SafeInvoke(true);
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
      // Nothing of its own is ever written, so flag stays false and only the base dirty result is
      // returned.
      var flag = default(bool);
      var base_flag = base.OnSerialize(writer, forceAll);
      return flag || base_flag;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
      base.OnDeserialize(reader, initialState);
    }
  }
}
