/*
 * Timed bomb: the server schedules an explosion after a fixed duration, and clients show a
 * countdown on particle systems and tick a sound at each whole second. The server stamps its
 * network time into a sync var when it starts; each client uses the delay from that stamp to
 * shorten its local countdown. On explosion the server plays the effect, applies explosive damage,
 * sends a target RPC so the owner's client applies the same damage locally, and then destroys the
 * bomb. Bind on the server and OnAssignedToLocalPlayer on the owning client both look up the
 * owner's artillery weapon that the damage calls use.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Weapons;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(PhysicsCastData))]
public class TimedBomb : PlayerOwnedServerObject
{
    [Tooltip("The layers to be damaged by this ability")]
    [SerializeField]
    private LayerMask _damageMask;

    [SerializeField]
    [Tooltip("How long should the bomb take to explode")]
    [Range(0.1f, 10f)]
    private float _duration;

    [Tooltip("Dynamic damage amount the ability causes")]
    [SerializeField]
    private DynamicDamageAmount _dynamicDamageAmount;

    [SerializeField]
    [Tooltip("What effect to generate on explosion")]
    private EffectType _explosionEffectType = EffectType.TimedBomb;

    [SerializeField]
    [Tooltip("The particle systems to display the remaining time before exploding")]
    private ParticleSystem[] _timerParticleSystems;

    [Tooltip("The highest digit on the particle system's spritesheet")]
    [SerializeField]
    private int _timerSpritesheetMaxDigit = 5;

    /// <summary>
    /// Network timestamp taken when the server started the bomb; clients use it to measure how late
    /// they joined the countdown.
    /// </summary>
    [SyncVar]
    private int _serverTimestampSyncVar;

    private PhysicsCastData _physicsCastData;

    private ActivatedTapArtilleryProjectileWeapon _activatedTapArtilleryProjectileWeapon;

    /// <summary>
    /// Client-side seconds remaining, counted down in Update.
    /// </summary>
    private float _adjustedDuration;

    private AbilitySoundHandler _soundHandler;

    private void Awake()
    {
        _physicsCastData = base.GetComponent<PhysicsCastData>();
        _soundHandler = base.GetComponent<AbilitySoundHandler>();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        float delayForLocalPlayer = NetworkUtil.GetDelayForLocalPlayer(_serverTimestampSyncVar);
        // With a 3 s duration and a 0.4 s delay the client counts down 2.6 s.
        _adjustedDuration = _duration - delayForLocalPlayer;
        // Runs after the adjustment, because the particle lifetime comes from _adjustedDuration.
        SetTimers();
    }

    [ClientCallback]
    private void Update()
    {
        if (!NetworkClient.active)
        {
            return;
        }
        if (!base.isClient)
        {
            return;
        }
        // The sound plays when the rounded-up seconds change, such as 2.02 becoming 1.99 (3 to 2);
        // the step that reaches zero disables the component instead of playing it.
        int secondsLeftBefore = Mathf.CeilToInt(_adjustedDuration);
        _adjustedDuration -= Time.deltaTime;
        if (_adjustedDuration <= 0f)
        {
            base.enabled = false;
            _adjustedDuration = 0f;
        }
        else if (null != _soundHandler && secondsLeftBefore != Mathf.CeilToInt(_adjustedDuration))
        {
            _soundHandler.PlayOneShotClip();
        }
    }

    [Server]
    public override void Bind(BaseUnit owner)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void TimedBomb::Bind(BaseUnit)' called on client");
            return;
        }
        base.Bind(owner);
        // Kept so the damage call can be given the owner's weapon; the owner's client looks it up
        // again in OnAssignedToLocalPlayer, because this field is not synced.
        _activatedTapArtilleryProjectileWeapon = owner.GetAbility<ActivatedTapArtilleryProjectileWeapon>(false);
    }

    [Client]
    protected override void OnAssignedToLocalPlayer(BaseUnit unit)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void TimedBomb::OnAssignedToLocalPlayer(BaseUnit)' called on server");
            return;
        }
        base.OnAssignedToLocalPlayer(unit);
        _activatedTapArtilleryProjectileWeapon = unit.GetAbility<ActivatedTapArtilleryProjectileWeapon>(false);
    }

    private void SetTimers()
    {
        // The curve starts at the frame for the full duration and ends at the last frame: with max
        // digit 5 and duration 3, it starts at 0.4 with slope factor 0.6 and rises to 0.99.
        float startFrame = ((float)_timerSpritesheetMaxDigit - _duration) / (float)_timerSpritesheetMaxDigit;
        float startSlope = 1f - startFrame;
        Keyframe curveKeyframe = new Keyframe(0f, startFrame, 0f, Mathf.PI * startSlope);
        Keyframe keyframe = new Keyframe(1f, 0.99f, Mathf.PI * (1f - startSlope), 0f);
        AnimationCurve animationCurve = new AnimationCurve(curveKeyframe, keyframe);
        ParticleSystem[] timerParticleSystems = _timerParticleSystems;
        foreach (ParticleSystem particleSystem in timerParticleSystems)
        {
            ParticleSystem.MainModule main = particleSystem.main;
            // Each particle lives for the adjusted time, so its animation ends when the local
            // countdown does.
            main.startLifetime = _adjustedDuration;
            ParticleSystem.TextureSheetAnimationModule textureSheetAnimation = particleSystem.textureSheetAnimation;
            textureSheetAnimation.frameOverTime = new ParticleSystem.MinMaxCurve(1f, animationCurve);
            particleSystem.Play();
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // The setter marks the value dirty so it reaches clients.
        Network_serverTimestampSyncVar = NetworkTransport.GetNetworkTimestamp();
        // Explode is called by name after the unadjusted duration, on the server only.
        Invoke("Explode", _duration);
    }

    [TargetRpc(channel = 1)]
    private void TargetOwnerExplosion(NetworkConnection ownerNetworkConnection)
    {
        // Runs on the owner's client and repeats the server's damage call with the same values.
        DamageManager.ApplyExplosiveDamage(_activatedTapArtilleryProjectileWeapon, base.transform.position, _physicsCastData.ActualRange, _dynamicDamageAmount.CalculatedDamage, _damageMask, Owner);
    }

    private void Explode()
    {
        StartCoroutine(ExplodeCoroutine());
    }

    private IEnumerator ExplodeCoroutine()
    {
        if (EffectManager.Instance != null)
        {
            // The explosion effect is scaled by the cast range, with a duration of 0.
            EffectManager.Instance.PlayEffectOnClients(_explosionEffectType, base.transform.position, _physicsCastData.ActualRange, 0f, (null != Owner) ? Owner.netId : new NetworkInstanceId());
        }
        DamageManager.ApplyExplosiveDamage(_activatedTapArtilleryProjectileWeapon, base.transform.position, _physicsCastData.ActualRange, _dynamicDamageAmount.CalculatedDamage, _damageMask, Owner);
        if (null != Owner)
        {
            NetworkConnection ownerConnection = Owner.GetNetworkConnection();
            if (null != ownerConnection)
            {
                // Sent only when there is an owner with a connection; then the coroutine waits one
                // frame, so the destroy follows the RPC instead of happening in the same frame.
                CallTargetOwnerExplosion(ownerConnection);
                yield return null;
            }
        }
        NetworkServer.Destroy(base.gameObject);
    }

    #region Code Generation

    private static int kTargetRpcTargetOwnerExplosion = 263637397;

    /// <summary>
    /// Registers the RPC handler under its id so incoming calls reach
    /// InvokeRpcTargetOwnerExplosion.
    /// </summary>
    static TimedBomb()
    {
        RegisterRpcDelegate(typeof(TimedBomb), kTargetRpcTargetOwnerExplosion, InvokeRpcTargetOwnerExplosion);
        NetworkCRC.RegisterBehaviour("TimedBomb", 0);
    }

    public int Network_serverTimestampSyncVar
    {
        get
        {
            return _serverTimestampSyncVar;
        }
        [param: System.Runtime.InteropServices.In] set
        {
            // Bit 2 is this sync var's dirty flag, matched in OnSerialize and OnDeserialize.
            SetSyncVar(value, ref _serverTimestampSyncVar, 2u);
        }
    }

    /// <summary>
    /// Receiving side: on a client it runs the RPC with the client's ready connection.
    /// </summary>
    protected static void InvokeRpcTargetOwnerExplosion(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("TargetRPC TargetOwnerExplosion called on server.");
            return;
        }
        ((TimedBomb)obj).TargetOwnerExplosion(ClientScene.readyConnection);
    }

    public void CallTargetOwnerExplosion(NetworkConnection ownerNetworkConnection)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function TargetOwnerExplosion called on client.");
            return;
        }
        // Writes the message header, the RPC id and this object's netId, then sends on channel 1
        // to the given connection only.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kTargetRpcTargetOwnerExplosion);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendTargetRPCInternal(ownerNetworkConnection, networkWriter, 1, "TargetOwnerExplosion");
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool baseResult = base.OnSerialize(writer, forceAll);
        // Initial state writes the value without any mask.
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)_serverTimestampSyncVar);
            return true;
        }
        bool result = false;
        // Delta updates write the dirty mask once, followed by the value when bit 2 is set.
        if ((base.syncVarDirtyBits & 2u) != 0)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)_serverTimestampSyncVar);
        }
        if (!result)
        {
            // The mask is written even when nothing changed, because OnDeserialize always reads
            // one on a delta update.
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return result || baseResult;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            _serverTimestampSyncVar = (int)reader.ReadPackedUInt32();
            return;
        }
        // Reads the mask the writer always sends, then reads the value only if bit 2 is set.
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 2) != 0)
        {
            _serverTimestampSyncVar = (int)reader.ReadPackedUInt32();
        }
    }

    #endregion
}
