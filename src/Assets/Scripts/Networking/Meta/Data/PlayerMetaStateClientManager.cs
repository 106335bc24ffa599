using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Analytics;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;

namespace Assets.Scripts.Networking.Meta.Data
{
    /// <summary>
    /// Holds the local player's meta state on the client, built from each successful login (and from the login
    /// already made when first used): the meta state itself, the player's ids, rank, chests and locked units, the
    /// abilities flagged new since they were unlocked, and the units whose loadout changed since the last round.
    /// </summary>
    public static class PlayerMetaStateClientManager
    {
        private static readonly HashSet<AbilityType> NewAbilities = new HashSet<AbilityType>();
        private static readonly HashSet<AbilityType> RecentlyUnlockedAbilities = new HashSet<AbilityType>();
        private static readonly HashSet<UnitType> RecentlyChangedAbilityUnits = new HashSet<UnitType>();
        private static List<ArmyChestData> _armyChests = new List<ArmyChestData>();
        private static FreeChestData _freeChest = new FreeChestData();
        private static MonsterChestData _monsterChest = new MonsterChestData();
        private static CrownChestData _crownChest = new CrownChestData();
        private static UnitType[] _units = new UnitType[0];

        static PlayerMetaStateClientManager()
        {
            MetaServerWrapper.LoggedIn += Initialize;
            MetaServerWrapper.OpenedChest += OnOpenedChest;
            MetaServerWrapper.OpenedChestWithGems += OnOpenedChestWithGems;
            MetaServerWrapper.NameSet += name => PlayerName = name;
            if (MetaServerWrapper.LoginResponse != null)
            {
                Initialize(MetaServerWrapper.LoginResponse);
            }
        }

        public static PlayerMetaStateManager ClientInstance { get; set; }

        public static event Action Initialized;
        public static event Action<AbilityType, bool> NewAbilityModified;
        public static event Action LockedUnitsChanged;
        public static event Action PlayerAttributionReceived;

        public static string PublicId { get; private set; }
        public static string PlayerId { get; private set; }
        public static string SessionToken { get; private set; }
        public static string PlayerName { get; private set; }
        public static int PlayerRank { get; private set; }
        public static int Arena { get; private set; }
        public static int MaxRankPoints { get; private set; }
        public static int PrevMaxRankPoints { get; set; }

        public static Dictionary<UnitType, int> LockedUnits { get; private set; }

        public static IEnumerable<UnitType> AvailableUnits
        {
            get { return _units.Where(unit => LockedUnits == null || !LockedUnits.ContainsKey(unit)); }
        }

        /// <summary>
        /// What the attribution service told about where the player came from; null until it tells.
        /// </summary>
        public static IDictionary<string, string> AttributionData { get; private set; }

        public static int CrownChestPoints { get { return _crownChest.Points; } }

        public static int CrownChestMaxPoints
        {
            get { return MetaServerWrapper.LoginResponse == null ? 0 : MetaServerWrapper.LoginResponse.ClientVariables.CrownChestMaxPoints; }
        }

        /// <summary>
        /// The crown (star) chest is claimable once its points reach the maximum.
        /// </summary>
        public static bool HasStarChest { get { return CrownChestMaxPoints > 0 && CrownChestPoints >= CrownChestMaxPoints; } }

        /// <summary>
        /// The monster chest is claimable once a win is recorded.
        /// </summary>
        public static bool HasMonsterChest { get { return _monsterChest.Wins > 0; } }

        public static int ArmyChestsAmount { get { return _armyChests.Count(chest => chest.ChestType != ChestType.None); } }

        private static void Initialize(LoginResponse loginResponse)
        {
            PublicId = loginResponse.PublicId;
            PlayerId = loginResponse.PlayerId;
            SessionToken = loginResponse.SessionToken;
            PlayerName = loginResponse.Name;
            MaxRankPoints = loginResponse.MaxRankPoints;
            PrevMaxRankPoints = loginResponse.PrevMaxRankPoints;
            LockedUnits = loginResponse.LockedUnits ?? new Dictionary<UnitType, int>();
            _units = (loginResponse.EquippedItems ?? new UnitEquippedItems[0]).Select(items => items.UnitType).ToArray();
            if (loginResponse.PlayerData != null)
            {
                PlayerRank = loginResponse.PlayerData.Rank;
                Arena = loginResponse.PlayerData.Arena;
            }
            UpdateChests(loginResponse.FreeChest, loginResponse.MonsterChest, loginResponse.CrownChest, loginResponse.Chests);

            ClientInstance = new PlayerMetaStateManager(loginResponse.Items, loginResponse.EquippedItems, loginResponse.PlayerData, loginResponse.UnlockedItems);
            Initialized.SafeInvoke(true);
        }

        /// <summary>
        /// Any chest's contents join the armory and the balance; the abilities it unlocked are flagged new.
        /// </summary>
        private static void OnOpenedChest(OpenChestResponse response)
        {
            if (ClientInstance == null || response == null)
            {
                return;
            }
            ClientInstance.UpdateByOpenChestMessage(response.ChestData);
            if (response.ChestData != null)
            {
                ClientInstance.PlayerData.Cash += response.ChestData.Coins;
                ClientInstance.PlayerData.Gems += response.ChestData.Gems;
                ClientInstance.UpdatePlayerData(ClientInstance.PlayerData);
            }
            foreach (var unlockedItem in response.UnlockedItems ?? new UnlockedItemData[0])
            {
                RecentlyUnlockedAbilities.Add(unlockedItem.Id);
                if (NewAbilities.Add(unlockedItem.Id))
                {
                    NewAbilityModified.SafeInvoke(unlockedItem.Id, true, true);
                }
            }
        }

