/*
 * Tracks one client play session. A session starts when the player meta client is initialized
 * while a new session is pending, and successive player data updates are turned into coins and
 * gems earned and spent. SessionStarted and SessionEnded are raised around the session. Pausing or
 * quitting raises SessionEnded; on resume, if the pause outlasted a limit that depends on the
 * scene, the session is torn down through Scenes.ReturnToPeloaderScene. A coroutine also checks
 * once a second for lost connectivity in the lobby and shows a confirm-only popup whose callback
 * does the same teardown. _shouldStartNewSession carries the teardown over to the next
 * initialization.
 */
using System;
using System.Collections;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Utils;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
    public static class ClientSessionManager
    {
        private const string SESSION_ID_STRING_FORMAT = "{0}_{1}";
        /// <summary>
        /// The lobby limit is also reused by the lobby connection check, as both the allowed time
        /// without internet and the grace period after entering the lobby.
        /// </summary>
        private const float SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION_IN_LOBBY = 20f;
        private const float SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION_IN_GAME = 5f;

        public static int EnterLobbyCounter { get; set; }
        public static int TotalRoundsInSession { get; set; }
        public static int TotalWinsInSession { get; set; }
        public static string SessionId { get; private set; }

        /// <summary>
        /// Whole seconds since ResetSession stamped _sessionStartTime; the int cast truncates, so
        /// 59.9 seconds reads 59.
        /// </summary>
        public static int SessionLength
        {
            get
            {
                return (int) (Time.realtimeSinceStartup - _sessionStartTime);
            }
        }

        public static int TotalCoinsEarned { get; private set; }
        public static int TotalGemsEarned { get; private set; }
        public static int GemsUsedInSession { get; private set; }
        public static int CoinsUsedInSession { get; private set; }
        public static string ApplicationPlatform { get; private set; }

        /// <summary>
        /// Currency amounts from the last update, used as the baseline for the next earned or spent
        /// delta.
        /// </summary>
        private static int _latestGemsSnapshot;
        private static int _latestCoinsSnapshot;
        /// <summary>
        /// A repeated pause notification with the same value is ignored, so each state change is
        /// handled once.
        /// </summary>
        private static bool _lastPauseState;
        /// <summary>
        /// Wall-clock time of the pause, compared with DateTime.Now on resume so that time spent in
        /// the background is counted.
        /// </summary>
        private static DateTime _timePaused;

        /// <summary>
        /// Whether we are waiting for a new session to be started. Will be started as soon as the server data is loaded.
        /// </summary>
        private static bool _shouldStartNewSession = true;
        /// <summary>
        /// Keeps the lobby check from showing the popup again every second until ResetSession
        /// clears it.
        /// </summary>
        private static bool _didLoseConnection;
        private static float _timeEnteredLobby;
        private static float _sessionStartTime;

        public static event Action SessionEnded;
        public static event Action SessionStarted;

        static ClientSessionManager()
        {
            ApplicationPlatform = Application.platform.ToString();
            JBMonoHelper.HelperGameObject.ApplicationPause += OnApplicationPause;
            JBMonoHelper.HelperGameObject.ApplicationQuit += OnApplicationQuit;
            JBMonoHelper.HelperGameObject.StartCoroutine(CheckForLostConnectionWhileInLobbyCoroutine());
            LobbyUiManager.EnteredLobby += OnEnteredLobby;
            PlayerMetaStateClientManager.Initialized += PlayerMetaStateClientManagerOnInitialized;
            // Covers a client instance that already exists when this constructor subscribes, so
            // the first session starts without waiting for another Initialized.
            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManagerOnInitialized();
            }
        }

        private static IEnumerator CheckForLostConnectionWhileInLobbyCoroutine()
        {
            while (true)
            {
                CheckForLostConnectionWhileInLobby();
                yield return new WaitForSeconds(1);
            }
        }

        private static void OnEnteredLobby()
        {
            _timeEnteredLobby = Time.time;
        }

        private static void CheckForLostConnectionWhileInLobby()
        {
            var scene = SceneManager.GetActiveScene();
            if (scene.buildIndex != 1) //Check for scene (in Lobby)
                return;

            if (_didLoseConnection)
                return;

            // Both must exceed 20 seconds: e.g. entering the lobby at t=100 means no popup before
            // t=120, however long the connection has been down.
            if (InternetReachabilityVerifier.Instance.getTimeWithoutInternetConnection() > SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION_IN_LOBBY
                && Time.time - _timeEnteredLobby > SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION_IN_LOBBY)
            {
                _didLoseConnection = true;
                MonoSingleton<Lobby.Popups.PopupManager>.instance.ShowPopup(new ConnectionLostPopupRequest(Lobby.Popups.PopupButtonType.Confirm, global::Assets.Scripts.Types.ForcedDisconnectionType.Timeout)
                {
                    HasCloseButton = false,
                    BodyClickCloses = false,
                    BackgroundClickCloses = false,
                    ConfirmClickedCallback = TimeoutPopupCallback,
                });
            }

        }

        private static void TimeoutPopupCallback(Lobby.Popups.Requests.BasePopupRequest basePopupRequest)
        {
            InternetReachabilityVerifier.Instance.forceReverification();
            TerminateCurrentSession();
        }

        private static void PlayerMetaStateClientManagerOnInitialized()
        {
            var playerMetaStateManager = PlayerMetaStateClientManager.ClientInstance;
            playerMetaStateManager.PlayerDataUpdated += OnPlayerDataUpdated;

            // True at startup and after TerminateCurrentSession, false after ResetSession, so an
            // Initialized during a running session only subscribes.
            if (!_shouldStartNewSession)
                return;

            StartNewSession();
        }

        private static void OnPlayerDataUpdated(Networking.Meta.Objects.PlayerData playerData)
        {
            UpdateCoinsSnapshot(playerData.Cash);
            UpdateGemsSnapshot(playerData.Gems);
        }

        private static void StartNewSession()
        {
            ResetSession();
            SessionId = string.Format(SESSION_ID_STRING_FORMAT, PlayerMetaStateClientManager.SessionToken, Networking.Meta.MetaServerWrapper.LoginResponse.Timestamp);
            SessionStarted.SafeInvoke();
        }

        private static void OnApplicationQuit()
        {
            SessionEnded.SafeInvoke();
        }

        private static void OnApplicationPause(bool pause)
        {
            // A pause ignored during an in-app purchase leaves _lastPauseState false, so the
            // matching resume is also filtered as a repeat and the session is kept.
            if (pause == _lastPauseState || StoreManager.IsIapTransactionInProgress)
                return;
            _lastPauseState = pause;
            if (pause)
            {
                _timePaused = DateTime.Now;
                // SessionEnded fires on pause, but the counters and SessionId are left as they
                // are; a short pause resumes the same session.
                SessionEnded.SafeInvoke();
            }
            else
            {
                TryTerminateCurrentSession();
            }
        }

        private static float? GetSecondsRequiredToRestartSession()
        {
            var scene = SceneManager.GetActiveScene();
            switch (scene.buildIndex)
            {
                case 1: //Check for scene (in Lobby)
                    return SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION_IN_LOBBY;
                case 2: //Check for scene (in Arena)
                    return SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION_IN_GAME;
                default:
                    Debug.LogErrorFormat("Tried to terminate session in scene: {0}", SceneManager.GetActiveScene().name);
                    return null;
            }
        }

        private static void TryTerminateCurrentSession()
        {
            var totalSecondsRequiredToRestartSession = GetSecondsRequiredToRestartSession();
            if (totalSecondsRequiredToRestartSession == null)
                return;
            // E.g. a 6 second pause ends the session in the arena (limit 5) but not in the lobby
            // (limit 20).
            if ((DateTime.Now - _timePaused).TotalSeconds > totalSecondsRequiredToRestartSession)
                TerminateCurrentSession();

        }

        private static void TerminateCurrentSession()
        {
            // Set before leaving the scene so the next Initialized starts a fresh session.
            _shouldStartNewSession = true;
            Scenes.ReturnToPeloaderScene();
        }

        private static void UpdateCoinsSnapshot(int currentCoinsAmount)
        {
            // E.g. snapshot 100 and new amount 80 give -20, adding 20 to CoinsUsedInSession; a
            // change of 0 also takes the else branch and adds nothing.
            var lastGainOrLoss = currentCoinsAmount - _latestCoinsSnapshot;
            var absoluteAmountChange = Mathf.Abs(lastGainOrLoss);

            if (lastGainOrLoss > 0)
                TotalCoinsEarned += absoluteAmountChange;
            else
                CoinsUsedInSession += absoluteAmountChange;

            _latestCoinsSnapshot = currentCoinsAmount;
        }

        private static void UpdateGemsSnapshot(int currentGemsAmount)
        {
            var lastGainOrLoss = currentGemsAmount - _latestGemsSnapshot;
            var absoluteAmountChange = Mathf.Abs(lastGainOrLoss);

            if (lastGainOrLoss > 0)
                TotalGemsEarned += absoluteAmountChange;
            else
                GemsUsedInSession += absoluteAmountChange;

            _latestGemsSnapshot = currentGemsAmount;
        }

        private static void ResetSession()
        {
            _didLoseConnection = false;
            _shouldStartNewSession = false;
            // Baselines are taken from current data so currency already held does not count as
            // earned; this needs ClientInstance to be set.
            _latestCoinsSnapshot = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
            _latestGemsSnapshot = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems;
            EnterLobbyCounter = 0;
            _sessionStartTime = Time.realtimeSinceStartup;
            TotalRoundsInSession = 0;
            TotalWinsInSession = 0;
            TotalCoinsEarned = 0;
            CoinsUsedInSession = 0;
            TotalGemsEarned = 0;
            GemsUsedInSession = 0;
        }
    }
}
