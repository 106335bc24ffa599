/*
 * Tears down a finished round on the server so the next one can start from an empty scene.
 * InternalRestartGameServer clears monsters and units, destroys every spawnable and projectile
 * over the network, resets segments on the server, then frees memory, all before it returns. Its
 * promise is resolved before it is handed back, so callers only use it to chain later steps. Each
 * server-only method logs a warning and returns early when no server is running.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseRestartRoundState : BaseNetworkedGameState
    {
        protected BaseRestartRoundState()
        {
        }

        /// <summary>
        /// State-machine lookups match on this value, so every subclass is found under
        /// RestartRound.
        /// </summary>
        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.RestartRound;
            }
        }

        [Server]
        protected IPromise InternalRestartGameServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'RSG.IPromise Assets.Scripts.StateMachine.Base.BaseRestartRoundState::InternalRestartGameServer()' called on client");
                return default(IPromise);
            }
            // All teardown below runs synchronously, and the promise is resolved at the end, so a
            // Then attached by the caller runs only after every object is gone.
            Promise promise = new Promise();
            MonsterSpawnManager.Instance.ClearMonsters();
            UnitManager.DestroyAllUnits(false, false);
            DestroyAllSpawnables();
            DestroyAllProjectiles();
            NetworkedSegmentManager.Instance.ResetSegmentServer();
            MemoryCleanup();
            promise.Resolve();
            return promise;
        }

        [Server]
        protected void DestroyAllSpawnables()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Base.BaseRestartRoundState::DestroyAllSpawnables()' called on client");
                return;
            }
            // FindObjectsOfType scans only the active objects loaded at the time of the call, so
            // anything spawned later in the frame survives; NetworkServer.Destroy removes each
            // object on the server and on all clients.
            BaseSpawnable[] spawnables = UnityEngine.Object.FindObjectsOfType<BaseSpawnable>();
            foreach (BaseSpawnable baseSpawnable in spawnables)
            {
                NetworkServer.Destroy(baseSpawnable.gameObject);
            }
        }

        [Server]
        protected void DestroyAllProjectiles()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Base.BaseRestartRoundState::DestroyAllProjectiles()' called on client");
                return;
            }
            BaseProjectile[] projectiles = UnityEngine.Object.FindObjectsOfType<BaseProjectile>();
            foreach (BaseProjectile baseProjectile in projectiles)
            {
                NetworkServer.Destroy(baseProjectile.gameObject);
            }
        }

        /// <summary>
        /// Has no server guard, so client code can call it too; GC.Collect runs first so that
        /// objects just released become unreferenced before UnloadUnusedAssets starts its
        /// asynchronous, unawaited unload.
        /// </summary>
        protected void MemoryCleanup()
        {
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Adds no synced fields, so it reports dirty only when the base class writes something.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            bool flag2 = base.OnSerialize(writer, forceAll);
            return flag || flag2;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }


}
