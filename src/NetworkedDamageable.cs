/*
 * Mirrors a Damageable's maximum and current health from the server to clients. On server start
 * the synced fields are seeded from the Damageable, and, depending on the two inspector flags, its
 * change events keep them updated. The property setters set dirty bit 1 for maximum and bit 2 for
 * current health; OnSerialize sends those fields and OnDeserialize passes them to the hook
 * methods, which apply them to the client's Damageable. A client that starts while the game is
 * running applies the initial values once through InitClientSync.
 */
using Assets.Scripts.StateMachine;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Damageable))]
[NetworkSettings(channel = 5, sendInterval = 0.4f)]
public class NetworkedDamageable : NetworkBehaviour
{
    #region SyncVars

    [SyncVar(hook = "OnMaxHealthSyncVarChanged")] private float _maxHealthSyncVar;

    [SyncVar(hook = "OnHealthSyncVarChanged")] private float _currentHealthSyncVar;

    #endregion SyncVars

    private Damageable _damageable;

    #region Inspector

    [Tooltip("Should we sync max health changes to clients")] [SerializeField]
    private bool _syncMaxHealthChange = true;

    [Tooltip("Should we sync current health changes to clients")] [SerializeField]
    private bool _syncCurrentHealthChange = true;

    #endregion Inspector

    #region Start and Stop

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Seeding happens whatever the flags are, so the first full state always carries real
        // values; the flags only decide which later changes are followed.
        Network_maxHealthSyncVar = _damageable.StartingLife;
        Network_currentHealthSyncVar = _damageable.CurrentLife;

        if (_syncMaxHealthChange)
        {
            _damageable.MaxHealthChanged += DamageableOnMaxHealthChanged;
        }

        if (_syncCurrentHealthChange)
        {
            _damageable.HealthChanged += DamageableOnHealthChanged;
        }
    }

    [Server]
    private void DamageableOnHealthChanged(Damageable damageable, float deltaHealth)
    {
        // The delta is ignored and the absolute CurrentLife is sent, so repeated changes cannot
        // make the synced value drift.
        Network_currentHealthSyncVar = damageable.CurrentLife;
    }

    [Server]
    private void DamageableOnMaxHealthChanged(Damageable damageable, float newMaxHealthAmount)
    {
        Network_maxHealthSyncVar = newMaxHealthAmount;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        InitClientSync();
    }

    #endregion Start and Stop

    #region Sync Management

    private void InitClientSync()
    {
        if (isServer)
        {
            return;
        }

        // Outside the running state the initial values are not applied here; later changes still
        // reach the hooks through OnDeserialize.
        if (!CobraStateMachine.Instance.GameState.IsRunningState())
        {
            return;
        }

        if (_syncMaxHealthChange)
        {
            // The hooks are called by hand because the initial-state path of OnDeserialize only
            // stores the fields without invoking them.
            OnMaxHealthSyncVarChanged(_maxHealthSyncVar);
        }

        if (_syncCurrentHealthChange)
        {
            OnHealthSyncVarChanged(_currentHealthSyncVar);
        }
    }

    #endregion Sync Management

    #region SyncVarHandlers

    [Client]
    private void OnHealthSyncVarChanged(float newHealth)
    {
        // On a host the setter calls this hook with isServer true, so returning here leaves the
        // server's Damageable, which raised the change, as it is.
        if (isServer)
        {
            return;
        }

        _currentHealthSyncVar = newHealth;
        _damageable.SetHealth(newHealth);
    }

    [Client]
    private void OnMaxHealthSyncVarChanged(float newMaxHealth)
    {
        if (isServer)
        {
            return;
        }

        _maxHealthSyncVar = newMaxHealth;
        // A received value such as 150 becomes the client Damageable's new maximum through
        // ChangeMaxLife.
        _damageable.ChangeMaxLife(newMaxHealth);
    }

    #endregion SyncVarHandlers

    private void Awake()
    {
        _damageable = GetComponent<Damageable>();
    }

    #region "UNET RAW"

    public float Network_maxHealthSyncVar
    {
        get
        {
            return _maxHealthSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            // Only a host runs the hook from the setter, and the guard flag stops the hook from
            // re-entering this setter while it runs.
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnMaxHealthSyncVarChanged(value);
                base.syncVarHookGuard = false;
            }
            SetSyncVar(value, ref _maxHealthSyncVar, 1u);
        }
    }

    public float Network_currentHealthSyncVar
    {
        get
        {
            return _currentHealthSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnHealthSyncVarChanged(value);
                base.syncVarHookGuard = false;
            }
            // Bit 2 keeps current health separate from maximum health, so either can be sent
            // without the other.
            SetSyncVar(value, ref _currentHealthSyncVar, 2u);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(_maxHealthSyncVar);
            writer.Write(_currentHealthSyncVar);
            return true;
        }
        bool result = false;
        if ((base.syncVarDirtyBits & 1u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_maxHealthSyncVar);
        }
        if ((base.syncVarDirtyBits & 2u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(_currentHealthSyncVar);
        }
        if (!result)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            _maxHealthSyncVar = reader.ReadSingle();
            _currentHealthSyncVar = reader.ReadSingle();
            return;
        }
        // The mask decides which values follow, in the write order of OnSerialize: a mask of 3
        // reads maximum then current health, a mask of 2 reads only current health.
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            OnMaxHealthSyncVarChanged(reader.ReadSingle());
        }
        if ((num & 2) != 0)
        {
            OnHealthSyncVarChanged(reader.ReadSingle());
        }
    }

    #endregion
}
