/*
 * Runs the end of a round: the server settles the result, and clients show it. On entering, the
 * server judges the winner and builds a ranked list of human players from the army and monster
 * score lists. It then sends each ready client its own RoundOverData by target RPC, reports the
 * round to the meta server, and starts a timer that sets the global state to a round restart. The
 * meta server's answer comes back later through a callback, which sends each player their gains
 * and any unlocks. Leaving the state stops that timer; on clients, entering stops spectating and
 * leaving hides the respawn UI.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    /// <summary>
    /// The end of a round in the normal game flow. The server decides the winner, reports the
    /// round to the meta server, sends each player their results, and after the round-over time
    /// restarts the round.
    /// </summary>
    public class GameRoundOverState : global::StateMachine.Base.BaseRoundOverState
    {
        /// <summary>
        /// Army players shown on the results screen.
        /// </summary>
        private const int TOP_ARMY_PLAYERS = 3;

        [Server]
        protected override void OnServerEnter()
        {
            // The winner is decided once here, and every later step reuses this flag, so the
            // results, the meta report and the delays all agree.
            bool didMonstersWin = RoundData.CheckMonstersVictory();
            UnitMetaType winningTeam = didMonstersWin ? UnitMetaType.Monster : UnitMetaType.Army;
            List<PlayerControllerScoreData> armyScores = ScoreManager.Instance.GetArmyScoreDatas();
            PlayerControllerScoreData[] monsterScores = ScoreManager.Instance.GetAllMonstersData();

            // Bots are left out of the meta report, but their entries still hold places in the
            // score lists, so a human's RoundRank also counts any bots ranked above them.
            List<RoundEndPlayerData> roundEndPlayersData = armyScores.Concat(monsterScores)
                .Where(scoreData => !scoreData.PlayerControllerServer.IsBot)
                .Select(scoreData => new RoundEndPlayerData
                {
                    Id = scoreData.PlayerControllerServer.PlayerId,
                    RoundRank = GetTeamRank(scoreData, armyScores, monsterScores)
                })
                .ToList();

            // The base hook receives the number of portals still available at round end and the
            // human-only list, before any client message is sent.
            OnRoundOverServer(PortalsManager.Instance.AvailablePortals.Count, didMonstersWin, roundEndPlayersData);
            if (didMonstersWin)
            {
                OnMonstersWon();
            }
            else
            {
                OnArmyWon();
            }

            // The same delay goes to clients as DelayScoreScreen and into the restart timer, which
            // keeps the score screen and the restart in step.
            float delayScoreScreen = didMonstersWin ? GlobalConfigManager.instance.RoundOverDelayMonstersWon : GlobalConfigManager.instance.RoundOverDelayArmyWon;
            SendRoundOverData(didMonstersWin, armyScores, monsterScores, delayScoreScreen);
            // The report is asynchronous, so rewards reach players only when OnRoundOverResponse
            // runs, which may be after clients already show the score screen.
            InternalMetaServerWrapper.RoundOver(winningTeam, roundEndPlayersData, response => OnRoundOverResponse(winningTeam, roundEndPlayersData, response));
            // If the state is left before the timer ends, OnServerExit cancels this coroutine.
            StartCoroutine(RestartRoundAfterDelay(delayScoreScreen));
        }

        /// <summary>
        /// A player's place among the players of their team, from 1.
        /// </summary>
        private static int GetTeamRank(PlayerControllerScoreData scoreData, List<PlayerControllerScoreData> armyScores, PlayerControllerScoreData[] monsterScores)
        {
            // The index starts at 0, so the top army player gets rank 1. A player missing from the
            // army list is looked up among the monsters, and because every scoreData comes from
            // one of the two lists, the result is never below 1.
            int armyIndex = armyScores.IndexOf(scoreData);
            return (armyIndex >= 0 ? armyIndex : System.Array.IndexOf(monsterScores, scoreData)) + 1;
        }

        [Server]
        private void SendRoundOverData(bool didMonstersWin, List<PlayerControllerScoreData> armyScores, PlayerControllerScoreData[] monsterScores, float delayScoreScreen)
        {
            foreach (PlayerControllerServer player in ServerPlayerManager.AllHumanPlayers)
            {
                // Players without a ready connection get no results, and nothing queues the
                // results for them later.
                if (player.connectionToClient == null || !player.connectionToClient.isReady)
                {
                    continue;
                }

                PlayerControllerScoreData playerScore = ScoreManager.Instance.GetPlayerScoreData(player);
                // A player with no score entry is placed on a team by their current unit
                // selection.
                bool isMonster = playerScore != null ? playerScore.PlayerScore.UnitType.IsUnitTypeMonster() : player.UnitSelectionControllerServer.IsSelectingMonster;
                // Monster data is sent in full, army data only for the top three.
                // LocalPlayerRankPosition looks only in the army list: the second army player gets
                // 2, while a monster or unscored player gets IndexOf -1 plus 1, which is 0.
                CallTargetRoundOver(player.connectionToClient, new RoundOverData
                {
                    TopMonstersData = monsterScores.Select(scoreData => scoreData.PlayerScore).ToArray(),
                    TopMonsterPlayerIds = monsterScores.Select(scoreData => scoreData.PlayerControllerServer.PlayerId).ToArray(),
                    TopArmyData = armyScores.Take(TOP_ARMY_PLAYERS).Select(scoreData => scoreData.PlayerScore).ToArray(),
                    LocalData = playerScore != null ? playerScore.PlayerScore : default(PlayerScoreData),
                    TimeToNextRound = GlobalConfigManager.instance.RoundOverTime,
                    LocalPlayerRankPosition = armyScores.IndexOf(playerScore) + 1,
                    DidMonstersWin = didMonstersWin,
                    GainedRewards = player.PlayerScoreSessionProgressTracker != null ? player.PlayerScoreSessionProgressTracker.TotalRewards : default(Reward),
                    DelayScoreScreen = delayScoreScreen,
                    DidMyTeamWin = isMonster == didMonstersWin
                });
            }
        }

        /// <summary>
        /// Hands each player the rewards the meta server gave them.
        /// </summary>
        private void OnRoundOverResponse(UnitMetaType winningTeam, List<RoundEndPlayerData> roundEndPlayersData, Response<RoundOverResponse> response)
        {
            // Both the transport result and the meta server's own result must be ok; otherwise
            // nothing is handed out, and the round still restarts on its timer.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning($"Failed to report round over to meta server!\n{response}");
                return;
            }

            OnRoundOverResponseServer(winningTeam, response.ResponseData.PlayersData, roundEndPlayersData);

            // A null player list is treated as empty.
            foreach (RoundOverPlayerResult playerResult in response.ResponseData.PlayersData ?? new RoundOverPlayerResult[0])
            {
                PlayerControllerServer player = ServerPlayerManager.GetPlayerControllerByPlayerId(playerResult.Id);
                // Results for players who have left, for bots and for connections that are not
                // ready are skipped.
                if (player == null || player.IsBot || player.connectionToClient == null || !player.connectionToClient.isReady)
                {
                    continue;
                }

                // Starts from the player's current mutation points; when the meta server sends a
                // point-state map, whatever TryGetValue writes for this id is sent instead.
                int mutationPoints = player.MutationPoints;
                if (response.ResponseData.PlayersNewMutationPointState != null)
                {
                    response.ResponseData.PlayersNewMutationPointState.TryGetValue(playerResult.Id, out mutationPoints);
                }

                player.ClientController.CallTargetRoundOverGains(player.connectionToClient, playerResult, mutationPoints);
                if (playerResult.Unlocks != null)
                {
                    // Unlocks are sent to the client as a JSON string.
                    player.ClientController.CallTargetArenaUnlocked(player.connectionToClient, MideRel.Utils.JsonUtil.Serialize(playerResult.Unlocks));
                }
            }
        }

        /// <summary>
        /// The score screen's delay holds back the next round too; the round-over time runs after it.
        /// </summary>
        [Server]
        private IEnumerator RestartRoundAfterDelay(float delayScoreScreen)
        {
            // For example, a 3 s score-screen delay and a 10 s round-over time restart the round
            // 13 s after the state was entered.
            yield return new WaitForSeconds(delayScoreScreen + GlobalConfigManager.instance.RoundOverTime);
            CobraStateMachine.Instance.SetGlobalState(GameStateType.RestartRound);
        }

        /// <summary>
        /// Leaving early (the round restarted by other means) drops the pending restart.
        /// </summary>
        [Server]
        protected override void OnServerExit()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// A dead player stops watching others once the round is over.
        /// </summary>
        [Client]
        protected override void OnClientEnter()
        {
            SpectatingManager.TryStop();
        }

        [Client]
        protected override void OnClientExit()
        {
            GameUIManager.instance.HideRespawn();
        }

        [TargetRpc(channel = 4)]
        private void TargetRoundOver(NetworkConnection connection, RoundOverData roundOverData)
        {
            OnRoundOverClient(roundOverData);
        }

        #region Code Generation

        /// <summary>
        /// This key ties the sender and receiver of the RPC together: CallTargetRoundOver writes
        /// it, and the static constructor registers InvokeRpcTargetRoundOver under it.
        /// </summary>
        private static int kTargetRpcTargetRoundOver = 442431374;

        static GameRoundOverState()
        {
            RegisterRpcDelegate(typeof(GameRoundOverState), kTargetRpcTargetRoundOver, InvokeRpcTargetRoundOver);
            NetworkCRC.RegisterBehaviour("GameRoundOverState", 0);
        }

        protected static void InvokeRpcTargetRoundOver(NetworkBehaviour obj, NetworkReader reader)
        {
            // The receiving side only runs on an active client; anywhere else the message is
            // logged and dropped.
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetRoundOver called on server.");
                return;
            }
            ((GameRoundOverState)obj).TargetRoundOver(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadRoundOverData_None(reader));
        }

        public void CallTargetRoundOver(NetworkConnection connection, RoundOverData roundOverData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetRoundOver called on client.");
                return;
            }
            // Fields are written in a fixed order: two short header values, the packed RPC key,
            // this object's network id, then the payload. InvokeRpcTargetRoundOver reads the
            // payload back with the matching reader, so both sides must change together.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetRoundOver);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            Unity.GeneratedNetworkCode._WriteRoundOverData_None(networkWriter, roundOverData);
            // Only the given connection receives the message, on channel 4 as set in the TargetRpc
            // attribute.
            SendTargetRPCInternal(connection, networkWriter, 4, "TargetRoundOver");
        }

        #endregion
    }
}
