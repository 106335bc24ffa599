// Stand-in for the game's meta server, written from the game's calls: chests (army chest slots and their unlock
// timers, the free, crown and monster chests) and the store (packages bought with coins or gems, special offers,
// and app store transactions, which it cannot verify: every receipt is refused).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public partial class Endpoints
    {
        private static readonly string[] ChestTypes =
        {
            "None", "Basic", "Common", "Rare", "Epic", "Legendary", "Free", "Crown", "Monster", "Tutorial", "Unknown"
        };

        private ArmyChestSlot Slot(Player player, JObject request)
        {
            var index = (int?)request["Index"] ?? -1;
            return index >= 0 && index < player.ArmyChests.Length && player.ArmyChests[index].ChestType != null ? player.ArmyChests[index] : null;
        }

        /// <summary>Starts the slot's unlock timer; one chest unlocks at a time.</summary>
        private JObject OpenArmyChest(Player player, JObject request)
        {
            var slot = Slot(player, request);
            if (slot == null)
            {
                return Refuse(StatusCode.GeneralError, "no chest in slot " + request["Index"]);
            }
            if (slot.UnlockEnd.HasValue)
            {
                return Refuse(StatusCode.GeneralError, "its unlock already started");
            }
            if (player.ArmyChests.Any(other => other.UnlockEnd.HasValue && _state.SecondsLeft(other) > 0))
            {
                return Refuse(StatusCode.GeneralError, "another chest is unlocking");
            }
            slot.UnlockEnd = _state.Now().AddSeconds(_state.Chest(slot.ChestType).UnlockSeconds);
            return new JObject { ["OpenEndTime"] = _state.SecondsLeft(slot) };
        }

        private JObject ClaimArmyChest(Player player, JObject request)
        {
            var slot = Slot(player, request);
            if (slot == null || !slot.UnlockEnd.HasValue || _state.SecondsLeft(slot) > 0)
            {
                return Refuse(StatusCode.GeneralError, "the chest is not unlocked");
            }
            return EmptySlotInto(player, slot);
        }

        /// <summary>Opens the chest now for a gem per started SecondsPerGem of its remaining unlock time.</summary>
        private JObject ForceClaimArmyChest(Player player, JObject request)
        {
            var slot = Slot(player, request);
            if (slot == null)
            {
                return Refuse(StatusCode.GeneralError, "no chest in slot " + request["Index"]);
            }
            var gems = _state.GemsToOpen(slot);
            if (player.Gems < gems)
            {
                return Refuse(StatusCode.InsufficientResources, string.Format("{0} of {1} gems", player.Gems, gems));
            }
            player.Gems -= gems;
            return EmptySlotInto(player, slot);
        }

        private JObject EmptySlotInto(Player player, ArmyChestSlot slot)
        {
            var chestType = slot.ChestType;
            slot.ChestType = null;
            slot.UnlockEnd = null;
            return _state.OpenChest(player, chestType);
        }

        private JObject ClaimFreeChest(Player player, JObject request)
        {
            _state.RefillFreeChests(player);
            if (player.FreeChests <= 0)
            {
                return Refuse(StatusCode.GeneralError, "no free chest yet");
            }
            if (player.FreeChests >= _state.Data.FreeChestMax)
            {
                player.NextFreeChest = _state.Now().AddSeconds(_state.Data.FreeChestSeconds);
            }
            player.FreeChests--;
            var reply = _state.OpenChest(player, "Free");
            var freeChest = _state.FreeChest(player);
            reply["FreeChests"] = freeChest["Amount"];
            reply["TimeUntilNextFreeChest"] = freeChest["NextChest"];
            return reply;
        }

        private JObject ClaimCrownChest(Player player, JObject request)
        {
            var max = _state.Data.CrownChestMaxPoints;
            if (max <= 0 || player.CrownPoints < max)
            {
                return Refuse(StatusCode.GeneralError, string.Format("{0} of {1} crown points", player.CrownPoints, max));
            }
            player.CrownPoints -= max;
            var reply = _state.OpenChest(player, "Crown");
            reply.Merge(_state.CrownChest(player));
            return reply;
        }

        private JObject ClaimMonsterChest(Player player, JObject request)
        {
            if (player.MonsterWins <= 0)
            {
                return Refuse(StatusCode.GeneralError, "no monster win yet");
            }
            player.MonsterWins--;
            var reply = _state.OpenChest(player, "Monster");
            reply.Merge(_state.MonsterChest(player));
            return reply;
        }

        private JObject ReprocessChests(Player player, JObject request)
        {
            return new JObject
            {
                ["FreeChest"] = _state.FreeChest(player),
                ["MonsterChest"] = _state.MonsterChest(player),
                ["CrownChest"] = _state.CrownChest(player),
                ["Chests"] = _state.ArmyChests(player)
            };
        }

        /// <summary>What a chest kind (sent as its ChestType number) holds; always a JSON object.</summary>
        private JObject GetChestDetails(JObject request)
        {
            var number = (int?)request["ChestType"] ?? -1;
            var kind = number >= 0 && number < ChestTypes.Length ? _state.Chest(ChestTypes[number]) : null;
            if (kind == null)
            {
                return Refuse(StatusCode.GeneralError, "no chest kind " + request["ChestType"]);
            }
            return JObject.FromObject(new
            {
                CoinsRange = kind.MinCoins == kind.MaxCoins ? kind.MinCoins.ToString() : kind.MinCoins + "-" + kind.MaxCoins,
                CardsRange = kind.Cards + (kind.Items ?? new Dictionary<string, int>()).Values.Sum(),
                kind.EpicGuaranteed,
                kind.LegendaryGuaranteed
            });
        }

        private JObject BuyInnerPackage(Player player, JObject request)
        {
            var packageId = (string)request["PackageId"];
            var package = _state.Data.CoinsStore.Concat(_state.Data.ChestsStore).FirstOrDefault(candidate => candidate.Id == packageId);
            return package == null ? Refuse(StatusCode.GeneralError, "no package " + packageId) : Buy(player, package, package.Price);
        }

        /// <summary>An offer's price rises each time it is bought, until the offers refresh.</summary>
        private JObject BuySpecialOfferPackage(Player player, JObject request)
        {
            var packageId = (string)request["PackageId"];
            var offer = _state.Data.SpecialOffers.FirstOrDefault(candidate => candidate.Id == packageId);
            if (offer == null)
            {
                return Refuse(StatusCode.GeneralError, "no offer " + packageId);
            }
            var reply = Buy(player, offer, _state.OfferPrice(player, offer));
            if (reply["StatusCode"] == null)
            {
                player.OfferPrices[offer.Id] = (float)Math.Round(_state.OfferPrice(player, offer) * _state.Data.SpecialOfferPriceIncrease);
            }
            reply["NewPrice"] = _state.OfferPrice(player, offer);
            return reply;
        }

        /// <summary>
        /// Pays the price in the package's currency and grants its contents: coins and gems to the balance, a
        /// chest opened, item copies added (told as a chest's contents, which the game adds to its armory).
        /// </summary>
        private JObject Buy(Player player, StorePackage package, float price)
        {
            var cost = (int)Math.Ceiling(price);
            var paysCash = package.PriceType == "Coins";
            if ((paysCash ? player.Cash : player.Gems) < cost)
            {
                var refusal = Refuse(StatusCode.InsufficientResources, string.Format("{0} {1} needed", cost, package.PriceType));
                refusal["PackageId"] = package.Id;
                return refusal;
            }
            if (paysCash)
            {
                player.Cash -= cost;
            }
            else
            {
                player.Gems -= cost;
            }
            JObject chestData = null;
            var items = new JObject();
            foreach (var content in package.Items)
            {
                switch (content.Type)
                {
                    case "Coins":
                        player.Cash += content.Amount;
                        break;
                    case "Gems":
                        player.Gems += content.Amount;
                        break;
                    case "Chest":
                        for (var chest = 0; chest < Math.Max(1, content.Amount); chest++)
                        {
                            chestData = _state.OpenChest(player, content.Name);
                        }
                        break;
                    case "Item":
                        _state.AddItem(player, content.Name, content.Amount);
                        items[content.Name] = content.Amount;
                        break;
                }
            }
            if (chestData == null && items.Count > 0)
            {
                chestData = new JObject
                {
                    ["ChestData"] = new JObject { ["Type"] = "None", ["Coins"] = 0, ["Gems"] = 0, ["Items"] = items },
                    ["UnlockedItems"] = new JArray()
                };
            }
            return new JObject
            {
                ["PackageId"] = package.Id,
                ["NewPrice"] = price,
                ["PlayerData"] = _state.PlayerData(player),
                ["ChestData"] = chestData
            };
        }

        private JObject ReprocessSpecialOfferPackages(Player player, JObject request)
        {
            return new JObject { ["SpecialOffersStore"] = _state.SpecialOffersStore(player) };
        }

        private JObject StartTransaction(Player player, JObject request)
        {
            var internalCode = (string)request["InternalCode"];
            var package = _state.Data.IapStore.FirstOrDefault(candidate => candidate.Id == internalCode);
            if (package == null)
            {
                return Refuse(StatusCode.GeneralError, "no app store package " + internalCode);
            }
            var transaction = new Transaction
            {
                TransactionId = Guid.NewGuid().ToString("N"), PlayerId = player.PlayerId, InternalCode = internalCode, State = "Started"
            };
            _state.Transactions[transaction.TransactionId] = transaction;
            return JObject.FromObject(new { transaction.TransactionId, transaction.InternalCode, package.ExternalCode });
        }

        /// <summary>No app store receipt can be verified here: the purchase is refused and nothing is granted.</summary>
        private JObject ProcessTransaction(Player player, JObject request)
        {
            var transactionId = (string)request["TransactionId"];
            Transaction transaction;
            var reply = Refuse(StatusCode.IapFailed, "the receipt could not be verified");
            reply["TransactionId"] = transactionId;
            if (transactionId != null && _state.Transactions.TryGetValue(transactionId, out transaction) && transaction.PlayerId == player.PlayerId)
            {
                transaction.State = "Refused";
                reply["InternalCode"] = transaction.InternalCode;
            }
            return reply;
        }

        private JObject CancelTransaction(Player player, JObject request)
        {
            var transactionId = (string)request["TransactionId"];
            Transaction transaction;
            if (transactionId == null || !_state.Transactions.TryGetValue(transactionId, out transaction) || transaction.PlayerId != player.PlayerId)
            {
                return Refuse(StatusCode.GeneralError, "no transaction " + transactionId);
            }
            transaction.State = "Canceled";
            return Ok();
        }
    }
}
