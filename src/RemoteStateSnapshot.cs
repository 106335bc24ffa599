/*
 * Groups the remote players' state snapshots for one frame, keyed by uint id, with that frame's
 * number and network timestamp. LerpUnclamped blends two such groups. It interpolates the frame
 * and the timestamp, then merges the player keys of both inputs. Players found in both are
 * interpolated, and players found in only one are carried over unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Units.Network.Remote;
using UnityEngine;

/// <summary>
/// Holds the state snapshots of the remote players for a single frame.
/// </summary>
public class RemoteStateSnapshot
{
    public readonly Dictionary<uint, RemotePlayerStateSnapshot> Snapshots = new Dictionary<uint, RemotePlayerStateSnapshot>();

    public RemoteStateSnapshot(int frame, int networkTimestamp)
    {
        Frame = frame;
        NetworkTimestamp = networkTimestamp;
    }

    public int Frame { get; private set; }

    public int NetworkTimestamp { get; private set; }

    /// <summary>
    /// Lerps between two snapshots; players present in only one of them are taken as they are
    /// </summary>
    public static RemoteStateSnapshot LerpUnclamped(RemoteStateSnapshot from, RemoteStateSnapshot to, float value)
    {
        if (from == null || to == null)
        {
            // If either input is null, the result is null rather than a partial snapshot.
            return null;
        }

        // Takes the keys of from first, then only the keys missing from it in to, so each player
        // appears once and Add never meets a duplicate.
        var allKeys = from.Snapshots.Keys.Concat(to.Snapshots.Keys.Where(key => !from.Snapshots.ContainsKey(key)));
        // The values are unclamped and truncated toward zero. Frames 10 and 12 at 0.75 give 11.5,
        // stored as 11; a value of 1.5 gives 13.
        var result = new RemoteStateSnapshot(
            (int) Mathf.LerpUnclamped(from.Frame, to.Frame, value),
            (int) Mathf.LerpUnclamped(from.NetworkTimestamp, to.NetworkTimestamp, value));

        foreach (var key in allKeys)
        {
            RemotePlayerStateSnapshot fromSnapshot;
            RemotePlayerStateSnapshot toSnapshot;
            from.Snapshots.TryGetValue(key, out fromSnapshot);
            to.Snapshots.TryGetValue(key, out toSnapshot);

            // A player missing on one side keeps the snapshot it has, with no interpolation.
            if (fromSnapshot != null && toSnapshot != null)
            {
                result.Snapshots.Add(key, RemotePlayerStateSnapshot.LerpUnclamped(fromSnapshot, toSnapshot, value));
            }
            else if (fromSnapshot != null)
            {
                result.Snapshots.Add(key, fromSnapshot);
            }
            else if (toSnapshot != null)
            {
                result.Snapshots.Add(key, toSnapshot);
            }
        }

        return result;
    }
}