        /// <summary>
        /// A chest opened with gems costs the gems paid, then counts as any opened chest.
        /// </summary>
        private static void OnOpenedChestWithGems(OpenedArmyChestWithGemsData openedData, OpenChestResponse response)
        {
            if (ClientInstance != null)
            {
                ClientInstance.PlayerData.Gems -= openedData.PaidGems;
            }
            OnOpenedChest(response);
        }

        /// <summary>
        /// Free chests are counted by the free chest's amount, the others by the army chest slots that hold one.
        /// </summary>
        public static int GetChestAmountWithType(ChestType chestType)
        {
            return chestType == ChestType.Free ? _freeChest.Amount : _armyChests.Count(chest => chest.ChestType == chestType);
        }

        public static bool IsAbilityFlaggedAsNew(AbilityType abilityType)
        {
            return NewAbilities.Contains(abilityType);
        }

        /// <summary>
        /// Enough copies for the next level and enough coins to pay for it.
        /// </summary>
        public static bool IsAbilityUpgradeable(AbilityType abilityType)
        {
            var item = ClientInstance == null ? null : ClientInstance.GetArmoryItemDataById(abilityType);
            return item != null && item.HasEnoughItemsForUpgrade && ClientInstance.PlayerData.Cash >= item.UpgradeData.Cash;
        }

        /// <summary>
        /// Clears the ability's new flag; false when it had none.
        /// </summary>
        public static bool RemoveNewAbility(AbilityType abilityType)
        {
            if (!NewAbilities.Remove(abilityType))
            {
                return false;
            }
            NewAbilityModified.SafeInvoke(abilityType, false, true);
            return true;
        }

        /// <summary>
        /// The ability was unlocked during this session.
        /// </summary>
        public static bool DidRecentlyUnlockedAbility(AbilityType abilityType)
        {
            return RecentlyUnlockedAbilities.Contains(abilityType);
        }

        public static void SetRecentlyChangedAbilityForUnit(UnitType unitType, bool didChange)
        {
            if (didChange)
            {
                RecentlyChangedAbilityUnits.Add(unitType);
            }
            else
            {
                RecentlyChangedAbilityUnits.Remove(unitType);
            }
        }

        public static bool DidRecentlyChangeAbilityForUnit(UnitType unitType)
        {
            return RecentlyChangedAbilityUnits.Contains(unitType);
        }

        public static void ClearRecentlyChangedAbilities()
        {
            RecentlyChangedAbilityUnits.Clear();
        }

        public static void UpdatePlayerRank(int prevMaxRankPoints, int rankPoints, int maxRankPoints, int arena)
        {
            PrevMaxRankPoints = prevMaxRankPoints;
            PlayerRank = rankPoints;
            MaxRankPoints = maxRankPoints;
            Arena = arena;
        }

        /// <summary>
        /// Takes the chests the meta server reports; a missing part keeps what was known.
        /// </summary>
        public static void UpdateChests(FreeChestData freeChest, MonsterChestData monsterChest, CrownChestData crownChest, ArmyChestData[] chests)
        {
            _freeChest = freeChest ?? _freeChest;
            _monsterChest = monsterChest ?? _monsterChest;
            _crownChest = crownChest ?? _crownChest;
            _armyChests = chests == null ? _armyChests : chests.ToList();
        }

        public static void UpdateCrownChestData(int points, int nextChest)
        {
            _crownChest = new CrownChestData { Points = points, NextChest = nextChest };
        }

        public static void UpdateFreeChestData(int amount, int nextChest)
        {
            _freeChest = new FreeChestData { Amount = amount, NextChest = nextChest };
        }

        public static void UpdateMonsterChestData(int wins, int nextChest)
        {
            _monsterChest = new MonsterChestData { Wins = wins, NextChest = nextChest };
        }

        /// <summary>
        /// A round's army chest takes a slot.
        /// </summary>
        public static void UpdateArmyChestAmount(RoundOverPlayerResult roundOverPlayerResult)
        {
            if (roundOverPlayerResult.ChestType != ChestType.None)
            {
                _armyChests.Add(new ArmyChestData { ChestType = roundOverPlayerResult.ChestType, Arena = roundOverPlayerResult.Arena });
            }
        }

        public static void RemoveArmyChest(ArmyChestData chestData)
        {
            _armyChests.RemoveAll(chest => chest.Index == chestData.Index);
        }

        public static void UpdateUnlockedUnits(UnitType[] unlockedUnits)
        {
            foreach (var unit in unlockedUnits ?? new UnitType[0])
            {
                LockedUnits?.Remove(unit);
            }
            LockedUnitsChanged.SafeInvoke(true);
        }

        /// <summary>
        /// Tells the attribution service of a newly created player.
        /// </summary>
        public static void InitializeAppsflyer()
        {
            if (MetaServerWrapper.LoginResponse != null && MetaServerWrapper.LoginResponse.IsFirstLogin)
            {
                AppsFlyer.trackRichEvent(AnalyticsEventNames.AppsflyerPlayerCreated, new Dictionary<string, string> { { "PlayerId", PublicId } });
            }
        }

        public static IPromise WaitForPlayerMetaStateClientManager(float timeout)
        {
            return PromiseUtils.WaitForCondition(() => ClientInstance != null, timeout);
        }
    }
}
