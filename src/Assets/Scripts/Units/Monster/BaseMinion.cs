/*
 * Networked minion unit owned by a parent monster. The server registers it with the networked unit
 * handler half a second after start, caches its Seeker and sets up its abilities, while the
 * parent's network id travels to clients in a sync var. Pure clients drop the behavior tree and,
 * once synced, search for the parent object by that id, then register with it and copy its
 * burrowed state. On death the server destroys the object ten seconds later.
 */
using Assets.Scripts.Abilities;
using BehaviorDesigner.Runtime;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Beebyte.Obfuscator;
using Pathfinding;

namespace Assets.Scripts.Units.Monster
{
    [JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(Seeker))]
    [Skip]
    public abstract class BaseMinion : BaseUnit
    {
        /// <summary>
        /// Parent monster's network id; its dirty bit is 16 in syncVarDirtyBits, matching the
        /// serialization methods.
        /// </summary>
        [SyncVar]
        private NetworkInstanceId _ownerIdSyncVar;
        private Coroutine _findLocalObjectCoroutine;

        public Seeker Seeker { get; private set; }
        public BaseMonster ParentMonster { get; private set; }

        /// <summary>
        /// Writing through the sync var property marks it dirty so the id is sent to clients; the
        /// parent reference itself is only kept locally.
        /// </summary>
        public void SetParent(BaseMonster parent)
        {
            ParentMonster = parent;
            Network_ownerIdSyncVar = parent.netId;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Invoke looks the method up by name, so renaming RegisterToNetwork would break this
            // silently.
            Invoke("RegisterToNetwork", 0.5f);

            Seeker = GetComponent<Seeker>();
            SetAbilityCount(Abilities.Count);
            MarkAllAbilitiesRegistered();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Minions do not need a behavior tree on the client
            if (isServer)
            {
                return;
            }

            // Reached only on pure clients; a host keeps the tree because its server side uses the
            // same object.
            Destroy(GetComponent<BehaviorTree>());
        }

        /// <summary>
        /// Keeps the lookup coroutine's handle so destruction can stop a search that is still
        /// pending.
        /// </summary>
        [Client]
        public override void OnSynced()
        {
            _findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(
                _ownerIdSyncVar,
                FoundParentMonsterOnRemoteCreationCallback,
                6,
                1.0f);
        }

        private void FoundParentMonsterOnRemoteCreationCallback(GameObject parent)
        {
            // Cleared first so OnInternalDestroy does not try to stop a finished search.
            _findLocalObjectCoroutine = null;

            var parentMonster = parent.GetComponent<BaseMonster>();
            if (parentMonster == null)
            {
                Debug.LogError("Can't find minion parent ID: " + _ownerIdSyncVar.Value, gameObject);
                return;
            }

            parentMonster.MinionCreated(this);

            // Burrow has to be done here, because if we start burrowed, we won't be in the minion spawn manager, and thus not added as a child and have our spawn offset applied.
            if (parentMonster.IsBurrowed)
            {
                var burrowAbility = GetAbility<MonsterBurrowAbility>(false);
                burrowAbility.ForceActivate(true, null);
            }
        }

        private void RegisterToNetwork()
        {
            RegisterNetworkedUnitHandler(RemoteNetworkedUnitPrefab);
        }

        protected override void UnitDiedOnServer()
        {
            base.UnitDiedOnServer();
            Destroy(gameObject, 10f);
        }

        protected override void OnInternalDestroy()
        {
            base.OnInternalDestroy();

            if (_findLocalObjectCoroutine != null)
            {
                NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
                _findLocalObjectCoroutine = null;
            }
        }

        #region "UNET RAW"

        public NetworkInstanceId Network_ownerIdSyncVar
        {
            get
            {
                return _ownerIdSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                SetSyncVar(value, ref _ownerIdSyncVar, 16u);
            }
        }

        /// <summary>
        /// Base state goes first, then this class's part. Initial full state writes the id with no
        /// mask. Otherwise a packed dirty mask is always written exactly once, and the id follows
        /// only when bit 16 is set. Returns true when either layer wrote changes, and the write
        /// order must match OnDeserialize.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseResult = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.Write(_ownerIdSyncVar);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 16u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_ownerIdSyncVar);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result || baseResult;
        }

        /// <summary>
        /// Reads in the same order: the id directly for initial state, otherwise the mask and then
        /// the id only if bit 16 is set; a mask of 16 reads it, while 0 keeps the current value.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _ownerIdSyncVar = reader.ReadNetworkId();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 16) != 0)
            {
                _ownerIdSyncVar = reader.ReadNetworkId();
            }
        }

        #endregion
    }
}
