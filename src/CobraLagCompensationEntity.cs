using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2;
using Beebyte.Obfuscator;
using UnityEngine;

/// <summary>
/// A compound object that represents all possible compensated unit positions over time of a single unit.
/// Holds a list of position snapshots
/// Combines the data of the list into a single lag compensation token of a specific time in history
/// After being used, the token is disposed
/// </summary>
[NoNeedToSkip]
public class CobraLagCompensationEntity
{
    #region Static Variables

    /// <summary>
    /// The maximum length of time that we store snapshots.
    /// </summary>
    private const float TimeToStoreSnapshots = 0.4f;

    #endregion

    #region Private Variables

    private readonly Transform _ownerTransform;
    private readonly CharacterController _characterController;
    private readonly Collider _collider;
    
    /// <summary>
    /// Position of the unit at one server simulation frame.
    /// </summary>
    private class PlayerSnapshot
    {
        public readonly int Frame;
        public readonly Vector3 Position;

        public PlayerSnapshot(int frame, Vector3 position)
        {
            Frame = frame;
            Position = position;
        }
    }
    /// <summary>
    /// Kept in ascending frame order, because only the end is appended and only the front is
    /// trimmed.
    /// </summary>
    private readonly List<PlayerSnapshot> _snapshots = new List<PlayerSnapshot>();

    #endregion

    public CobraLagCompensationEntity(BaseUnit owner)
    {
        if (owner == null)
        {
            throw new System.Exception("CobraLagCompensationEntity can't receive a null owner");
        }

        // Snapshots are only recorded for server units, because hit checks are rewound on the
        // server.
        if (!owner.isServer)
        {
            throw new System.Exception("CobraLagCompensationEntity created for none server unit");
        }

        NetworkedPlayerStateManager.Instance.DataSent += OnNetworkedPlayersDataSent;
        // When the unit dies it stops recording; the null check covers the manager already being
        // destroyed.
        owner.Damageable.Died += a =>
        {
            if (NetworkedPlayerStateManager.Instance)
            {
                NetworkedPlayerStateManager.Instance.DataSent -= OnNetworkedPlayersDataSent;
            }
        };

        _ownerTransform = owner.transform;
        _characterController = owner.CharacterController;
        _collider = owner.GetComponent<Collider>();
    }

    // Records a snapshot of the position of the current unit in a specific server (simulation) frame number.
    private void OnNetworkedPlayersDataSent(int frame)
    {
        // Can happen when the server frame is returned to from a lag compensation
        if (_snapshots.Count > 0 && _snapshots[_snapshots.Count - 1].Frame > frame)
        {
            Debug.LogErrorFormat("CobraLagCompensationEntity received data snapshot in the past!\nLast frame we have is {0} and we received {1}.", _snapshots[_snapshots.Count - 1].Frame, frame);
            return;
        }

        _snapshots.Add(new PlayerSnapshot(frame, _ownerTransform.position));

        // Keeps about 0.4 seconds of frames; with a fixed step of 0.02 the window is 20 frames, so
        // at frame 100 frames up to 80 are dropped.
        var frameOfEarliestSnapshot = (int) (frame - TimeToStoreSnapshots/Time.fixedDeltaTime);
        for (var i = 0; i < _snapshots.Count; i++)
        {
            var playerSnapshot = _snapshots[i];
            if (playerSnapshot.Frame <= frameOfEarliestSnapshot)
            {
                // Removing at index 0 works because the list is sorted, so the i-- step always
                // looks at the new front element.
                _snapshots.RemoveAt(0);
                i--;
                continue;
            }

            // We only remove the leftover snapshots (all frames < frame)
            break;
        }
    }

    /// <summary>
    /// Moves the object to its position at the given client time and tracks the lag compensation so it can return to the current position of the object
    /// </summary>
    public LagCompensationToken TryLagCompensateToClientTime(int frame, float lerpPercent)
    {
        // We don't have enough (2) snapshots or the snapshot we want isn't in our tracked range
        if (_snapshots.Count < 2 || _snapshots[0].Frame > frame || _snapshots[_snapshots.Count - 1].Frame < frame)
        {
            return null;
        }

        // Gets the nearest 2 snapshots to perform a lerp between them
        int indexOfFirstSnapshotToLerpWith = -1;
        int i;
        PlayerSnapshot playerSnapshot;
        PlayerSnapshot nextPlayerSnapshot;

        for (i = 0; i < _snapshots.Count - 1; i++)
        {
            playerSnapshot = _snapshots[i];
            nextPlayerSnapshot = _snapshots[i + 1];

            // Bounds are inclusive, so an exact frame match lerps between that frame and the next
            // one.
            if (playerSnapshot.Frame <= frame && nextPlayerSnapshot.Frame >= frame)
            {
                indexOfFirstSnapshotToLerpWith = i;
                break;
            }
        }

        if (indexOfFirstSnapshotToLerpWith == -1)
        {
            return null;
        }

        // The lerp is clamped so the rewound position never lies outside the two chosen snapshots.
        lerpPercent = Mathf.Clamp(lerpPercent, 0f, 1f);

        // The token stores the current position first, so Revert can restore it after the rewind.
        var lagCompensationToken = new LagCompensationToken(_ownerTransform, _ownerTransform.position);
        
        _ownerTransform.position = Vector3.LerpUnclamped(_snapshots[indexOfFirstSnapshotToLerpWith].Position, _snapshots[indexOfFirstSnapshotToLerpWith + 1].Position, lerpPercent);

        // Needed so that the character controller will update itself
        if (_characterController != null)
        {
            // Toggling enabled makes the controller or collider pick up the moved transform before
            // the hit checks run.
            _characterController.enabled = false;
            _characterController.enabled = true;
        }
        else if (_collider != null)
        {
            // Bots don't use the character controller
            _collider.enabled = false;
            _collider.enabled = true;
        }

        return lagCompensationToken;
    }
}
