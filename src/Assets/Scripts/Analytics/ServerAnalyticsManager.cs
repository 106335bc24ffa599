/*
 * Turns server-side game events into analytics events and hands them to one shared analytics
 * manager. Init creates that manager and subscribes to round-over, game-state, login and
 * disconnection notifications. Login in turn subscribes each human player to mount, dismount and
 * unit-spawn notifications, and every spawned unit's death is watched until it fires or the player
 * starts disconnecting. Each handler creates an event, fills the common unit fields through
 * TrySetBaseUnitRoundEvent (extended by the exit and round-end variants), adds army- or
 * monster-specific figures from the unit's round data, and logs it. Bots are kept out of all
 * per-player events.
 */
using Assets.Scripts.Analytics.Events;
using Assets.Scripts.Analytics.Events.Base;
using Assets.Scripts.Analytics.Events.Round;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Server;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using MideRel.Analytics;
using MideRel.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    /// <summary>
    /// All state is static, so the four subscriptions made in Init stay attached for as long as
    /// their publishers keep them; nothing in this class removes them.
    /// </summary>
    public static class ServerAnalyticsManager
    {
        /// <summary>
        /// Stays null until Init creates it successfully, and being non-null is also what tells
        /// Init it has already run.
        /// </summary>
        private static CobraAnalyticsManager _analyticsManager;

        /// <summary>
        /// Prepare for analytics logging on the game server; the handlers are attached once, however
        /// often the server starts a game.
        /// </summary>
        public static void Init()
        {
            // Returning when the manager already exists keeps a second Init from attaching every
            // handler twice. With analytics switched off in the shared configuration, nothing is
            // created or subscribed, so no handler here ever runs.
            if (_analyticsManager != null || !StaticConfigurationManager.SharedConfiguration.AnalyticsEnabled)
            {
                return;
            }

            _analyticsManager = CobraAnalyticsManagerInitialiser.InstantiateAnalyticsManager(StaticConfigurationManager.AnalyticsManagerConfiguration);
            // On a failed creation the method returns before subscribing, which keeps the handlers
            // below, and therefore LogEvent, from ever dereferencing a null manager.
            if (_analyticsManager == null)
            {
                Debug.LogError("Unable to initialize server analytics manager");
                return;
            }

            // These handlers are only attached after the manager exists; the per-player handlers
            // are attached later from OnPlayerLoggedIn and OnUnitSpawnedServer.
            global::StateMachine.Base.BaseRoundOverState.RoundOverResponseServer += RoundOverResponseServer;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
            PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
            WelrenexNetworkManager.Instance.StartPlayerDisconnection += OnStartPlayerDisconnection;
        }

        /// <summary>
        /// Logs one global round-end event, then one end-of-round event for each human player in
        /// roundOverPlayerResults who still has a unit and whose common fields could be filled.
        /// </summary>
        private static void RoundOverResponseServer(UnitMetaType winningTeam, RoundOverPlayerResult[] roundOverPlayerResults, List<RoundEndPlayerData> roundEndPlayerDatas)
        {
            // Throw out server where there are no players currently on it and never was players on it.
            int currentPlayerAmountOnServer = ServerPlayerManager.AllHumanPlayers.Count();
            // Counts players who joined during the round, so a server that had players who have
            // all left still reports; only when both this and the current human count are zero is
            // nothing logged.
            int roundPlayerJoinCounter = RoundData.PlayersJoinedInRoundCounter;
            if (roundPlayerJoinCounter <= 0 && currentPlayerAmountOnServer <= 0)
            {
                return;
            }

            // Elapsed time is the configured round length minus what remains, e.g. a round time of
            // 300 with 45 remaining gives 255.
            int roundDuration = MonoSingleton<GlobalConfigManager>.instance.RoundTime - RoundTimeManager.Instance.RemainingTimeSyncVar;
            PlayerControllerScoreData topMonsterScoreData = ScoreManager.Instance.GetTopMonsterScoreData();
            List<PlayerControllerScoreData> armyScoreDatas = ScoreManager.Instance.GetArmyScoreDatas();

            // Takes the first three entries in the order GetArmyScoreDatas returns them, so fewer
            // than three army entries yields a shorter array.
            PlayerControllerServer[] armyPlayerControllers = armyScoreDatas
                .Take(3)
                .Select(x => x.PlayerControllerServer)
                .ToArray();

            // These stay empty strings whenever the matching placement cannot be filled below.
            string bestMonsterPlayerIdString = string.Empty;
            string firstPlaceArmyPlayerIdString = string.Empty;
            string secondPlaceArmyPlayerIdString = string.Empty;
            string thirdPlaceArmyPlayerIdString = string.Empty;
            if (topMonsterScoreData != null)
            {
                // Bot players are reported with the literal "BotPlayer" instead of a public id,
                // the same substitution used for the army places and for killers.
                bestMonsterPlayerIdString = !topMonsterScoreData.PlayerControllerServer.IsBot ? topMonsterScoreData.PlayerControllerServer.PublicId : "BotPlayer";
            }
            else
            {
                Debug.LogError("No top monster selected");
            }

            // The three placement ids are only filled when exactly three army controllers were
            // taken; with one or two, all three stay empty and an error is logged.
            if (!armyPlayerControllers.IsNullOrEmpty() && armyPlayerControllers.Length == 3)
            {
                firstPlaceArmyPlayerIdString = !armyPlayerControllers[0].IsBot ? armyPlayerControllers[0].PublicId : "BotPlayer";
                secondPlaceArmyPlayerIdString = !armyPlayerControllers[1].IsBot ? armyPlayerControllers[1].PublicId : "BotPlayer";
                thirdPlaceArmyPlayerIdString = !armyPlayerControllers[2].IsBot ? armyPlayerControllers[2].PublicId : "BotPlayer";
            }
            else
            {
                Debug.LogError($"There are only {armyPlayerControllers.Length} army units for scoring (should be at least 3)");
            }

            // Bots are derived as total players minus humans, e.g. 10 players with 6 humans gives
            // 4 bots.
            GlobalRoundEndEvent globalRoundEndEvent = new GlobalRoundEndEvent(WelrenexNetworkManager.ServerId, RoundData.RoundId)
            {
                PlayersEndRound = currentPlayerAmountOnServer,
                BotsEndRound = ServerPlayerManager.PlayerCount - currentPlayerAmountOnServer,
                PlayersJoinedRoundAmount = roundPlayerJoinCounter,
                RoundDuration = roundDuration,
                WinningTeam = winningTeam.ToString(),
                BestMonsterPlayerId = bestMonsterPlayerIdString,
                FirstPlacePlayerId = firstPlaceArmyPlayerIdString,
                SecondPlacePlayerId = secondPlaceArmyPlayerIdString,
                ThirdPlacePlayerId = thirdPlaceArmyPlayerIdString
            };
            LogEvent(globalRoundEndEvent);

            // Players whose controller is gone, who are bots, or who have no unit are skipped with
            // continue, as are those whose common event fields cannot be set.
            foreach (RoundOverPlayerResult roundOverPlayerResult in roundOverPlayerResults)
            {
                PlayerControllerServer playerControllerServer = ServerPlayerManager.GetPlayerControllerByPlayerId(roundOverPlayerResult.Id);
                if (playerControllerServer == null || playerControllerServer.IsBot)
                {
                    continue; // Not monitoring bot analytics
                }

                BaseUnit unit = playerControllerServer.Unit;
                if (unit == null)
                {
                    continue;
                }
                
                // Rank comes from the matching round-end entry by id; a player with no entry gets
                // rank 0.
                RoundEndPlayerData roundEndPlayerData = roundEndPlayerDatas.FirstOrDefault(x => x.Id == roundOverPlayerResult.Id);
                int playerRoundRank = roundEndPlayerData == null ? 0 : roundEndPlayerData.RoundRank;
                // The team decides both the event type and which round-data subclass the unit's
                // BaseUnitRoundData is read as.
                if (unit.IsArmy)
                {
                    ArmyEndRoundEvent armyEndRoundEvent = new ArmyEndRoundEvent(playerControllerServer.PublicId);

                    bool setArmyEventResult = TrySetBaseRoundEndEvent(unit, roundOverPlayerResult, playerRoundRank, armyEndRoundEvent);
                    if (!setArmyEventResult)
                    {
                        continue;
                    }

                    // The army branch reports damage per ability, while the monster branch below
                    // reports kills per ability plus stepped-on kills, destroyed buildings and
                    // distance.
                    Events.Data.ArmyUnitRoundData armyUnitData = (Events.Data.ArmyUnitRoundData)unit.BaseUnitRoundData;
                    armyEndRoundEvent.MainAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(unit.IsArmy));
                    armyEndRoundEvent.SecondaryAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.IsArmy));

                    LogEvent(armyEndRoundEvent);
                }
                else
                {
                    MonsterEndRoundEvent monsterEndRoundEvent = new MonsterEndRoundEvent(playerControllerServer.PublicId);

                    bool setMonsterEndRoundEvent = TrySetBaseRoundEndEvent(unit, roundOverPlayerResult, playerRoundRank, monsterEndRoundEvent);
                    if (!setMonsterEndRoundEvent)
                    {
                        continue;
                    }

                    Events.Data.MonsterUnitRoundData monsterUnitData = (Events.Data.MonsterUnitRoundData)unit.BaseUnitRoundData;
                    // Index 0 is read as the default ability, alongside the main and secondary
                    // indices AbilityUtil gives for a non-army unit.
                    monsterEndRoundEvent.DefaultAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(0);
                    monsterEndRoundEvent.MainAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(AbilityUtil.GetMainAbilityIndex(unit.IsArmy));
                    monsterEndRoundEvent.SecondaryAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.IsArmy));
                    monsterEndRoundEvent.SteppedOnKillingAmount = monsterUnitData.SteppedOnKillingAmount;
                    monsterEndRoundEvent.BuildingsDestroyed = monsterUnitData.BuildingsDestroyed;
                    monsterEndRoundEvent.DistanceTraveled = monsterUnitData.DistanceTraveled;
                    LogEvent(monsterEndRoundEvent);
                }

                // Pending events are submitted after each logged player event, so the global event
                // and every player report reach the manager's submit step before the handler
                // returns; a player skipped by continue does not trigger a submit.
                _analyticsManager.SubmitAllPendingEvents();
            }
        }

        /// <summary>
        /// Reacts only to a change into Running, and logs nothing when no human is on the server at
        /// that moment.
        /// </summary>
        private static void OnGameStateChanged(GameStateType gameStateType)
        {
            if (gameStateType != GameStateType.Running)
            {
                return;
            }

            int currentPlayerAmountOnServer = ServerPlayerManager.AllHumanPlayers.Count();
            if (currentPlayerAmountOnServer <= 0)
            {
                return;
            }

            // Average ranks are rounded with Mathf.RoundToInt, which rounds halves to the even
            // integer, e.g. 2.5 becomes 2 and 3.5 becomes 4.
            GlobalRoundStartEvent globalRoundStartEvent = new GlobalRoundStartEvent(WelrenexNetworkManager.ServerId, RoundData.RoundId)
            {
                PlayersInRound = currentPlayerAmountOnServer,
                BotsInRound = ServerPlayerManager.PlayerCount - currentPlayerAmountOnServer,
                ArmyRank = Mathf.RoundToInt(GameDirector.Instance.GetAverageArmyPlayersRank()),
                MonsterRank = Mathf.RoundToInt(GameDirector.Instance.GetAverageMonsterPlayersRank())
            };
            LogEvent(globalRoundStartEvent);
        }

        /// <summary>
        /// Only human players get the mount and spawn handlers, so mount events and unit deaths are
        /// never tracked for bots through this path.
        /// </summary>
        private static void OnPlayerLoggedIn(PlayerControllerServer playerControllerServer)
        {
            if (playerControllerServer.IsBot)
            {
                return;
            }

            // These three subscriptions are mirrored by the removals in
            // OnStartPlayerDisconnection.
            playerControllerServer.ClientController.NetworkMountableUnitControls.EnteredMountableUnit += OnEnteredMountableUnit;
            playerControllerServer.ClientController.NetworkMountableUnitControls.ExitedMountableUnit += OnExitedMountableUnit;
            playerControllerServer.UnitSpawned += OnUnitSpawnedServer;
        }
        
        /// <summary>
        /// Each newly spawned unit gets its own death subscription; OnUnitDiedServer removes it
        /// when the unit dies, so a player's successive units do not pile up handlers.
        /// </summary>
        private static void OnUnitSpawnedServer(PlayerControllerServer player, BaseUnit baseUnit)
        {
            baseUnit.Damageable.Died += OnUnitDiedServer;
        }

        /// <summary>
        /// Logs the state of the unit the player leaves when mounting, together with the health
        /// ratio of the mountable unit being entered.
        /// </summary>
        private static void OnEnteredMountableUnit(BaseUnit previousUnit, BaseNetworkedMountableUnit targetMountableUnit)
        {
            PlayerControllerServer playerControllerServer = previousUnit.PlayerController.ServerController;
            EnterMountableUnitEvent enterMountableUnitEvent = new EnterMountableUnitEvent(playerControllerServer.PublicId);

            bool setEvent = TrySetBaseUnitRoundEvent(previousUnit, enterMountableUnitEvent);
            if (!setEvent)
            {
                return;
            }

            // The leaving unit's round data is read as army data here and in the exit handler, for
            // the two ability damage figures.
            Events.Data.ArmyUnitRoundData armyUnitData = (Events.Data.ArmyUnitRoundData)previousUnit.BaseUnitRoundData;
            enterMountableUnitEvent.MainAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(previousUnit.IsArmy));
            enterMountableUnitEvent.SecondaryAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(previousUnit.IsArmy));
            // Both health figures are the Damageable LifeRatio values as they stand at the moment
            // of mounting.
            enterMountableUnitEvent.UnitHealthPercentage = previousUnit.Damageable.LifeRatio;
            enterMountableUnitEvent.MountableUnitHealthPercentage = targetMountableUnit.Damageable.LifeRatio;
            LogEvent(enterMountableUnitEvent);
        }

        /// <summary>
        /// Mirrors the mount event for the gunner unit, but reports only the mountable unit's
        /// health, not the gunner's.
        /// </summary>
        private static void OnExitedMountableUnit(BaseUnit gunnerUnit, BaseNetworkedMountableUnit baseNetworkedMountableUnit)
        {
            PlayerControllerServer playerController = gunnerUnit.PlayerController.ServerController;
            ExitMountableUnitEvent exitMountableUnitEvent = new ExitMountableUnitEvent(playerController.PublicId);

            bool setEvent = TrySetBaseUnitRoundEvent(gunnerUnit, exitMountableUnitEvent);
            if (!setEvent)
            {
                return;
            }

            Events.Data.ArmyUnitRoundData armyUnitData = (Events.Data.ArmyUnitRoundData)gunnerUnit.BaseUnitRoundData;
            exitMountableUnitEvent.MainAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(gunnerUnit.IsArmy));
            exitMountableUnitEvent.SecondaryAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(gunnerUnit.IsArmy));
            exitMountableUnitEvent.MountableUnitHealthPercentage = baseNetworkedMountableUnit.Damageable.LifeRatio;
            LogEvent(exitMountableUnitEvent);
        }

        /// <summary>
        /// Logs a death event for a human player's unit, but only while the game is running and the
        /// player is not in the middle of mounting.
        /// </summary>
        private static void OnUnitDiedServer(Damageable damageable)
        {
            // Unsubscribing first, before any filter, means this damageable's handler is removed
            // even when the death is not logged.
            damageable.Died -= OnUnitDiedServer;

            // Any missing link from damageable to server controller, a bot owner, a game state
            // other than Running, or an ongoing mount ends the handler without logging.
            if (damageable.BaseUnit == null ||
                damageable.BaseUnit.PlayerController == null ||
                damageable.BaseUnit.PlayerController.ServerController == null || 
                damageable.BaseUnit.PlayerController.ServerController.IsBot ||
                CobraStateMachine.Instance.GameState != GameStateType.Running ||
                damageable.BaseUnit.PlayerController.ClientController.NetworkMountableUnitControls.IsMounting)
            {
                return;
            }

            BaseUnit baseUnit = damageable.BaseUnit;
            PlayerControllerServer playerControllerServer = baseUnit.PlayerController.ServerController;
            if (baseUnit.IsArmy)
            {
                ArmyUnitDiedEvent armyUnitDiedEvent = new ArmyUnitDiedEvent(playerControllerServer.PublicId);
                bool setArmyEventResult = TrySetBaseUnitRoundEvent(baseUnit, armyUnitDiedEvent);
                if (!setArmyEventResult)
                {
                    return;
                }

                Events.Data.ArmyUnitRoundData armyUnitData = (Events.Data.ArmyUnitRoundData)baseUnit.BaseUnitRoundData;
                armyUnitDiedEvent.IsSuicide = armyUnitData.DidSuicide;
                armyUnitDiedEvent.MainAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(baseUnit.IsArmy));
                armyUnitDiedEvent.SecondaryAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(baseUnit.IsArmy));
                // Killer fields are only filled for a death with a known killer that was not a
                // suicide; otherwise they keep the event's defaults while IsSuicide still records
                // the suicide flag.
                if (armyUnitData.KillerBaseUnit != null && !armyUnitData.DidSuicide)
                {
                    armyUnitDiedEvent.KillingAbility = armyUnitData.KillingAbilityType.ToString();
                    armyUnitDiedEvent.KillerPlayerId = !armyUnitData.KillerBaseUnit.IsBotPlayer ? armyUnitData.KillerBaseUnit.PublicId : "BotPlayer";
                    armyUnitDiedEvent.KillerUnitType = armyUnitData.KillerBaseUnit.Type.ToString();
                }
                LogEvent(armyUnitDiedEvent);
            }
            else
            {
                MonsterUnitDiedEvent monsterUnitDiedEvent = new MonsterUnitDiedEvent(playerControllerServer.PublicId);
                bool setMonsterEventResult = TrySetBaseUnitRoundEvent(baseUnit, monsterUnitDiedEvent);
                if (!setMonsterEventResult)
                {
                    return;
                }

                Events.Data.MonsterUnitRoundData monsterUnitData = (Events.Data.MonsterUnitRoundData)baseUnit.BaseUnitRoundData;
                monsterUnitDiedEvent.DefaultAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(0);
                monsterUnitDiedEvent.MainAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(AbilityUtil.GetMainAbilityIndex(baseUnit.IsArmy));
                monsterUnitDiedEvent.SecondaryAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(AbilityUtil.GetSecondaryAbilityIndex(baseUnit.IsArmy));
                monsterUnitDiedEvent.SteppedOnKillingAmount = monsterUnitData.SteppedOnKillingAmount;
                monsterUnitDiedEvent.BuildingsDestroyed = monsterUnitData.BuildingsDestroyed;
                monsterUnitDiedEvent.DistanceTraveled = monsterUnitData.DistanceTraveled;
                LogEvent(monsterUnitDiedEvent);
            }
        }

        /// <summary>
        /// Detaches the per-player handlers, then for a human with a unit during a running game
        /// logs an exit event whose rank figures come from an asynchronous player-left call.
        /// </summary>
        private static void OnStartPlayerDisconnection(PlayerControllerServer playerControllerServer)
        {
            // These removals run for every disconnecting player, including bots, before any
            // filter, and the death handler is only removed from the current unit.
            playerControllerServer.UnitSpawned -= OnUnitSpawnedServer;
            playerControllerServer.ClientController.NetworkMountableUnitControls.EnteredMountableUnit -= OnEnteredMountableUnit;
            playerControllerServer.ClientController.NetworkMountableUnitControls.ExitedMountableUnit -= OnExitedMountableUnit;
            // Both the unit and its Damageable are checked before reaching into them.
            if (playerControllerServer.Unit && playerControllerServer.Unit.Damageable)
                playerControllerServer.Unit.Damageable.Died -= OnUnitDiedServer;

            // Bots, players without a unit, and disconnections outside Running log nothing.
            if (playerControllerServer.IsBot ||
                playerControllerServer.Unit == null ||
                CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }

            BaseUnit baseUnit = playerControllerServer.Unit;
            if (baseUnit.IsArmy)
            {
                ArmyExitRoundEvent armyExitRoundEvent = new ArmyExitRoundEvent(playerControllerServer.PublicId);

                // All unit and session figures are gathered now, before the asynchronous call, so
                // they describe the player at the start of disconnection.
                bool setEvent = TrySetBaseExitRoundEvent(baseUnit, armyExitRoundEvent);
                if (!setEvent)
                {
                    return;
                }

                Events.Data.ArmyUnitRoundData armyUnitData = (Events.Data.ArmyUnitRoundData)baseUnit.BaseUnitRoundData;
                armyExitRoundEvent.MainAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(baseUnit.IsArmy));
                armyExitRoundEvent.SecondaryAbilityDamageDone = armyUnitData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(baseUnit.IsArmy));

                // The event is logged in either outcome: on failure without rank data, on success
                // with the earned and total rank points from the response.
                WelrenexNetworkManager.Instance.WhenPlayerLeft(playerControllerServer.PlayerId).
                    Catch((Exception exception) => 
                    {
                        LogEvent(armyExitRoundEvent);
                    }).
                    Done((PlayerLeftResponse response) =>
                    {
                        armyExitRoundEvent.TotalRankEarned = response.RankPoints;
                        armyExitRoundEvent.PlayerRank = response.TotalRankPoints;
                        LogEvent(armyExitRoundEvent);
                    });
            }
            else
            {
                MonsterExitRoundEvent monsterExitRoundEvent = new MonsterExitRoundEvent(playerControllerServer.PublicId);
                bool setEvent = TrySetBaseExitRoundEvent(baseUnit, monsterExitRoundEvent);
                if (!setEvent)
                {
                    return;
                }

                Events.Data.MonsterUnitRoundData monsterUnitData = (Events.Data.MonsterUnitRoundData)baseUnit.BaseUnitRoundData;
                monsterExitRoundEvent.DefaultAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(0);
                monsterExitRoundEvent.MainAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(AbilityUtil.GetMainAbilityIndex(baseUnit.IsArmy));
                monsterExitRoundEvent.SecondaryAbilityKillingAmount = monsterUnitData.GetKillsAmountWithAbility(AbilityUtil.GetSecondaryAbilityIndex(baseUnit.IsArmy));
                monsterExitRoundEvent.SteppedOnKillingAmount = monsterUnitData.SteppedOnKillingAmount;
                monsterExitRoundEvent.BuildingsDestroyed = monsterUnitData.BuildingsDestroyed;
                monsterExitRoundEvent.DistanceTraveled = monsterUnitData.DistanceTraveled;

                // Same two-path logging as the army branch, with the monster kill figures already
                // filled in before the call.
                WelrenexNetworkManager.Instance.WhenPlayerLeft(playerControllerServer.PlayerId).
                    Catch((Exception exception) =>
                    {
                        LogEvent(monsterExitRoundEvent);
                    }).
                    Done((PlayerLeftResponse response) =>
                    {
                        monsterExitRoundEvent.TotalRankEarned = response.RankPoints;
                        monsterExitRoundEvent.PlayerRank = response.TotalRankPoints;
                        LogEvent(monsterExitRoundEvent);
                    });
            }
        }

        /// <summary>
        /// Fills the fields every per-unit event shares. Returns false, leaving the event unlogged
        /// by its callers, when the unit, the player's meta state manager or the unit selection
        /// controller is null; the selection controller is fetched only for this check.
        /// </summary>
        private static bool TrySetBaseUnitRoundEvent(BaseUnit unit, BaseUnitRoundEvent baseUnitRoundEvent)
        {
            if (unit == null)
            {
                return false;
            }

            // Both indices depend only on the team and select the equipped items whose types and
            // levels are reported.
            int mainIndex = AbilityUtil.GetMainAbilityIndex(unit.IsArmy);
            int secondaryIndex = AbilityUtil.GetSecondaryAbilityIndex(unit.IsArmy);
            PlayerMetaStateManager playerMetaStateManager = unit.PlayerController.ServerController.PlayerMetaStateManager;

            if (playerMetaStateManager == null)
            {
                return false;
            }

            UnitSelectionControllerServer unitSelectionControllerServer = unit.PlayerController.ServerController.UnitSelectionControllerServer;
            if (unitSelectionControllerServer == null)
            {
                return false;
            }

            // Player session data is filled before the unit fields; that step can stop early after
            // logging an error, yet this method still returns true.
            PopulateBaseCobraPlayerEventData(baseUnitRoundEvent, unit.PlayerController.ServerController);
            UnitEquippedItems unitEquippedItems = unit.UnitEquippedItems;

            // The casts to int drop the fraction, e.g. a TimeAlive of 12.9 is reported as 12.
            baseUnitRoundEvent.UnitDuration = (int)unit.TimeAlive;
            baseUnitRoundEvent.NoInputDuration = (int)unit.NoInputDuration;
            baseUnitRoundEvent.Team = !unit.IsArmy ? "Monster" : "Army";
            baseUnitRoundEvent.UnitType = unit.Type.ToString();
            baseUnitRoundEvent.MainAbilityType = unitEquippedItems[mainIndex].ToString();
            // An equipped item with no armory data in the player's meta state is reported at level
            // 0; the same rule applies to the secondary ability.
            baseUnitRoundEvent.MainAbilityLevel = playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[mainIndex]) == null ? 0 : playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[mainIndex]).Level;
            baseUnitRoundEvent.SecondaryAbilityType = unitEquippedItems[secondaryIndex].ToString();
            baseUnitRoundEvent.SecondaryAbilityLevel = playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[secondaryIndex]) == null ? 0 : playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[secondaryIndex]).Level;
            baseUnitRoundEvent.MainAbilityScore = unit.BaseUnitRoundData.GetScoreGainedWithAbility(AbilityUtil.GetMainAbilityIndex(unit.IsArmy));
            baseUnitRoundEvent.SecondaryAbilityScore = unit.BaseUnitRoundData.GetScoreGainedWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.IsArmy));
            baseUnitRoundEvent.GemsEarned = unit.BaseUnitRoundData.GemsEarned;
            baseUnitRoundEvent.CoinsEarned = unit.BaseUnitRoundData.CoinsEarned;
            baseUnitRoundEvent.UnitScore = unit.BaseUnitRoundData.UnitScore;
            return true;
        }

        /// <summary>
        /// Extends the common fields with session-wide totals for a player leaving mid-round, and
        /// fails when the common step fails or the player has no session progress tracker.
        /// </summary>
        private static bool TrySetBaseExitRoundEvent(BaseUnit unit, BaseExitRoundEvent baseExitRoundEvent)
        {
            if (!TrySetBaseUnitRoundEvent(unit, baseExitRoundEvent))
            {
                return false;
            }

            PlayerControllerServer playerControllerServer = unit.PlayerController.ServerController;
            PlayerSessionProgressTracker playerProgressTracker = playerControllerServer.PlayerScoreSessionProgressTracker;
            if (playerProgressTracker == null)
            {
                return false;
            }

            // Session rewards are taken before ForceDumpUnitScore runs, and the round score, play
            // time and damage queries below run after it.
            Reward playerTotalSessionReward = playerProgressTracker.TotalRewards;
            ScoreManager.Instance.ForceDumpUnitScore(unit);

            // Player and bot counts are taken at the moment of leaving, with bots again derived as
            // total minus humans.
            int currentPlayerAmountOnServer = ServerPlayerManager.AllHumanPlayers.Count();
            int currentBotAmountOnServer = ServerPlayerManager.PlayerCount - currentPlayerAmountOnServer;
            
            baseExitRoundEvent.IsKicked = playerControllerServer.IsKicked;
            baseExitRoundEvent.BotsInRound = currentBotAmountOnServer;
            baseExitRoundEvent.PlayersInRound = currentPlayerAmountOnServer;
            baseExitRoundEvent.TotalCoinsEarned = playerTotalSessionReward.SoftCurrency;
            baseExitRoundEvent.TotalGemsEarned = playerTotalSessionReward.HardCurrency;
            baseExitRoundEvent.RoundScore = (int)ScoreManager.Instance.GetPlayerRoundScore(playerControllerServer);
            baseExitRoundEvent.RoundPlayTime = (int)ScoreManager.Instance.GetPlayerAccumelatedPlayTime(playerControllerServer);
            baseExitRoundEvent.TotalDamage = (int)ScoreManager.Instance.GetPlayerTotalDamage(playerControllerServer);

            return true;
        }

        /// <summary>
        /// Extends the common fields with the results delivered by the round-over notification plus
        /// the player's rank, round score and total damage from ScoreManager.
        /// </summary>
        private static bool TrySetBaseRoundEndEvent(BaseUnit unit, RoundOverPlayerResult roundOverPlayerResult, int roundRank, BaseEndRoundEvent baseEndRoundEvent)
        {
            if (!TrySetBaseUnitRoundEvent(unit, baseEndRoundEvent))
            {
                return false;
            }

            PlayerControllerServer playerController = unit.PlayerController.ServerController;
            // Currency, star and rank totals come straight from the round-over result rather than
            // from the session tracker used for exits.
            baseEndRoundEvent.TotalCoinsEarned = roundOverPlayerResult.Cash;
            baseEndRoundEvent.TotalGemsEarned = roundOverPlayerResult.Gems;
            baseEndRoundEvent.TotalStarsEarned = roundOverPlayerResult.StarPoints;
            baseEndRoundEvent.TotalRankEarned = roundOverPlayerResult.RankPoints;
            baseEndRoundEvent.RoundRank = roundRank;
            baseEndRoundEvent.RoundScore = (int)ScoreManager.Instance.GetPlayerRoundScore(playerController);
            baseEndRoundEvent.TotalDamage = (int)ScoreManager.Instance.GetPlayerTotalDamage(playerController);

            return true;
        }

        /// <summary>
        /// Every call in this class passes only the event, so all events go through the manager's
        /// queued LogEvent path rather than LogImmediateEvent.
        /// </summary>
        private static void LogEvent(AbstractAnalyticsEvent analyticsEvent, bool immediate = false)
        {
            if (immediate)
            {
                _analyticsManager.LogImmediateEvent(analyticsEvent);
            }
            else
            {
                _analyticsManager.LogEvent(analyticsEvent);
            }
        }

        /// <summary>
        /// Copies the player's session, rank, arena, version and platform onto the event, then the
        /// coin and gem balances from the meta state data.
        /// </summary>
        private static void PopulateBaseCobraPlayerEventData(CobraAbstractPlayerEvent cobraAbstractPlayerEvent, PlayerControllerServer playerControllerServer)
        {
            // A null event or controller logs an error and leaves the event untouched; the caller
            // is not told.
            if (cobraAbstractPlayerEvent == null)
            {
                Debug.LogError("Unable to PopulateBaseCobraPlayerEventData because CobraAbstractPlayerEvent is null");
                return;
            }

            if (playerControllerServer == null)
            {
                Debug.LogError("Unable to PopulateBaseCobraPlayerEventData because PlayerControllerServer is null");
                return;
            }

            cobraAbstractPlayerEvent.SessionID = playerControllerServer.ClientSessionId;
            cobraAbstractPlayerEvent.PlayerRank = playerControllerServer.PlayerRank;
            cobraAbstractPlayerEvent.CurrentArena = playerControllerServer.PlayerArena;
            cobraAbstractPlayerEvent.Version = playerControllerServer.ClientGameVersion;
            cobraAbstractPlayerEvent.ApplicationPlatform = playerControllerServer.ClientApplicationPlatform;

            // Without meta state or player data, the balances keep their defaults while the
            // session fields set above remain filled.
            if (playerControllerServer.PlayerMetaStateManager == null || playerControllerServer.PlayerMetaStateManager.PlayerData == null)
            {
                Debug.LogError("Unable to populate coins and gems balance, since PlayerMetaStateManager or PlayerMetaStateManager.PlayerData is null");
                return;
            }

            cobraAbstractPlayerEvent.CoinsBalance = playerControllerServer.PlayerMetaStateManager.PlayerData.Cash;
            cobraAbstractPlayerEvent.GemsBalance = playerControllerServer.PlayerMetaStateManager.PlayerData.Gems;
        }
    }
}
