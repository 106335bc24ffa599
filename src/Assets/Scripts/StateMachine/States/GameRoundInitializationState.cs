/*
 * Runs at the start of each round on both sides. On the server it seeds Unity's random generator
 * and lets MonsterSpawnManager set up monster selections. It then reports the monster and human
 * sides to the meta server. When the reply arrives, it applies each player's new mutation points,
 * sends each ready human client its own points plus the shared lists, and switches the global
 * state to UnitSelection. On the client it flags the local player's next spawn as the round's
 * first and counts the round in the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    /// <summary>
    /// This is called on both client and server
    /// </summary>
    public class GameRoundInitializationState : Base.BaseRoundInitializationState
    {
        /// <summary>
        /// Pairs a display name with a point total for the mutation point RPC. Arrays of it are
        /// written and read by the MutationPointState array helpers used in the send and receive
        /// methods below.
        /// </summary>
        public struct MutationPointState
        {
            public string Name;
            public int Points;

            public MutationPointState(string name, int points)
            {
                Name = name;
                Points = points;
            }
        }

        /// <summary>
        /// Marks bot entries in the lists sent to the meta server. A bot goes out as prefix,
        /// points, underscore, id: points 12 and id abc give "b_12_abc". RoundStartedCallback
        /// splits this on '_' and takes index 2 to get "abc" back.
        /// </summary>
        private const string ROUND_START_BOT_PREFIX = "b_";

        protected override void OnServerEnter()
        {
            DateTime now = DateTime.Now;
            // In the default unchecked context, casting the tick count to int keeps its low 32
            // bits. This gives a clock-based seed before SetupMonsterSelections runs.
            UnityEngine.Random.InitState((int) now.Ticks);

            // Runs before the loop below reads each player's IsSelectingMonster flag to split
            // players into the two lists.
            MonsterSpawnManager.Instance.SetupMonsterSelections(MonsterSpawnManager.Instance.MonsterAmount, ServerPlayerManager.AllPlayers.ToList());

            List<string> monsterPlayers = new List<string>();
            List<string> humanPlayers = new List<string>();
            foreach (PlayerControllerServer player in ServerPlayerManager.AllPlayers)
            {
                // Every player, bot or human, is flagged for a first spawn in the new round.
                player.IsFirstSpawnInRound = true;

                string playerName = player.PlayerId;
                // Bots carry their current points inside the name string; humans are sent by id
                // alone.
                if (player.IsBot)
                {
                    playerName = $"{ROUND_START_BOT_PREFIX}{player.MutationPoints}_{playerName}";
                }

                if (player.UnitSelectionControllerServer.IsSelectingMonster)
                {
                    monsterPlayers.Add(playerName);
                }
                else
                {
                    humanPlayers.Add(playerName);
                }
            }

            // The reply is handled in RoundStartedCallback, and only that callback advances the
            // state.
            InternalMetaServerWrapper.RoundStarted(monsterPlayers, humanPlayers, RoundStartedCallback);
        }

        /// <summary>
        /// Handles the meta server reply. A failed request, or a reply whose own IsOk is false,
        /// leaves both lists empty and every player's points unchanged. Clients are still notified
        /// and the round still moves on to unit selection.
        /// </summary>
        private void RoundStartedCallback(Response<RoundStartedResponse> response)
        {
            List<MutationPointState> mutationPointStates = new List<MutationPointState>();
            List<string> chosenMonsterNames = new List<string>();

            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning($"Failed to communicate monster changes to meta server!\n{response}");
            }
            else
            {
                foreach (KeyValuePair<string, int> kvp in response.ResponseData.PlayersNewMutationPointState)
                {
                    string identifier = kvp.Key;

                    // Bot keys come back in the prefixed form built in OnServerEnter, so the id is
                    // taken from the third '_' field before the lookup.
                    if (identifier.StartsWith(ROUND_START_BOT_PREFIX))
                    {
                        identifier = identifier.Split('_')[2];
                    }

                    PlayerControllerServer player = ServerPlayerManager.GetPlayerControllerByPlayerId(identifier);
                    // Unknown ids are logged with the raw key and skipped, so they add nothing to
                    // the lists sent to clients.
                    if (player == null)
                    {
                        Debug.LogErrorFormat("Could not find player to update mutation points, ID: {0}", kvp.Key);
                        continue;
                    }
                    
                    player.MutationPoints = kvp.Value;

                    // Lookup uses the player id, but the list sent to clients holds display names.
                    mutationPointStates.Add(new MutationPointState(player.PlayerName, player.MutationPoints));

                    // Monster names come only from players found in the reply, so a failed reply
                    // sends an empty array.
                    if (player.UnitSelectionControllerServer.IsSelectingMonster)
                    {
                        chosenMonsterNames.Add(player.PlayerName);
                    }
                }
            }

            foreach (PlayerControllerServer player in ServerPlayerManager.AllPlayers)
            {
                // Only non-bot players whose connection exists and reports ready receive the RPC.
                if (player.IsBot || ReferenceEquals(player.connectionToClient, null) || true != player.connectionToClient.isReady)
                {
                    continue;
                }
                
                // Each client gets the same two arrays, plus its own points and side.
                CallTargetSendNewMutationPointState(player.connectionToClient, player.MutationPoints, player.UnitSelectionControllerServer.IsSelectingMonster, chosenMonsterNames.ToArray(), mutationPointStates.ToArray());
            }

            // Reached on both the success and the failure path of the meta server call.
            CobraStateMachine.Instance.SetGlobalState(Types.GameStateType.UnitSelection, false);
        }

        /// <summary>
        /// Client side: it only logs its own points and side, then the monster names numbered from
        /// 1, then every name and point pair, one per line. Channel 4 matches the channel passed by
        /// the sender.
        /// </summary>
        [TargetRpc(channel = 4)]
        private void TargetSendNewMutationPointState(NetworkConnection connection, int playerMutationPoints, bool isPlayerMonster, string[] chosenMonsterNames, MutationPointState[] newMutationPointState)
        {
            StringBuilder valuesBuilder = new StringBuilder();
            valuesBuilder.AppendFormat("My points: {0} I'm a monster: {1}", playerMutationPoints, isPlayerMonster);
            for (int i = 0; i < chosenMonsterNames.Length; i++)
            {
                valuesBuilder.AppendFormat("\nMonster {0}: {1}", i + 1, chosenMonsterNames[i]);
            }

            foreach (MutationPointState mutationPointState in newMutationPointState)
            {
                valuesBuilder.AppendFormat("\n{0}: {1}", mutationPointState.Name, mutationPointState.Points);
            }

            Debug.Log(valuesBuilder.ToString());
        }

        protected override void OnServerExit()
        {
        }

        protected override void OnClientEnter()
        {
            if (PlayerControllerClient.Me != null)
            {
                PlayerControllerClient.Me.IsFirstSpawnInRound = true;
            }

            ClientSessionManager.TotalRoundsInSession++;
        }

        protected override void OnClientExit()
        {
        }

        #region Code Generation

        /// <summary>
        /// Identifies this TargetRpc. The sender writes it, and the static constructor registers
        /// the handler under it, so both must use the same value.
        /// </summary>
        private static int kTargetRpcTargetSendNewMutationPointState = -1282692229;

        /// <summary>
        /// Maps the id above to InvokeRpcTargetSendNewMutationPointState, so incoming messages
        /// carrying that id reach this class.
        /// </summary>
        static GameRoundInitializationState()
        {
            RegisterRpcDelegate(typeof(GameRoundInitializationState), kTargetRpcTargetSendNewMutationPointState, InvokeRpcTargetSendNewMutationPointState);
            NetworkCRC.RegisterBehaviour("GameRoundInitializationState", 0);
        }

        /// <summary>
        /// Client entry point for the TargetRpc. It reads arguments in exactly the order the sender
        /// writes them: points, monster flag, name array, state array. A change on one side must be
        /// mirrored on the other. The connection argument is the client's ready connection, not
        /// data from the message.
        /// </summary>
        protected static void InvokeRpcTargetSendNewMutationPointState(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetSendNewMutationPointState called on server.");
                return;
            }
            ((GameRoundInitializationState)obj).TargetSendNewMutationPointState(ClientScene.readyConnection, (int)reader.ReadPackedUInt32(), reader.ReadBoolean(), Unity.GeneratedNetworkCode._ReadArrayString_None(reader), Unity.GeneratedNetworkCode._ReadArrayMutationPointState_None(reader));
        }

        /// <summary>
        /// Server entry point. It returns with an error when no server is active. Otherwise it
        /// writes the header, the RPC id, this object's netId so the client finds the matching
        /// instance, and then the arguments.
        /// </summary>
        public void CallTargetSendNewMutationPointState(NetworkConnection connection, int playerMutationPoints, bool isPlayerMonster, string[] chosenMonsterNames, MutationPointState[] newMutationPointState)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetSendNewMutationPointState called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetSendNewMutationPointState);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // Points travel as a packed unsigned value. A negative count such as -1 becomes
            // 4294967295, and the reader's int cast turns it back into -1.
            networkWriter.WritePackedUInt32((uint)playerMutationPoints);
            networkWriter.Write(isPlayerMonster);
            Unity.GeneratedNetworkCode.____WriteArrayString_None(networkWriter, chosenMonsterNames);
            Unity.GeneratedNetworkCode._WriteArrayMutationPointState_None(networkWriter, newMutationPointState);
            SendTargetRPCInternal(connection, networkWriter, 4, "TargetSendNewMutationPointState");
        }

        #endregion
    }
}
