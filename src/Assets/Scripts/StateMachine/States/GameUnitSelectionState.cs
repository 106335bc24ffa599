/*
 * Runs the unit selection phase. On entering, the server makes a new round id and sends it to all
 * clients. It then records when selection unlocks, shows the selection screen, and starts a timer;
 * when the timer finishes the state moves to Running. If all monsters die first, the round goes
 * straight to RoundOver. Clients only hide the game UI.
 */
using System;
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using Random = System.Random;

namespace Assets.Scripts.StateMachine.States
{
    public class GameUnitSelectionState : Base.BaseUnitSelectionState
    {
        /// <summary>
        /// Time.time at which the initial selection period ends: entering at 100 s with a 30 s
        /// period gives 130. In this class it is set only on the server.
        /// </summary>
        public static float UnitSelectionUnlockTime { get; private set; }

		[Client]
        protected override void OnClientEnter()
        {
            GameUIManager.instance.SetActive(false);
        }

        [Server]
        protected override void OnServerEnter()
        {
            MonsterSpawnManager.Instance.AllMonstersDead += AllMonstersDied;
            // The promise resolves once the selection delay passes, whatever the current state is
            // by then.
            UnitSelectionPhasePromise().Done(delegate
            {
                // Skips the move to Running if the state already left UnitSelection, for example
                // after AllMonstersDied switched to RoundOver.
                if (CobraStateMachine.Instance.GameState != Types.GameStateType.UnitSelection)
                {
                    return;
                }
                CobraStateMachine.Instance.SetGlobalState(Types.GameStateType.Running, false);
            });
        }

        protected override void OnServerExit()
        {
            // Paired with the subscription in OnServerEnter.
            MonsterSpawnManager.Instance.AllMonstersDead -= AllMonstersDied;
        }

        [Server]
        private void StartNewRound()
        {
            // A 16-byte GUID in Base64 gives a 24-character id ending in "==".
            string roundId = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            RoundData.SetRoundId(roundId);
            // Sends RoundData.RoundId rather than the local string, so clients receive the value
            // as stored.
            CallRpcUpdateRoundId(RoundData.RoundId);
        }

        [ClientRpc(channel = 4)]
        private void RpcUpdateRoundId(string roundId)
        {
            UnityEngine.Debug.Log("Game started on client");
            RoundData.SetRoundId(roundId);
        }

        [Server]
        private void AllMonstersDied()
        {
            CobraStateMachine.Instance.SetGlobalState(Types.GameStateType.RoundOver, false);
        }

        [Server]
        private IPromise UnitSelectionPhasePromise()
        {
            Promise promise = new Promise();
            Debug.Log(string.Format("Unit selection phase started, for {0} seconds", GlobalConfigManager.instance.InitialUnitSelectionTime));
            StartNewRound();
            UnitSelectionUnlockTime = Time.time + GlobalConfigManager.instance.InitialUnitSelectionTime;
            UnitSelectionControllerServer.TryShowRoundStartUnitSelectionToAllPlayers();
            // The promise resolves only when this coroutine on the component completes.
            StartCoroutine(CompleteUnitSelectionPhase(GlobalConfigManager.instance.InitialUnitSelectionTime, promise));
            return promise;
        }

        [Server]
        private IEnumerator CompleteUnitSelectionPhase(float unitSelectionTime, Promise promise)
        {
            // WaitForSeconds counts scaled game time, so a changed Time.timeScale stretches or
            // shortens the phase.
            yield return new WaitForSeconds(unitSelectionTime);
            promise.Resolve();
        }

        [Client]
        protected override void OnClientExit()
        {
        }

        #region Code Generation

        /// <summary>
        /// Id shared by the sender and the handler registered in the static constructor.
        /// </summary>
        private static int kRpcRpcUpdateRoundId = -435817753;

        static GameUnitSelectionState()
        {
            RegisterRpcDelegate(typeof(GameUnitSelectionState), kRpcRpcUpdateRoundId, InvokeRpcRpcUpdateRoundId);
            NetworkCRC.RegisterBehaviour("GameUnitSelectionState", 0);
        }

        /// <summary>
        /// Client handler; it reads the single string argument written by CallRpcUpdateRoundId.
        /// </summary>
        protected static void InvokeRpcRpcUpdateRoundId(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUpdateRoundId called on server.");
                return;
            }
            ((GameUnitSelectionState)obj).RpcUpdateRoundId(reader.ReadString());
        }

        /// <summary>
        /// Server only. As a ClientRpc it goes through SendRPCInternal to the clients observing
        /// this object on channel 4, not to one chosen connection.
        /// </summary>
        public void CallRpcUpdateRoundId(string roundId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUpdateRoundId called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateRoundId);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(roundId);
            SendRPCInternal(networkWriter, 4, "RpcUpdateRoundId");
        }

        #endregion
    }
}
