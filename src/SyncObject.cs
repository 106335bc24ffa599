/*
 * Sends an object's yaw and world scale from the server to clients at start. The server copies
 * them into two sync variables. The serializers carry either a full snapshot or a dirty mask
 * followed by only the changed values. A client that is not also the server applies them once in
 * OnStartClient.
 */
using System.Runtime.InteropServices;

using UnityEngine;
using UnityEngine.Networking;

public class SyncObject : NetworkBehaviour
{
    #region SyncVars

    [SyncVar]
    private short _rotationSyncVar;

    [SyncVar]
    private Vector3 _scaleSyncVar;

    #endregion

    #region Network Sync Variables

    public short Network_rotationSyncVar
    {
        get { return _rotationSyncVar; }
        // Setting this marks dirty bit 1, which OnSerialize checks for rotation; bit 2 belongs to
        // scale.
        [param: In]set { SetSyncVar(value, ref _rotationSyncVar, 1u); }
    }

    public Vector3 Network_scaleSyncVar
    {
        get { return _scaleSyncVar; }
        [param: In]set { SetSyncVar(value, ref _scaleSyncVar, 2u); }
    }

    #endregion

    #region Server

    public override void OnStartServer()
    {
        base.OnStartServer();

        if (_syncRotation)
        {
            // The short cast truncates yaw to whole degrees, for example 270.6 becomes 270.
            Network_rotationSyncVar = (short)transform.eulerAngles.y;
        }

        if (_syncScale)
        {
            Network_scaleSyncVar = transform.lossyScale;
        }
    }

    #endregion
    #region Client

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (isServer)
        {
            return;
        }

        if (_syncRotation)
        {
            var eulerAngles = transform.eulerAngles;
            eulerAngles.y = _rotationSyncVar;
            transform.eulerAngles = eulerAngles;
        }

        if (_syncScale)
        {
            // The server sent world scale, and it is applied here as local scale.
            transform.localScale = _scaleSyncVar;
        }
    }

    #endregion

    #region Editor Settings

    [SerializeField]
    private bool _syncRotation = true;

    [SerializeField]
    private bool _syncScale = true;

    #endregion

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Initial snapshot: both values with no mask, matching the initialState branch of
        // OnDeserialize.
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)_rotationSyncVar);
            writer.Write(_scaleSyncVar);
            return true;
        }
        var flag = false;

        if ((syncVarDirtyBits & 1u) != 0u)
        {
            if (!flag)
            {
                // The mask is written once, before the first changed value. If only scale changed,
                // the stream is mask 2 followed by the Vector3.
                writer.WritePackedUInt32(syncVarDirtyBits);
                flag = true;
            }

            writer.WritePackedUInt32((uint)_rotationSyncVar);
        }

        if ((syncVarDirtyBits & 2u) != 0u)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                flag = true;
            }

            writer.Write(_scaleSyncVar);
        }

        if (!flag)
        {
            // When nothing changed, the mask is still written and false reports no update.
            writer.WritePackedUInt32(syncVarDirtyBits);
        }

        return flag;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            _rotationSyncVar = (short)reader.ReadPackedUInt32();
            _scaleSyncVar = reader.ReadVector3();
            return;
        }
        // Reads fields in the order the writer used, so this must stay in step with OnSerialize.
        var flag = (int)reader.ReadPackedUInt32();

        if ((flag & 1) != 0)
        {
            _rotationSyncVar = (short)reader.ReadPackedUInt32();
        }

        if ((flag & 2) != 0)
        {
            _scaleSyncVar = reader.ReadVector3();
        }
    }

    private void UNetVersion()
    {
    }
}
