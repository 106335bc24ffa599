/*
 * Network sender whose payload is written by an assignable callback; with no callback set,
 * WriteMessage returns false and writes nothing.
 */
using System;
using UnityEngine.Networking;

public class CallbackNetworkSender : NetworkSender
{
    public Func<NetworkWriter, bool> WriteMessageCallback;

    public CallbackNetworkSender() : base() { }

    protected override bool WriteMessage(NetworkWriter writer)
    {
        return WriteMessageCallback != null && WriteMessageCallback(writer);
    }
}
