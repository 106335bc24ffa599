/*
 * Provides the shared server and client behaviour for objects that abilities spawn into the world.
 * On the server, Init records the owner and ability and subscribes to the owner's disconnect
 * event, so the object is killed or destroyed when that player leaves. OnDestroy undoes the
 * subscription and removes the object from UnitManager. The ability level travels in LevelSyncVar
 * through hand-written serialization that uses dirty bit 1. A client that is not also the server
 * applies level-based attributes and starts looping sounds in OnStartClient. Awake caches
 * Damageable first, so later steps can check it.
 */
using System;

using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;

using UnityEngine;
using UnityEngine.Networking;

using Beebyte.Obfuscator;

using Newtonsoft.Json;

namespace Assets.Scripts.Weapons
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseSpawnable : NetworkBehaviour, IResource<SpawnableType>
    {
        [SerializeField] [JsonProperty] private SpawnableType _type;

        /// <summary>
        /// Type of the spawnable
        /// </summary>
        public SpawnableType Type { get { return _type; } }

        /// <summary>
        /// The owner of the object
        /// </summary>
        public BaseUnit Owner { get; private set; }

        /// <summary>
        /// Base ability this object spawned from
        /// </summary>
        public Abilities.BaseAbility BaseAbility { get; private set; }

        /// <summary>
        /// Used in simple attributes
        /// </summary>
        [SyncVar]
        [HideInInspector]
        public int LevelSyncVar;

        /// <summary>
        /// Damagable component - the base of all damagable units
        /// </summary>
        public Damageable Damageable { get; private set; }

        /// <summary>
        /// Owner and BaseAbility are set before InternalInit, so overrides can read them.
        /// </summary>
        [Server]
        public void Init(BaseUnit owner, Abilities.BaseAbility ability)
        {
            // An owner lacking any link in this chain is not watched for disconnects.
            if (owner != null && owner.PlayerController != null && owner.PlayerController.ServerController != null)
			{
                owner.PlayerController.ServerController.Disconnected += OnOwnerDisconnected;
			}

            Owner = owner;
            BaseAbility = ability;
            InternalInit(owner, ability);
        }

        private void OnOwnerDisconnected(PlayerControllerServer disconnectedPlayer)
        {
            // Unity's overloaded boolean checks catch a component or object that has already been
            // destroyed while the subscription is still live.
            if (!this || !transform || !gameObject)
                return;

            // Objects with health are killed through Damageable, so its death handling runs;
            // others are simply removed from the network.
            if (Damageable != null)
            {
                Damageable.Kill();
            }
            else
            {
                NetworkServer.Destroy(gameObject);
            }
        }

        protected virtual void InternalInit(BaseUnit owner, Abilities.BaseAbility ability) { }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // A host already has the server-side state, so only pure clients apply modifiers here.
            if (isServer) return;

            ApplyLevelModifiers();

            var soundHandler = GetComponent<Abilities.Base.AbilitySoundHandler>();
            if (soundHandler != null)
            {
                soundHandler.StartLoopSequence();
            }
        }

        public void ApplyLevelModifiers()
        {
            var simpleAttributes = GetComponent<Abilities.Simple_Attributes.SimpleAbilityAttributes>();

            if (simpleAttributes != null)
                simpleAttributes.Apply(LevelSyncVar);

            // Health is reset after the attributes are applied, so it starts from StartingLife as
            // it stands at that point.
            if (Damageable != null) Damageable.SetHealth(Damageable.StartingLife);

            OnSimpleAttributesApplied();
        }

        protected virtual void OnSimpleAttributesApplied() { }

        protected virtual void OnDestroy()
        {
            UnitManager.RemoveSpawnable(this);
            // Same chain check as Init, so only a handler that could have been added is removed.
            if (Owner != null && Owner.PlayerController != null && Owner.PlayerController.ServerController != null)
            {
                Owner.PlayerController.ServerController.Disconnected -= OnOwnerDisconnected;
            }
        }

        protected virtual void Awake()
        {
            Damageable = GetComponent<Damageable>();
        }

        public int NetworkLevelSyncVar
        {
            get { return LevelSyncVar; }
            // Writing through SetSyncVar marks dirty bit 1 so the change is sent, whereas a direct
            // field write is not.
            set { SetSyncVar(value, ref LevelSyncVar, 1u); }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                // The level goes out as a packed uint; a negative level such as -1 becomes
                // 4294967295 and returns to -1 through the int cast on read.
                writer.WritePackedUInt32((uint)LevelSyncVar);
                return true;
            }
            bool result = false;
            // A delta sends the dirty mask and then the level only when bit 1 is set; the method
            // returns true only in that case.
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32((uint)LevelSyncVar);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result;
        }

        /// <summary>
        /// Reads must mirror OnSerialize exactly: the value alone for initial state, otherwise the
        /// mask followed by the value when bit 1 is set.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                LevelSyncVar = (int)reader.ReadPackedUInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                LevelSyncVar = (int)reader.ReadPackedUInt32();
            }
        }
    }
}
