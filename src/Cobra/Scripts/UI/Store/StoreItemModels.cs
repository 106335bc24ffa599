using System;
using System.Globalization;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;

namespace Cobra.Scripts.UI.Store
{
	/// <summary>
	/// Store items bought with coins or gems: the package's PriceType names the currency ("Coins" is the cash).
	/// </summary>
	public abstract class BaseInternalStoreItemModel : BaseStoreItemModel
	{
		protected BaseInternalStoreItemModel(InternalStorePackageData package, StoreItemType type)
			: base(package, type, GetCurrencyType(package.PriceType), 0)
		{
			SourceServerPackage = package;
		}

		public InternalStorePackageData SourceServerPackage { get; private set; }

		/// <summary>
		/// The package's first content names what it holds (an ability, a chest type or the pack).
		/// </summary>
		protected string ContentName { get { return SourceServerPackage.Items[0].Name; } }

		private static StoreItemCurrencyType GetCurrencyType(string priceType)
		{
			StoreItemCurrencyType currencyType;
			if (Enum.TryParse(priceType, true, out currencyType))
			{
				return currencyType;
			}
			return string.Equals(priceType, "Coins", StringComparison.OrdinalIgnoreCase) ? StoreItemCurrencyType.Cash : StoreItemCurrencyType.Gems;
		}
	}

	/// <summary>
	/// A special offer of an ability's copies, shown with the player's progress towards its next level.
	/// </summary>
	public class StoreAbilityItemModel : BaseInternalStoreItemModel
	{
		public StoreAbilityItemModel(InternalStorePackageData package) : base(package, StoreItemType.Ability)
		{
			Ability = (AbilityType)Enum.Parse(typeof(AbilityType), ContentName, true);
			var metadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(Ability);
			if (metadata != null)
			{
				Rarity = metadata.Rarity;
				IsMonsterAbility = metadata.UnitType.IsUnitTypeMonster();
			}
			ReadArmoryData();
		}

		public AbilityType Ability { get; private set; }
		public AbilityRarityType Rarity { get; private set; }
		public bool IsMonsterAbility { get; private set; }

		/// <summary>
		/// The ability is at its highest level: there is nothing more to collect.
		/// </summary>
		public bool IsSoldOut { get; private set; }

		public bool HasValidArmoryData { get; private set; }
		public int AbilityCurrentProgress { get; private set; }
		public int AbilityMaxProgress { get; private set; }

		public override void RefreshData()
		{
			ReadArmoryData();
			NotifyModelChanged();
		}

		private void ReadArmoryData()
		{
			var armoryItem = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(Ability);
			HasValidArmoryData = armoryItem != null && armoryItem.UpgradeData != null;
			IsSoldOut = armoryItem != null && armoryItem.IsMaxLevel;
			AbilityCurrentProgress = armoryItem == null ? 0 : armoryItem.Amount;
			AbilityMaxProgress = HasValidArmoryData ? armoryItem.UpgradeData.Amount : 0;
		}

		public override void SetNewPrice(float newPrice)
		{
			base.SetNewPrice(newPrice);
			NotifyModelChanged();
		}
	}

	/// <summary>
	/// A chest; the package's content names its chest type.
	/// </summary>
	public class StoreChestItemModel : BaseInternalStoreItemModel
	{
		public StoreChestItemModel(InternalStorePackageData package) : base(package, StoreItemType.Chest)
		{
			ChestType = (ChestType)Enum.Parse(typeof(ChestType), ContentName, true);
		}

		public ChestType ChestType { get; private set; }

		public string ChestName { get { return ContentName; } }
	}

	/// <summary>
	/// A pack of coins bought with gems.
	/// </summary>
	public class StoreCoinsItemModel : BaseInternalStoreItemModel
	{
		public StoreCoinsItemModel(InternalStorePackageData package) : base(package, StoreItemType.Coins)
		{
		}

		public string CoinsPackName { get { return ContentName; } }
	}

	/// <summary>
	/// A pack of gems bought with real money through the platform store, which knows it by its external code and
	/// tells its price in the player's currency.
	/// </summary>
	public class StoreGemsItemModel : BaseStoreItemModel
	{
		public StoreGemsItemModel(IapStorePackageData package) : base(package, StoreItemType.Gems, StoreItemCurrencyType.Iap, 0)
		{
			ExternalId = package.ExternalCode;
			GemsPackageName = package.Items[0].Name;
			FormatedPrice = package.Price.ToString(CultureInfo.InvariantCulture);
		}

		public string GemsPackageName { get; private set; }

		public string FormatedPrice { get; private set; }

		/// <summary>
		/// The platform store's price; its formatted text already carries the currency.
		/// </summary>
		public void SetExternalStorePrice(decimal price, string currencyCode, string formattedPrice)
		{
			Price = (float)price;
			FormatedPrice = formattedPrice;
			NotifyModelChanged();
		}
	}
}
