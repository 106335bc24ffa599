using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using static MideRel.Utils.JBMonoHelper;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A network related utility class
/// </summary>
public static class NetworkUtil
{
    /// <summary>
    /// Returns the delay between myself and the local player, if it exists.
    /// This function is a bit hacky, because it assume the server will send the local player first, so the server's
    /// connection timestamp is very similar to the local player's timestamp
    /// </summary>
    public static float GetDelayForLocalPlayer(int remoteConnectionTimestamp)
    {
        // The server, or a client with no local player connection, has no delay to measure and
        // gets 0.
        if (WelrenexNetworkManager.IsServer || PlayerControllerClient.Me == null || PlayerControllerClient.Me.connectionToServer == null)
            return 0;

        return GetDelay(PlayerControllerClient.Me.connectionToServer, remoteConnectionTimestamp);
    }

    /// <summary>
    /// Returns the delay in seconds between the sender and The local player
    /// </summary>
    /// <param name="connection">The sender's actual connection</param>
    /// <param name="remoteConnectionTimestamp">The sender's connection creation timestamp</param>
    public static float GetDelay(NetworkConnection connection, int remoteConnectionTimestamp)
    {
        if (connection == null)
        {
            Debug.LogWarning("Received null connection!");
            return 0;
        }

        byte error;
        // The transport reports milliseconds, so dividing by 1000 gives seconds; for example 120
        // ms becomes 0.12 s.
        var result = NetworkTransport.GetRemoteDelayTimeMS(connection.hostId, connection.connectionId,
            remoteConnectionTimestamp, out error) / 1000f;
        // Any nonzero transport error throws, carrying the raw error code.
        if (error != 0)
            throw new Exception("Received error code: " + error);

        return result;
    }

    /// <summary>
    /// Returns the round trip time for the given connection.
    /// </summary>
    public static float GetRoundTripTimeInMilliseconds(NetworkConnection connection)
    {
        // A negative hostId means the connection has no transport host to query, so 0 is returned.
        if (connection == null || connection.hostId < 0)
            return 0;

        byte error;
        var result = NetworkTransport.GetCurrentRTT(connection.hostId, connection.connectionId, out error);
        if (error != 0)
            throw new Exception("Received error code: " + error);

        return result;
    }

    /// <summary>
    /// Returns the round trip time for the given connection in seconds
    /// </summary>
    public static float GetRoundTripTimeInSeconds(NetworkConnection connection)
    {
        return GetRoundTripTimeInMilliseconds(connection) / 1000f;
    }

    /// <summary>
    /// Returns the ping for the given connection in milliseconds.
    /// </summary>
    public static float GetPingInMilliseconds(NetworkConnection connection)
    {
        // Ping is taken as half the round trip; for example an RTT of 80 ms gives a ping of 40 ms.
        return GetRoundTripTimeInMilliseconds(connection) / 2f;
    }

    /// <summary>
    /// Returns the ping for the given connection in seconds
    /// </summary>
    public static float GetPingInSeconds(NetworkConnection connection)
    {
        return GetRoundTripTimeInSeconds(connection) / 2f;
    }

    /// <summary>
    /// Fetch the locally spawned copy of a networked object by its NetworkInstanceId with retries.
    /// This method is intended for Clients to use.
    /// </summary>
    /// <param name="id">Network instance ID of the server spawned object.</param>
    /// <param name="callback">Invoked when the local object is found.</param>
    /// <param name="delayTimeBetweenRetries">The time between retries</param>
    public static Coroutine FindLocalClientObject(NetworkInstanceId id, Action<GameObject> callback, int maximumRetries = 3, float delayTimeBetweenRetries = 0.5f)
    {
        // Runs on HelperGameObject. Keep the returned coroutine to stop it through
        // StopFindLocalClientObject.
        return HelperGameObject.StartCoroutine(FindLocalClientObjectInternal(id, callback, maximumRetries, delayTimeBetweenRetries));
    }

    public static void StopFindLocalClientObject(Coroutine coroutine)
    {
        HelperGameObject.StopCoroutine(coroutine);
    }

    /// <summary>
    /// Fetch the locally spawned copy of a networked object by its NetworkInstanceId.
    /// This method is intended for Clients to use.
    /// </summary>
    /// <param name="id">Network instance ID of the server spawned object.</param>
    /// <param name="callback">Invoked when the local object is found.</param>
    /// <param name="delayTimeBetweenRetries">The time between retries</param>
    static IEnumerator FindLocalClientObjectInternal(NetworkInstanceId id, Action<GameObject> callback, int maximumRetries = 3, float delayTimeBetweenRetries = 0.5f)
    {
        if (callback == null)
        {
            Debug.LogError("FindLocalClientObjectInternal called with no callback");
            yield break;
        }

        // Negative retries become 0, so at least one lookup still happens. The delay is at least
        // 0.1 s.
        maximumRetries = Mathf.Max(0, maximumRetries);
        delayTimeBetweenRetries = Mathf.Max(0.1f, delayTimeBetweenRetries);

        var findAttempts = 0;
        GameObject foundObject = null;

        // Makes maximumRetries + 1 lookups in total. With the defaults of 3 and 0.5 s, there are
        // up to 4 lookups, with a wait after each failed one, about 2 s in all before giving up.
        while (findAttempts < maximumRetries + 1)
        {
            foundObject = ClientScene.FindLocalObject(id);

            if (foundObject != null)
                break;

            yield return new WaitForSeconds(delayTimeBetweenRetries);

            findAttempts++;
        }

        // On failure the error is only logged and the callback is never invoked.
        if (foundObject == null)
        {
            Debug.LogError("FindLocalClientObjectInternal did not find the local client object");
            yield break;
        }

        callback.SafeInvoke(foundObject);
    }
}
