/*
 * Gives each registered building a sequential ushort index so the server and clients can name the
 * same building, and replicates building deaths by that index. On the server, a building's Died
 * event records its index and sends RpcKillBuilding. Clients kill the matching local building, or
 * queue the index while a segment is loading and kill it later in
 * TryDestroyBuildingsAwaitingDestruction. A joining client gets the server's dead-index array
 * through DestroyClientBuildingsOnLogin. Indices only match across machines if both sides register
 * the same buildings in the same order. Separate lists track living defense-point and health
 * buildings.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Bonus;
using Assets.Scripts.StateMachine;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    public class BuildingManager : NetworkBehaviour
    {
        /// <summary>
        /// Dead indices at or below this value are skipped when a client applies the login list.
        /// </summary>
        private ushort _clientBuildingIndexOffset = 0;

        public readonly List<Building> DefensePoints = new List<Building>();
        public readonly List<Building> HealthBuildings = new List<Building>();

        private readonly List<ushort> _deadBuildingsIndexList = new List<ushort>();
        /// <summary>
        /// Keyed by building and giving its index; the dictionary below is keyed by index and gives
        /// the building.
        /// </summary>
        private readonly Dictionary<Building, ushort> _indexToBuildingsDictionary = new Dictionary<Building, ushort>();
        private readonly Dictionary<ushort, Building> _buildingToIndexDictionary = new Dictionary<ushort, Building>();
        private readonly List<ushort> _deadBuildingsAwaitingDestructionIndexList = new List<ushort>();
        /// <summary>
        /// Last index handed out. It starts at 0, so the first registration gets 1 and index 0 is
        /// never assigned.
        /// </summary>
        public ushort CurrentBuildingIndex { get; private set; }

        public static BuildingManager Instance { get; private set; }

        /// <summary>
        /// The first instance wins; a later duplicate destroys only its own component, not its
        /// GameObject.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Resets indexing so the next registration starts again at 1. DefensePoints,
        /// HealthBuildings and Died subscriptions are left untouched.
        /// </summary>
        public void Cleanup()
        {
            CurrentBuildingIndex = 0;
            _clientBuildingIndexOffset = 0;
            _buildingToIndexDictionary.Clear();
            _indexToBuildingsDictionary.Clear();
            _deadBuildingsIndexList.Clear();
            _deadBuildingsAwaitingDestructionIndexList.Clear();
        }

        /// <summary>
        /// Throws KeyNotFoundException for an index that was never registered or was cleared by
        /// Cleanup.
        /// </summary>
        public Building GetBuilding(ushort index)
        {
            return _buildingToIndexDictionary[index];
        }

        public ushort GetBuildingIndex(Building building)
        {
            return _indexToBuildingsDictionary[building];
        }

        public void RegisterBuilding(Building building)
        {
            // A skipped building gets no index and does not advance the counter, so it does not
            // shift later indices.
            if (building.ShouldRegisterBuilding == false)
            {
                return;
            }

            // This is unchecked ushort arithmetic: after 65535 the counter wraps to 0, and a later
            // Add of an index already present throws.
            CurrentBuildingIndex++;

            // Add throws ArgumentException if the same building is registered twice without
            // Cleanup.
            _indexToBuildingsDictionary.Add(building, CurrentBuildingIndex);
            _buildingToIndexDictionary.Add(CurrentBuildingIndex, building);

            if (isServer)
            {
                // Only the server listens for deaths; clients learn of them through
                // RpcKillBuilding.
                building.Damageable.Died += damageable => NotifyBuildingDestroyed(building);
            }
        }

        [Client]
        public void SetClientBuildingIndexOffset(ushort buildingIndexOffset)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.BuildingManager::SetClientBuildingIndexOffset(System.UInt16)' called on server");
                return;
            }

            // With an offset of 40, the next building registered on this client gets index 41.
            CurrentBuildingIndex = buildingIndexOffset;
            _clientBuildingIndexOffset = buildingIndexOffset;
        }

        [Client]
        private void TryKillBuilding(ushort buildingIndex)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.BuildingManager::TryKillBuilding(System.UInt16)' called on server");
                return;
            }

            var segmentManagerFirstBlock = SegmentManager.GetFirstBlock();
            // Indices at or below the first segment block's offset are ignored, and nothing
            // happens when there is no first block.
            if (segmentManagerFirstBlock == null || buildingIndex <= segmentManagerFirstBlock.Value.BuildingIndexOffset)
            {
                return;
            }

            Building building;
            // The second test catches a Unity object that was destroyed but is still stored in the
            // map.
            if (!_buildingToIndexDictionary.TryGetValue(buildingIndex, out building) || building == null)
            {
                Debug.LogErrorFormat("Tried to kill building with index: {0}, but building is null", buildingIndex);
                return;
            }

            if (building.Damageable == null)
            {
                Debug.LogErrorFormat("No Damageable found on the supplied building index: {0}", buildingIndex);
                return;
            }

            // An inactive or already dead building is left alone, so a repeated kill for the same
            // index does nothing.
            if (building.gameObject.activeSelf == false || building.Damageable.IsAlive == false)
            {
                return;
            }

            building.Damageable.Kill(false);
        }

        [Client]
        public void DestroyClientBuildingsOnLogin(ushort[] deadBuildingsIndexArray)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.BuildingManager::DestroyClientBuildingsOnLogin(System.UInt16[])' called on server");
                return;
            }

            // A host is skipped because the server side has already killed these buildings itself.
            if (isServer || CobraStateMachine.Instance.GameState.IsRunningState() == false)
            {
                return;
            }

            foreach (var buildingIndex in deadBuildingsIndexArray)
            {
                // With an offset of 40, index 40 is skipped and 41 goes on to TryKillBuilding,
                // which applies its own segment check.
                if (buildingIndex <= _clientBuildingIndexOffset)
                {
                    continue;
                }

                TryKillBuilding(buildingIndex);
            }

            // Also applies any kills that arrived by RPC while a segment was loading.
            TryDestroyBuildingsAwaitingDestruction();
        }

        [Client]
        public void TryDestroyBuildingsAwaitingDestruction()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Managers.BuildingManager::TryDestroyBuildingsAwaitingDestruction()' called on server");
                return;
            }

            // Outside the running state the queue is cleared, so queued kills are dropped rather
            // than applied later.
            if (isServer || CobraStateMachine.Instance.GameState.IsRunningState() == false || _deadBuildingsAwaitingDestructionIndexList.Count == 0)
            {
                _deadBuildingsAwaitingDestructionIndexList.Clear();
                return;
            }

            foreach (var buildingIndex in _deadBuildingsAwaitingDestructionIndexList)
            {
                TryKillBuilding(buildingIndex);
            }

            _deadBuildingsAwaitingDestructionIndexList.Clear();
        }

        /// <summary>
        /// Channel 4 matches the channel CallRpcKillBuilding sends on.
        /// </summary>
        [ClientRpc(channel = 4)]
        private void RpcKillBuilding(ushort buildingIndex)
        {
            if (isServer || CobraStateMachine.Instance.GameState.IsRunningState() == false)
            {
                return;
            }

            // While a segment loads, the target building may not be registered yet, so the index
            // is queued for TryDestroyBuildingsAwaitingDestruction.
            if (NetworkedSegmentManager.Instance.IsClientLoadingSegment)
            {
                _deadBuildingsAwaitingDestructionIndexList.Add(buildingIndex);
                return;
            }

            TryKillBuilding(buildingIndex);
        }

        [Server]
        private void NotifyBuildingDestroyed(Building building)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Managers.BuildingManager::NotifyBuildingDestroyed(Building)' called on client");
                return;
            }

            // Deaths outside the running state are neither recorded for late joiners nor sent to
            // clients.
            if (CobraStateMachine.Instance.GameState.IsRunningState() == false)
            {
                return;
            }

            var buildingIndex = GetBuildingIndex(building);
            // Kept in death order so GetDeadBuildingsIndexArray can hand it to clients that join
            // later.
            _deadBuildingsIndexList.Add(buildingIndex);

            CallRpcKillBuilding(buildingIndex);
        }

        [Server]
        public ushort[] GetDeadBuildingsIndexArray()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.UInt16[] Assets.Scripts.Managers.BuildingManager::GetDeadBuildingsIndexArray()' called on client");
                // Returns null when called off the server.
                return default(ushort[]);
            }

            // Returns a copy, so callers cannot change the recorded list.
            return _deadBuildingsIndexList.ToArray();
        }

        /// <summary>
        /// When the game is re-initialized, the InfluenceMaskManager is creating a mask around these buildings
        /// that can be non alive, thus, giving 1F of cover (at least) to the players that are re-initializing.
        /// This shouldn't happen and here's the way to solve it, simply add the buildings here, once the map has
        /// re-initialized, the buildings won't have the Awake called, instead, they will have their OnEnable
        /// called which will re-call the OnBuildingDead in the InfluenceMaskManager, which will re-create these masks
        /// accordingly to the buildings we have found earlier.
        /// </summary>
        /// <param name="building">Building that needs forced repaint for its influence mask</param>
        public void RegisterBuildingForInfluenceMaskManager(Building building)
        {
            if (building == null)
            {
                return;
            }

            // A building with both components goes only into DefensePoints. Calling this twice
            // adds the building twice and subscribes twice.
            if (building.GetComponent<DefensePoint>() != null)
            {
                DefensePoints.Add(building);
                // List.Remove drops one occurrence per call, so a building that died is taken out
                // of the list.
                building.Damageable.Died += damageable => DefensePoints.Remove(building);

                return;
            }

            if (building.GetComponent<HealthBonus>() != null)
            {
                HealthBuildings.Add(building);
                building.Damageable.Died += (damageable) => HealthBuildings.Remove(building);
                return;
            }
        }

        /// <param name="building">Building that needs forced repaint for its influence mask</param>
        public void RemoveBuildingForInfluenceMaskManager(Building building)
        {
            if (building == null)
            {
                return;
            }

            // Uses Unity's bool conversion on the component, which is false when it is missing.
            if (building.GetComponent<DefensePoint>())
            {
                DefensePoints.Remove(building);

                return;
            }

            if (building.GetComponent<HealthBonus>())
            {
                HealthBuildings.Remove(building);
            }
        }

        #region Code Generation

        /// <summary>
        /// Hash that identifies this RPC. The sender writes it, and the static constructor
        /// registers the invoker under the same value.
        /// </summary>
        private static int kRpcRpcKillBuilding = -834297225;

        /// <summary>
        /// Registers the invoker so an incoming RPC with this hash reaches InvokeRpcRpcKillBuilding
        /// on the target BuildingManager.
        /// </summary>
        static BuildingManager()
        {
            RegisterRpcDelegate(typeof(BuildingManager), kRpcRpcKillBuilding, InvokeRpcRpcKillBuilding);
            NetworkCRC.RegisterBehaviour("BuildingManager", 0);
        }

        /// <summary>
        /// Reads the packed value and narrows it to ushort, matching the packed ushort written in
        /// CallRpcKillBuilding.
        /// </summary>
        protected static void InvokeRpcRpcKillBuilding(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcKillBuilding called on server.");
                return;
            }

            ((BuildingManager)obj).RpcKillBuilding((ushort)reader.ReadPackedUInt32());
        }

        public void CallRpcKillBuilding(ushort buildingIndex)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcKillBuilding called on client.");
                return;
            }

            // Writes a header, then the RPC hash, then this object's netId, then the building
            // index as a packed uint.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcKillBuilding);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)buildingIndex);
            // The channel must match the ClientRpc attribute's channel 4.
            SendRPCInternal(networkWriter, 4, "RpcKillBuilding");
        }

        #endregion
    }
}
