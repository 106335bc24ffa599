/*
 * Keeps the client's or server's copy of a player's meta state: armory items with their levels and
 * amounts, the abilities equipped per unit type, unlocked items and player data. Server responses
 * such as upgrades, chest openings, arena unlocks and player data updates are merged into this
 * state, and listeners are told through the events. On the client, every unit type is given a
 * primary-ability loadout if the server sent none for it. Equip changes are checked against the
 * dynamic ability metadata before they are stored, and are then pushed to the meta server.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using MideRel.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta.Data
{
    public class PlayerMetaStateManager
    {
        /// <summary>
        /// Raised after an existing armory entry changes through an upgrade or a chest; items that
        /// a chest adds for the first time do not raise it.
        /// </summary>
        public event Action<ArmoryItemData> AbilityUpdated;
        public event Action<PlayerData> PlayerDataUpdated;
        public event Action<SpecialOffersStoreData> SpecialOffersStoreDataUpdated;

        /// <summary>
        /// Static, so it is shared by every instance; constructing a new manager replaces the
        /// unlocked items for all of them.
        /// </summary>
        private static UnlockedItemData[] _unlockedItems;
        private List<ArmoryItemData> _armoryItems;
        private UnitEquippedItems[] _equippedItems;
        private PlayerData _playerData;

        public PlayerMetaStateManager(ArmoryItemData[] armoryItems, UnitEquippedItems[] equippedItems, PlayerData playerData, UnlockedItemData[] unlockedItems)
        {
            // An empty array is stored as null, so later lookups throw the "before logging in"
            // exception instead of returning nothing.
            _armoryItems = !armoryItems.IsNullOrEmpty() ? armoryItems.ToList() : null;
            _playerData = playerData;
            _unlockedItems = unlockedItems;
            LoadEquippedItems(equippedItems);
        }

        public PlayerData PlayerData { get { return _playerData; } }

        public List<ArmoryItemData> ArmoryItems { get { return _armoryItems; } }

        /// <summary>
        /// The server keeps the received array as is. The client copies it and then appends default
        /// loadouts for the unit types that are missing.
        /// </summary>
        private void LoadEquippedItems(UnitEquippedItems[] equippedItems)
        {
            if(WelrenexNetworkManager.IsServer)
            {
                _equippedItems = equippedItems;
                return;
            }
            List<UnitEquippedItems> unitEquippedItemsList = new List<UnitEquippedItems>();
            for(int i = 0; i < equippedItems.Length; i++)
            {
                unitEquippedItemsList.Add(equippedItems[i]);
            }
            // For each UnitType value whose Contains check fails, an entry is added holding only
            // the metadata with Index 0, so later GetEquippedItems calls on the client find a
            // loadout for every unit type.
            foreach(UnitType unitType in Enum.GetValues(typeof(UnitType)))
            {
                var unitAbilityData = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType);
                //Check if primary ability is needed
                if(equippedItems.Contains(unitType) == false)
                    unitEquippedItemsList.Add(new UnitEquippedItems(unitType, unitAbilityData.Where(metadata => metadata.Index == 0).ToArray()));
            }
            _equippedItems = unitEquippedItemsList.ToArray();
        }

        /// <summary>
        /// Responses that are not OK are ignored. Otherwise level, upgrade data and amount are
        /// overwritten from the server's values rather than incremented locally.
        /// </summary>
        public void UpdateByUpgradeMessage(UpgradeItemResponse upgradeItemResponse)
        {
            if (!upgradeItemResponse.IsOk)
                return;
            var itemData = GetArmoryItemDataById(upgradeItemResponse.Id);
            itemData.Level = upgradeItemResponse.CurrentLevel;
            itemData.UpgradeData = upgradeItemResponse.UpgradeData;
            itemData.Amount = upgradeItemResponse.CurrentAmount;
            AbilityUpdated.SafeInvoke(itemData);
        }

        
        /// <summary>
        /// Replaces the whole list. Null or empty input leaves the manager with no armory items, as
        /// before login.
        /// </summary>
        public void UpdateArmoryItems(ArmoryItemData[] armoryItems)
        {
            _armoryItems = !armoryItems.IsNullOrEmpty() ? armoryItems.ToList() : null;
        }

        /// <summary>
        /// Returns null, not an empty list, when no armory items are held.
        /// </summary>
        public List<AbilityType> GetAvailableAbilities()
        {
            return !_armoryItems.IsNullOrEmpty() ? _armoryItems.Select(armoryItemData => armoryItemData.Id).ToList() : null;
        }

        /// <summary>
        /// Each chest entry maps an ability to an amount. Known abilities have the amount added, so
        /// 3 owned plus 2 from the chest gives 5. Unknown abilities become a new level 1 entry
        /// holding exactly the chest amount.
        /// </summary>
        public void UpdateByOpenChestMessage(ChestData chestData)
        {
            if (chestData == null)
                return;
            foreach(var chestItem in chestData.Items)
            {
                ArmoryItemData armoryItemData = GetArmoryItemDataById(chestItem.Key);
                if(armoryItemData == null)
                {
                    // A None key has no armory entry, so it would otherwise be created as a new
                    // item.
                    if(chestItem.Key == AbilityType.None)
                    {
                        Debug.LogError("Got None ability in chest!");
                        continue;
                    }
                    ArmoryItemData newArmoryItemData = new ArmoryItemData()
                    {
                        Level = 1,
                        Amount = chestItem.Value,
                        Id = chestItem.Key,
                    };
                    // A new item takes its upgrade data from the matching unlocked item when one
                    // exists; otherwise UpgradeData stays unset.
                    UnlockedItemData unlockedItemData = _unlockedItems.IsNullOrEmpty() ? null : _unlockedItems.FirstOrDefault(data => data.Id == chestItem.Key);
                    if(unlockedItemData != null)
                    {
                        newArmoryItemData.UpgradeData = unlockedItemData.UpgradeData;
                    }
                    // No event is raised for the added item.
                    _armoryItems.Add(newArmoryItemData);

                    continue;
                }
                armoryItemData.Amount += chestItem.Value;
                AbilityUpdated.SafeInvoke(armoryItemData);
            }
        }

        /// <summary>
        /// Returns null when the list exists but holds no item with this id. It throws only when
        /// the list itself was never set or was set from empty input.
        /// </summary>
        public ArmoryItemData GetArmoryItemDataById(AbilityType itemId)
        {
            if (_armoryItems == null)
                throw new Exception("Tried to get armory items before logging in!");
            return _armoryItems.FirstOrDefault(data => data.Id == itemId);
        }

        public UnlockedItemData GetUnlockedItemDataById(AbilityType itemId)
        {
            if (_unlockedItems == null)
                throw new Exception("Tried to get unlocked items before logging in!");
            return _unlockedItems.FirstOrDefault(data => data.Id == itemId);
        }

        public UnitEquippedItems GetEquippedItems(UnitType unitType)
        {
            if (_equippedItems == null)
                throw new Exception("Tried to get equipped weaopns before logging in!");
            // Returns the first entry for the unit type, so any later duplicate appended by
            // UpdateArenaUnlocks is never returned here.
            return _equippedItems.FirstOrDefault(items => items.UnitType == unitType);
        }

        /// <summary>
        /// Choosing the ability already in the slot does nothing, so no server call is made.
        /// </summary>
        public void SetUnitEquippedItem(UnitType unitType, AbilityType abilityId, byte slot, bool isArmory = false)
        {
            UnitEquippedItems equippedItems = GetEquippedItems(unitType);
            if(equippedItems == null)
                throw new Exception(string.Format("Equipped items array for unit type {0} is null", unitType));
            if(abilityId == equippedItems[slot])
                return;
            // The local state is changed first. Validation failures throw before the server
            // update, so the meta server only hears about loadouts that passed ValidateAbility.
            SetUnitEquippedItems(unitType, slot, abilityId);
            // With the debug armory enabled, changes stay local only.
            var inDebug = StaticConfigurationManager.ClientConfiguration.DebugArmory;
            if(inDebug == false)
                MetaServerWrapper.UpdateEquippedItemsForUnitType(unitType);
        }

        public void UpdatePlayerData(PlayerData playerData)
        {
            _playerData = playerData;
            PlayerDataUpdated.SafeInvoke(playerData);
        }

        public void UpdateSpecialOfferStoreData(SpecialOffersStoreData specialOffersStoreData)
        {
            SpecialOffersStoreDataUpdated.SafeInvoke(specialOffersStoreData);
        }

        /// <summary>
        /// Both existence checks and the validation run before the slot is written, so a rejected
        /// ability leaves the loadout unchanged.
        /// </summary>
        private void SetUnitEquippedItems(UnitType unitType, byte slot, AbilityType abilityId)
        {
            var abilityMetaDatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType);
            if(abilityMetaDatas == null || abilityMetaDatas.Length == 0)
                throw new Exception("Tried to set abilities for unit with no abilities in DynamicAbilityMetadataManager!");
            UnitEquippedItems equippedItems = GetEquippedItems(unitType);
            if (equippedItems == null)
                throw new Exception(string.Format("Equipped items array for unit type {0} is null", unitType));
            ValidateAbility(unitType, abilityId, slot);
            equippedItems[slot] = abilityId;
        }

        /// <summary>
        /// Appends without merging: Concat builds a new array, and items already present are added
        /// again rather than combined.
        /// </summary>
        public void UpdateArenaUnlocks(ArenaUnlockData arenaUnlockData)
        {
            if (arenaUnlockData.EquippedItems != null)
            {
                _equippedItems = _equippedItems.Concat(arenaUnlockData.EquippedItems).ToArray();
            }
            if (arenaUnlockData.Items != null)
            {
                _armoryItems.AddRange(arenaUnlockData.Items);
            }
        }

        /// <summary>
        /// Rules: slot 0 must hold a real ability. Another slot may be None only for units whose
        /// metadata has no ability outside slot 0. Any other ability must belong to this unit type
        /// and declare this exact slot.
        /// </summary>
        private static void ValidateAbility(UnitType unitType, AbilityType abilityId, int slot)
        {
            if (slot == 0 && abilityId == AbilityType.None)
                throw new Exception("Primary ability can never be none!");
            if (slot != 0 && abilityId == AbilityType.None)
            {
                var unitAbilityData = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType);
                // Counts the unit's metadata entries outside slot 0. Any such entry means the unit
                // has a secondary slot, which then cannot be left empty.
                var primaryCount = unitAbilityData.Count(metadata => metadata.Slot != 0);
                if (primaryCount > 0)
                    throw new Exception("Received only primary ability for unit with 2 abilities!");
                return;
            }
            var dynamicMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityId);
            if (dynamicMetadata == null)
                throw new Exception(string.Format("No such ability {0} to set as primary!", abilityId));
            // For example, an ability whose metadata says slot 1 is rejected for slot 0 even on
            // the right unit.
            if (dynamicMetadata.UnitType != unitType || dynamicMetadata.Slot != slot)
                throw new Exception(string.Format("Invalid ability attempted to be set for unit {0}, slot: {1} ability: {2}!", unitType, slot, dynamicMetadata));
        }
    }
}
