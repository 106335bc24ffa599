/*
 * A plain data object with settable properties and no logic, holding the result of a login. It
 * covers session and player identity, tutorial progress, store contents, unlocks, social data, the
 * player's armory and equipment, rank points and chests. PlayerProxy reads SessionToken from the
 * stored response and sends it with its server commands; when no response is stored, it falls back
 * to the client session id.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Types;
using Assets.Scripts.UI.PromotionalPopup;
using Assets.Scripts.Units;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The player's session and everything the lobby needs after login.
    /// </summary>
    public class LoginResponse : BaseResponse
    {
        public string SessionToken { get; set; }

        public string PlayerId { get; set; }

        public string Name { get; set; }

        public bool IsFirstLogin { get; set; }

        public bool DUP { get; set; }

        public long Timestamp { get; set; }

        public string ClientMessage { get; set; }

        /// <summary>
        /// Game and lobby tutorial progress arrive as two separate phase values.
        /// </summary>
        public GameTutorialPhase TutorialGamePhase { get; set; }

        public LobbyTutorialPhase TutorialLobbyPhase { get; set; }

        /// <summary>
        /// The arrays and dictionaries stay null unless set.
        /// </summary>
        public InternalStorePackageData[] CoinsStore { get; set; }

        public InternalStorePackageData[] ChestsStore { get; set; }

        public IapStorePackageData[] IapStore { get; set; }

        public SpecialOffersStoreData SpecialOffersStore { get; set; }

        public PromotionalPopupData[] PromotionalPopups { get; set; }

        public ArenaUnlockData ArenaUnlocks { get; set; }

        public Dictionary<AbilityType, int> LockedItems { get; set; }

        public UnlockedItemData[] UnlockedItems { get; set; }

        public SocialData Social { get; set; }

        public ClientVariables ClientVariables { get; set; }

        /// <summary>
        /// The player's meta state, from which PlayerMetaStateClientManager builds the client's.
        /// </summary>
        public string PublicId { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public UnitEquippedItems[] EquippedItems { get; set; }

        /// <summary>
        /// Locked units with the class (arena) that unlocks each.
        /// </summary>
        public Dictionary<UnitType, int> LockedUnits { get; set; }

        public int MaxRankPoints { get; set; }

        public int PrevMaxRankPoints { get; set; }

        /// <summary>
        /// Chests come in four separately typed fields: a list of army chests, plus one free chest,
        /// one monster chest and one crown chest.
        /// </summary>
        public ArmyChestData[] Chests { get; set; }

        public FreeChestData FreeChest { get; set; }

        public MonsterChestData MonsterChest { get; set; }

        public CrownChestData CrownChest { get; set; }
    }
}
