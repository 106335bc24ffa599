/*
 * Base class for the round-over state. It declares static events for server-side round results,
 * the server response with per-player results, the client round-over data, and army or monster
 * victories. Protected static raisers let subclasses fire each event, doing nothing when no
 * handler is attached. OnDestroy clears all five events.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace StateMachine.Base
{

    public abstract class BaseRoundOverState : Assets.Scripts.StateMachine.Base.BaseNetworkedGameState
    {
        /// <summary>
        /// Carries the winning team, one result per player and the round-end data list to
        /// server-side listeners.
        /// </summary>
        public delegate void PostRoundOverResponse(UnitMetaType winningTeam, RoundOverPlayerResult[] roundOverPlayerResults, List<RoundEndPlayerData> roundEndPlayerDatas);

        public static event PostRoundOverResponse RoundOverResponseServer;

        /// <summary>
        /// portalsLeft and didMonstersWin describe the outcome; the list holds each player's
        /// round-end data.
        /// </summary>
        public delegate void RoundOver(int portalsLeft, bool didMonstersWin, List<RoundEndPlayerData> roundEndPlayersData);

        public static event RoundOver RoundOverServer;

        public delegate void EndGameDelegate(RoundOverData roundOverData);

        public static event EndGameDelegate RoundOverClient;

        public static event Action ArmyWon;

        public static event Action MonstersWon;

        protected BaseRoundOverState()
        {
        }

        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.RoundOver;
            }
        }

        /// <summary>
        /// A call with no subscribers is a no-op, so subclasses can raise it unconditionally.
        /// </summary>
        protected static void OnRoundOverServer(int portalsleft, bool didmonsterswin, List<RoundEndPlayerData> roundendplayersdata)
        {
            if (RoundOverServer != null)
            {
                RoundOverServer(portalsleft, didmonsterswin, roundendplayersdata);
            }
        }

        protected static void OnRoundOverResponseServer(UnitMetaType winningteam, RoundOverPlayerResult[] roundoverplayerresults, List<RoundEndPlayerData> roundendplayerdatas)
        {
            if (RoundOverResponseServer != null)
            {
                RoundOverResponseServer(winningteam, roundoverplayerresults, roundendplayerdatas);
            }
        }

        protected static void OnRoundOverClient(RoundOverData roundoverdata)
        {
            if (RoundOverClient != null)
            {
                RoundOverClient(roundoverdata);
            }
        }

        /// <summary>
        /// Copies the delegate to a local first, so the null check and the call use the same
        /// delegate.
        /// </summary>
        protected static void OnArmyWon()
        {
            Action armyWon = ArmyWon;
            if (armyWon != null)
            {
                armyWon();
            }
        }

        protected static void OnMonstersWon()
        {
            Action monstersWon = MonstersWon;
            if (monstersWon != null)
            {
                monstersWon();
            }
        }

        /// <summary>
        /// Because the events are static, destroying any instance drops every handler registered
        /// with every instance. Overrides that do not call this base method leave the handlers
        /// attached.
        /// </summary>
        protected virtual void OnDestroy()
        {
            RoundOverServer = null;
            RoundOverClient = null;
            ArmyWon = null;
            MonstersWon = null;
            RoundOverResponseServer = null;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Contributes no synced fields; the return value depends only on the base class.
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
