/*
 * Holds analytics event names as compile-time string constants, so callers pass fixed names
 * instead of literals. Most use capitalized words joined by underscores, while three use lowercase
 * words. Some constants in different groups hold the same string, so an event sent through either
 * one arrives under the same name.
 */
namespace Assets.Scripts.Analytics
{
	public static class AnalyticsEventNames
	{
		/// <summary>
		/// Being const, each value is copied into calling code at compile time, so changing a
		/// string means rebuilding every caller that uses it.
		/// </summary>
		public const string JOIN_ROUND = "Round_Join";

		public const string CHOOSE_UNIT = "Unit_Choose";

		public const string ARMY_EXIT_ROUND = "Unit_Round_Exit";

		public const string MONSTER_EXIT_ROUND = "Monster_Round_Exit";

		public const string ARMY_ROUND_END = "Unit_Round_End";

		public const string MONSTER_ROUND_END = "Monster_Round_End";

		public const string ROUND_START = "Round_Start";

		public const string UNIT_DIED = "Unit_Died";

		public const string MONSTER_DIED = "Monster_Died";

		public const string SERVER_ROUND_START = "Server_Round_Start";

		public const string SERVER_ROUND_END = "Server_Round_End";

		public const string ENTER_MOUNTABLE_UNIT = "Enter_Mountable_Unit";

		public const string EXIT_MOUNTABLE_UNIT = "Exit_Mountable_Unit";

		public const string START_SESSION = "Session_Start";

		public const string END_SESSION = "Session_End";

		public const string STORE_OPENED = "Store_Open";

		public const string STORE_CLOSED = "Store_Close";

		public const string ARMORY_ENTER = "Armory_Enter";

		public const string ARMORY_EXIT = "Armory_Exit";

		public const string LOBBY_ENTER = "Lobby_Enter";

		public const string LOBBY_EXIT = "Lobby_Exit";

		public const string POPUP_OPENED = "Popup_Open";

		public const string POPUP_CLOSED = "Popup_Close";

		/// <summary>
		/// Holds the same string as AppsflyerChestOpen.
		/// </summary>
		public const string CHEST_OPENED = "Chest_Open";

		public const string CHEST_UNLOCK = "Chest_Unlock";

		public const string CHEST_RECEIVE = "Chest_Receive";

		public const string CONNECTION_ERROR = "Connection_Error";

		/// <summary>
		/// Holds the same string as AppsflyerAbilityUpgrade.
		/// </summary>
		public const string ABILITY_UPRGADE = "Ability_Upgrade";

		/// <summary>
		/// Holds the same string as AppsflyerIAP, so received data cannot tell which constant sent
		/// it.
		/// </summary>
		public const string INAPP_PURCHASE = "InApp_Purchase";

		public const string STORE_ACQUIRE = "Store_Acquire";

		public const string NOTIFICATION_CLICK = "Notification_Click";

		public const string PLAYER_ATTRIBUTION = "Player_Attribution";

		public const string PROMO_POPUP_CLOSE = "Promo_Popup_Close";

		public const string PROMO_POPUP_OPEN = "Promo_Popup_Open";

		public const string PROMO_POPUP_FAIL = "Promo_Popup_Fail";

		/// <summary>
		/// These three names are lowercase with underscores, unlike the constants above.
		/// </summary>
		public const string FacebookEventFirstLoad = "first_load";

		public const string FacebookEventFirstIAP = "first_iap";

		public const string FacebookEventFinishedTutorial = "finished_tutorial";

		public const string AppsflyerPlayerCreated = "Player_Created";

		/// <summary>
		/// Holds the same string as TUTORIAL_END below.
		/// </summary>
		public const string AppsflyerFinishedTutorial = "Tutorial_End";

		public const string AppsflyerIAP = "InApp_Purchase";

		public const string AppsflyerChestOpen = "Chest_Open";

		public const string AppsflyerAbilityUpgrade = "Ability_Upgrade";

		public const string TUTORIAL_START = "Tutorial_Start";

		public const string TUTORIAL_END = "Tutorial_End";

		public const string TUTORIAL_PHASE_START = "Tutorial_Phase_Start";

		public const string TUTORIAL_PHASE_END = "Tutorial_Phase_End";
	}
}
