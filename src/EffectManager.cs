/*
 * Pools visual effects by EffectType and plays them either locally or, from the server, on every
 * client. Awake sets the singleton and builds the pools and the per-unit scale lookups from the
 * inspector lists. Local spawning takes an effect from its pool, then sets its position and a
 * uniform scale. The networked overloads chain into one another, each adding rotation or a parent.
 * The server path writes the effect's arguments into a message, and each client reads them back in
 * the same order, adjusts scale and duration by effect type, and plays the effect.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.FX;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;

public class EffectManager : NetworkBehaviour
{
  /// <summary>
  /// Filled once in Init with one pool per effect type; a type listed twice makes Add throw, which
  /// stops the rest of Init.
  /// </summary>
  private readonly Dictionary<EffectType, ObjectPool<BaseEffect>> _effectPools = new Dictionary<EffectType, ObjectPool<BaseEffect>>();
  /// <summary>
  /// Lookups fall back to the serialized defaults when a unit type is missing.
  /// </summary>
  private readonly Dictionary<UnitType, float> _mechanicalUnitExplosionScalesDictionary = new Dictionary<UnitType, float>();
  private readonly Dictionary<UnitType, float> _unitShieldScalesDictionary = new Dictionary<UnitType, float>();

  public const float UNUSED = 0.0f;
  private const float DEFAULT_SCALE = 1.0f;

  [SerializeField, Tooltip("A scale reduction multiplier for a local area effect"), Header("Remote Handling"), Header("Scaling")]
  private float _localEffectScaleMultiplier = DEFAULT_SCALE;
  [SerializeField, Tooltip("A scale increase multiplier for a remote area effect")]
  private float _remoteEffectScaleMultiplier = DEFAULT_SCALE;
  /// <summary>
  /// Returned by GetMechanicalExplosionScaleByType, after an error is logged, when the unit type is
  /// not in the list.
  /// </summary>
  [SerializeField, Tooltip("The default mechanical explosion scale, if type is not specified on list")]
  private float _defaultMechanicalExplosionScale = 5.0f;

  [SerializeField, Tooltip("The color to apply to renderer materials of a local player owned bullet trail"), Header("Bullet Trail Materials")]
  protected Material _remoteBulletMaterial;
  [SerializeField, Tooltip("The color to apply to renderer materials of a remotely owned bullet trail")]
  protected Material _localBulletMaterial;
  [SerializeField, Tooltip("The color to apply to renderer materials of a local player owned bullet trail")]
  protected Material _remoteRailBulletMaterial;
  [SerializeField, Tooltip("The color to apply to renderer materials of a remotely owned bullet trail")]
  protected Material _localRailBulletMaterial;

  [SerializeField, Header("Effect Prefabs"), Space]
  private List<EffectContainer> _effectPrefabs;

  [SerializeField, Tooltip("A list describing the desired mechanical scale for a mechanical unit type"), Space, Header("Mechanical Explosions")]
  private List<UnitTypeScale> _mechanicalUnitExplosionScales;

  [SerializeField, Tooltip("A list describing the desired shield scale for a unit type"), Space, Header("Shield Effect Scales")]
  private List<UnitTypeScale> _unitShieldScales = new List<UnitTypeScale>();
  /// <summary>
  /// Returned without logging when GetShieldScaleByType finds no entry.
  /// </summary>
  [SerializeField, Tooltip("The default shield scale, if type is not specified on list")]
  private float _defaultShieldScale = 3.0f;

  [SerializeField, Tooltip("The scaling to apply to bruiser flame breath when playing the bruiser"), Space, Header("Remote Monster Range Indication")]
  private float _bruiserFlameBreathScaleMultiplayerSelf = 0.85f;
  [SerializeField, Tooltip("The scaling to apply to bruiser flame breath when playing the army")]
  private float _bruiserFlameBreathScaleMultiplayerArmy = 1.15f;

  public float LocalEffectScaleMultiplier { get { return _localEffectScaleMultiplier; } }
  public float RemoteEffectScaleMultiplier { get { return _remoteEffectScaleMultiplier; } }

  public Material LocalBulletMaterial { get { return _localBulletMaterial; } }
  public Material RemoteBulletMaterial { get { return _remoteBulletMaterial; } }

  public Material LocalRailBulletMaterial { get { return _localRailBulletMaterial; } }
  public Material RemoteRailBulletMaterial { get { return _remoteRailBulletMaterial; } }

  public float BruiserFlameBreathScaleMultiplayerSelf { get { return _bruiserFlameBreathScaleMultiplayerSelf; } }
  public float BruiserFlameBreathScaleMultiplayerArmy { get { return _bruiserFlameBreathScaleMultiplayerArmy; } }
  public static EffectManager Instance { get; private set; }

  /// <summary>
  /// A second instance destroys only this component, not its GameObject, and returns before Init,
  /// so the first instance's pools stay the only ones.
  /// </summary>
  private void Awake() {
    if (Instance != null && Instance != this) {
      Destroy(this);
      return;
    }

    Instance = this;
    Init();
  }

  [Serializable]
  public class EffectContainer
  {
    public EffectType Type;
    public BaseEffect Prefab;
  }

  /// <summary>
  /// Null entries in the prefab and explosion lists are logged and skipped; every other entry is
  /// added to its dictionary.
  /// </summary>
  private void Init() {
    //Generate the pools
    foreach (var container in _effectPrefabs) {
      if (container == null) {
        Debug.LogWarning("Corrupted serialized array (empty / corrupt node) on Game Scene > Networked Logic > EffectManager > Effect Prefabs - Skipping");
        continue;
      }

      // Each type gets the pool that ObjectPool.GetOrCreatePool returns for its prefab.
      _effectPools.Add(container.Type, ObjectPool<BaseEffect>.GetOrCreatePool(container.Prefab));
    }

    //Create the local mechanical explosion unit scales lookup dictionary
    foreach (var unitTypeScale in _mechanicalUnitExplosionScales) {
      if (unitTypeScale == null) {
        Debug.LogWarning("Corrupted serialized array (empty / corrupt node) on Game Scene > Networked Logic > EffectManager > Mechanical Unit Explosion Scale - Skipping");
        continue;
      }
      _mechanicalUnitExplosionScalesDictionary.Add(unitTypeScale.UnitType, unitTypeScale.Scale);
    }

    //Create the local shield unit scales lookup dictionary
    foreach (var unitTypeScale in _unitShieldScales) {
      _unitShieldScalesDictionary.Add(unitTypeScale.UnitType, unitTypeScale.Scale);
    }
  }

  /// <summary> Get a pooled non-scaled effect by type </summary>
  private BaseEffect GetPooledObject(EffectType effectType) {
    // An unknown type logs an error and returns null; every caller in this class checks for null
    // before using the result.
    if (!_effectPools.ContainsKey(effectType)) {
      Debug.LogErrorFormat("Tried to get effect of type {0} but not such key found in effect pools dictionary", effectType);
      return null;
    }

    return _effectPools[effectType].Get();
  }

  /// <summary> Get the mechanical explosion scale for a unit type </summary>
  public float GetMechanicalExplosionScaleByType(UnitType unitType) {
    // A missing type logs an error, whereas the shield lookup falls back to its default silently.
    if (!_mechanicalUnitExplosionScalesDictionary.ContainsKey(unitType)) {
      Debug.LogErrorFormat("Tried to get mechanical explosion scale but unit type {0} was not found in dictionary", unitType);
      return _defaultMechanicalExplosionScale;
    }

    return _mechanicalUnitExplosionScalesDictionary[unitType];
  }

  /// <summary> Get the shield scale by type </summary>
  public float GetShieldScaleByType(UnitType unitType) {
    if (!_unitShieldScalesDictionary.ContainsKey(unitType)) {
      return _defaultShieldScale;
    }

    return _unitShieldScalesDictionary[unitType];
  }

  /// <summary> Instantiate a pooled effect by type, with optional scaling and on a given position </summary>
  public BaseEffect InstantiateAndPlayEffect(EffectType type, Vector3 position, float scale = DEFAULT_SCALE) {
    // None returns before the pools are touched, so it needs no pool entry.
    if (type == EffectType.None) {
      return null;
    }

    var effect = GetPooledObject(type);
    if (effect == null) {
      return null;
    }

    effect.transform.position = position;
    // The scale is uniform; a scale of 2 gives (2, 2, 2).
    effect.transform.localScale = Vector3.one * scale;

    effect.Play();

    return effect;
  }

  /// <summary> Instantiate a pooled effect by type, with optional scaling and on a given position </summary>
  public BaseEffect InstantiateEffect(EffectType type, Vector3 position, float scale = DEFAULT_SCALE) {
    if (type == EffectType.None) {
      return null;
    }

    var effect = GetPooledObject(type);
    if (effect == null) {
      return null;
    }

    effect.transform.position = position;
    effect.transform.localScale = Vector3.one * scale;

    return effect;
  }

  /// <summary> Takes care of network efficient scale handling and handling of spawn of effects that should both spawn locally and remotely </summary>
  public BaseEffect SpawnNetworkedScaledEffect(EffectType type, Vector3 position, float localScale, bool isMine, bool autoplay = true) {
    BaseEffect newEffect = null;

    if (autoplay) {
      newEffect = InstantiateAndPlayEffect(type, position, localScale);
    }

    else {
      newEffect = InstantiateEffect(type, position, localScale);
    }

    // A null result means either None or an unknown type, and it is passed straight back to the
    // caller.
    if (newEffect == null) {
      return null;
    }

    //If this is an area effect, and the player is on the army, scale appropriately so that this and the local player can see it on their minimaps
    var finalScaleMultiplier = newEffect.IsAreaEffect ? (PlayerControllerClient.Me.Unit.Type.IsArmyUnitType() && !isMine ? _remoteEffectScaleMultiplier : _localEffectScaleMultiplier) : DEFAULT_SCALE;

    // This replaces the scale already set by the Instantiate call, so the multiplier is applied
    // once and is not compounded.
    newEffect.transform.localScale = Vector3.one * localScale * finalScaleMultiplier;

    return newEffect;
  }

  /// <summary> Takes care of network efficient scale handling and handling of spawn of effects that should both spawn locally and remotely </summary>
  public BaseEffect SpawnNetworkedScaledEffect(EffectType type, Vector3 position, float localScale, bool isMine, Quaternion rotation, bool autoplay = true) {
    // Builds on the base overload, then sets the world rotation.
    var newEffect = SpawnNetworkedScaledEffect(type, position, localScale, isMine, autoplay);
    if (newEffect == null) {
      return null;
    }

    newEffect.transform.rotation = rotation;

    return newEffect;
  }

  /// <summary> Takes care of network efficient scale handling and handling of spawn of effects that should both spawn locally and remotely </summary>
  public BaseEffect SpawnNetworkedScaledEffect(EffectType type, Vector3 position, float localScale, bool isMine, Quaternion rotation, Transform parent) {
    // Uses the default autoplay, so effects spawned with a parent always play.
    var newEffect = SpawnNetworkedScaledEffect(type, position, localScale, isMine, rotation);
    if (newEffect == null) {
      return null;
    }

    // SetParent keeps the world transform, which adjusts localScale to preserve the size computed
    // above. The next two lines then reinterpret position and rotation as values relative to the
    // parent.
    newEffect.transform.SetParent(parent);
    newEffect.transform.localPosition = position;
    newEffect.transform.localRotation = rotation;

    return newEffect;
  }

  public BaseEffect SpawnFromToEffect(EffectType type, Vector3 from, Vector3 to) {
    var newEffect = InstantiateAndPlayEffect(EffectType.BuffBeam, from);

    if (newEffect == null) {
      return null;
    }

    // The Z scale becomes the distance between the points, and LookAt turns local Z toward the end
    // point; from (0,0,0) to (3,4,0) gives a Z scale of 5.
    newEffect.transform.localScale = new Vector3(1, 1, (from - to).magnitude);
    newEffect.transform.LookAt(to);

    return newEffect;
  }

  #region Networking

  /// <summary> Plays a pooled effect over the network </summary>
  [Server]
  public void PlayEffectOnClients(EffectType type, Vector3 position, float scale, float duration, NetworkInstanceId ownerNetIt = new NetworkInstanceId()) {
    // None is filtered here, so no message is sent for it.
    if (type == EffectType.None) {
      return;
    }

    CallRpcPlayEffectOnClients(type, position, scale, duration, ownerNetIt);
  }

  /// <summary> Pools & plays an effect on the clients without replication issues </summary>
  [ClientRpc(channel = 1)]
  private void RpcPlayEffectOnClients(EffectType type, Vector3 position, float scale, float duration, NetworkInstanceId ownerNetIt) {
    var effect = GetPooledObject(type);
    if (effect == null) {
      return;
    }

    // True only when the local player's unit exists, an owner was given, and that owner is the
    // local unit. In that case an area effect grows by the remote multiplier; for example, scale 4
    // with a multiplier of 1.25 gives 5.
    var moOwner = PlayerControllerClient.Me && PlayerControllerClient.Me.Unit && ownerNetIt.Value != 0 && ownerNetIt == PlayerControllerClient.Me.Unit.netId;
    if (moOwner && effect.IsAreaEffect) {
      scale *= _remoteEffectScaleMultiplier;
    }

    effect.transform.position = position;
    effect.transform.localScale = Vector3.one * scale;

    #region Effect Type Case Handling

    // The meaning of duration depends on the type: Cocoon sets the transformation time if the cast
    // succeeds, SlowArea sets the particle lifetime, and Icicles starts its sink animation.
    if (type == EffectType.Cocoon) {
      var cocoonController = effect as CocoonController;

      if (cocoonController != null) {
        cocoonController.TransformationDuration = duration;
      }
    }
    if (type == EffectType.SlowArea) {
      effect.ParticleLifetime = duration;
    }
    if (type == EffectType.Icicles) {
      // The direct cast expects the Icicles prefab to be an IciclesEffect. The coroutine runs on
      // this manager, not on the effect.
      StartCoroutine(((IciclesEffect)effect).PlaySinkAnimation(duration));
    }

    #endregion

    // Play comes last so that every setting above is in place first.
    effect.Play();
  }

  #endregion

  #region Code Generation

  /// <summary>
  /// The same id is used when registering the handler and when sending, so both sides must agree on
  /// it.
  /// </summary>
  private static int kRpcRpcPlayEffectOnClients = -439497585;

  /// <summary>
  /// Runs once before the class is first used, and binds the RPC id to its reader for this type.
  /// </summary>
  static EffectManager() {
    RegisterRpcDelegate(typeof(EffectManager), kRpcRpcPlayEffectOnClients, InvokeRpcRpcPlayEffectOnClients);
    NetworkCRC.RegisterBehaviour("EffectManager", 0);
  }

  /// <summary>
  /// Reads the arguments in exactly the order CallRpcPlayEffectOnClients writes them: int type,
  /// Vector3, two floats, then a network id. Changing one side alone breaks decoding.
  /// </summary>
  protected static void InvokeRpcRpcPlayEffectOnClients(NetworkBehaviour obj, NetworkReader reader) {
    if (!NetworkClient.active) {
      Debug.LogError("RPC RpcPlayEffectOnClients called on server.");
      return;
    }
    ((EffectManager)obj).RpcPlayEffectOnClients((EffectType)reader.ReadInt32(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadNetworkId());
  }

  /// <summary>
  /// Writes two header shorts, the packed RPC id, this object's netId and then the arguments. It
  /// sends on channel 1, which matches the ClientRpc attribute.
  /// </summary>
  public void CallRpcPlayEffectOnClients(EffectType type, Vector3 position, float scale, float duration, NetworkInstanceId ownerNetIt) {
    if (!NetworkServer.active) {
      Debug.LogError("RPC Function RpcPlayEffectOnClients called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)kRpcRpcPlayEffectOnClients);
    // Clients use this netId to route the call to the matching EffectManager instance.
    networkWriter.Write(GetComponent<NetworkIdentity>().netId);
    networkWriter.Write((int)type);
    networkWriter.Write(position);
    networkWriter.Write(scale);
    networkWriter.Write(duration);
    networkWriter.Write(ownerNetIt);
    SendRPCInternal(networkWriter, 1, "RpcPlayEffectOnClients");
  }

  #endregion
}
