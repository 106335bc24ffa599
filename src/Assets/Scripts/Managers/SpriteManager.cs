/*
 * Maps game enums, ranks and store amounts to Unity sprites held in serialized arrays, with one
 * lookup method per kind of image. Key-based lookups take the first entry whose key matches, so
 * later duplicates are ignored. They return null when nothing matches. The currency and card frame
 * lookups return without logging, and the others log an error through CheckIfFound. The coin and
 * gem lookups scan inclusive amount ranges instead. The outline and ability background lookups
 * first read the ability's metadata from DynamicAbilityMetadataManager to choose their key.
 */
using System.Linq;
using Assets.Abilities;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    [System.Serializable]
    public class AttributeImageData
    {
        public SimpleAttributeType Type;
        public Sprite AttributeImage;
    }

    /// <summary>
    /// Holds two sprites per ability type, so GetAbilityImage and GetAbilityButtonImage search the
    /// same array and differ only in which sprite they return.
    /// </summary>
    [System.Serializable]
    public class AbilityImageData
    {
        public AbilityType Type;
        public Sprite AbilityImage;
        public Sprite AbilityButtonImage;
    }

    [System.Serializable]
    public class ChestImageData
    {
        public ChestType Type;
        public Sprite ChestImage;
    }

    [System.Serializable]
    public class UnitImageData
    {
        public UnitType Type;
        public Sprite UniteImage;
    }

    [System.Serializable]
    public class StoreCurrencyImageData
    {
        public StoreItemCurrencyType Type;
        public Sprite CurrencyImage;
    }

    /// <summary>
    /// FromAmount and ToAmount are both inclusive bounds and ranges may overlap;
    /// GetStoreCoinsImageForAmount then uses the earliest matching row in the array.
    /// </summary>
    [System.Serializable]
    public class StoreCoinsImageData
    {
        public float FromAmount;
        public float ToAmount;
        public Sprite CoinsSprite;
    }

    /// <summary>
    /// Same inclusive range rule as the coin rows, but with integer bounds.
    /// </summary>
    [System.Serializable]
    public class StoreGemsImageData
    {
        public int FromAmount;
        public int ToAmount;
        public Sprite GemsSprite;
    }

    [System.Serializable]
    public class AbilityImageOutlineData
    {
        public AbilityRarityType AbilityRarityType;
        public Sprite AbilityImageOutlineImage;
    }

    /// <summary>
    /// Keyed by UnitMetaType even though it is looked up per ability: GetAbilityTypeBackgroundImage
    /// turns the ability's unit type into a UnitMetaType first.
    /// </summary>
    [System.Serializable]
    public class AbilityTypeBackgroundImageData
    {
        public UnitMetaType UnitMetaType;
        public Sprite UnitTypeBackgroundImage;
    }

    [System.Serializable]
    public class UnitTypeBackgroundImageData
    {
        public UnitMetaType UnitMetaType;
        public Sprite UnitTypeBackgroundImage;
    }

    [System.Serializable]
    public class RankImageData
    {
        public int Rank;
        public Sprite RankImage;
    }

    /// <summary>
    /// Top and bottom frame sprites for store cards of one rarity; the whole row is returned, so
    /// callers pick the frame part and must handle a null row.
    /// </summary>
    [System.Serializable]
    public class StoreCardAbilityRarityImageData
    {
        public AbilityRarityType RarityType;
        public Sprite TopFrameSprite;
        public Sprite BottomFrameSprite;
    }

    /// <summary>
    /// A single object rather than an array: one background for army ability cards and one for
    /// monster ability cards, exposed through StoreCardAbilityBackground.
    /// </summary>
    [System.Serializable]
    public class StoreCardAbilityBackgroundImageData
    {
        public Sprite ArmyAbilityCardBackground;
        public Sprite MonsterAbilityCardBackground;
    }

    /// <summary>
    /// Managing all the sprites static files and being usable
    /// </summary>
    public class SpriteManager : MonoSingleton<SpriteManager>
    {
        [SerializeField] private AbilityImageData[] _abilityImageData;
        [SerializeField] private ChestImageData[] _chestImageData;
        [SerializeField] private UnitImageData[] _unitImageData;
        [SerializeField] private StoreCurrencyImageData[] _storeCurrencyImageData;
        [SerializeField] private StoreCoinsImageData[] _storeCoinsImageData;
        [SerializeField] private AttributeImageData[] _attributeImageData;
        [SerializeField] private AbilityImageOutlineData[] _abilityImageOutlineData;
        [SerializeField] private AbilityTypeBackgroundImageData[] _abilityTypeBackgroundImageData;
        [SerializeField] private UnitTypeBackgroundImageData[] _unitTypeBackgroundImageData;
        [SerializeField] private RankImageData[] _rankImageData;
        [SerializeField] private StoreCardAbilityBackgroundImageData _storeCardBackgroundData;
        [SerializeField] private StoreCardAbilityRarityImageData[] _cardRarityFramesData;
        [SerializeField] private StoreGemsImageData[] _storeGemsImageData;

        /// <summary>
        /// Returns the whole frame row, or null when no row has this rarity; unlike the sprite
        /// lookups, it does not log when nothing matches.
        /// </summary>
        public StoreCardAbilityRarityImageData GetCardFrameByAbilityRarity(AbilityRarityType rarity)
        {
            return _cardRarityFramesData.FirstOrDefault(d => d.RarityType == rarity);
        }

        public StoreCardAbilityBackgroundImageData StoreCardAbilityBackground
        {
            get { return _storeCardBackgroundData; }
        }

        /// <summary>
        /// Walks the rows in array order and returns the first whose inclusive range holds the
        /// amount, or null if none does. For example, with rows 0–100 and 100–500, an amount of 100
        /// picks the first row, and 600 returns null without logging.
        /// </summary>
        public Sprite GetStoreCoinsImageForAmount(float amount)
        {
            Sprite sprite = null;
            for (int i = 0; i < _storeCoinsImageData.Length; ++i)
            {
                var data = _storeCoinsImageData[i];

                if (amount >= data.FromAmount && amount <= data.ToAmount)
                {
                    sprite = data.CoinsSprite;
                    break;
                }
            }

            return sprite;
        }

        public Sprite GetStoreGemsImageForAmount(int amount)
        {
            Sprite sprite = null;
            for (int i = 0; i < _storeGemsImageData.Length; ++i)
            {
                var data = _storeGemsImageData[i];

                if (amount >= data.FromAmount && amount <= data.ToAmount)
                {
                    sprite = data.GemsSprite;
                    break;
                }
            }

            return sprite;
        }

        /// <summary>
        /// Returns null silently when no currency row matches, so a missing currency sprite leaves
        /// no trace in the log.
        /// </summary>
        public Sprite GetStoreCurrencyImage(StoreItemCurrencyType currencyType)
        {
            var currencyData = _storeCurrencyImageData.FirstOrDefault(x => x.Type == currencyType);
            if (currencyData == null)
                return null;
            return currencyData.CurrencyImage;
        }

        public Sprite GetAttributeImage(SimpleAttributeType attributeType)
        {
            var attributeData = _attributeImageData.FirstOrDefault(x => x.Type == attributeType);
            if (!CheckIfFound(attributeData))
                return null;
            return attributeData.AttributeImage;
        }

        public Sprite GetAbilityImage(AbilityType abilityType)
        {
            var abilityData = _abilityImageData.FirstOrDefault(x => x.Type == abilityType);
            if (!CheckIfFound(abilityData))
                return null;
            return abilityData.AbilityImage;
        }

        public Sprite GetAbilityButtonImage(AbilityType abilityType)
        {
            var abilityData = _abilityImageData.FirstOrDefault(x => x.Type == abilityType);
            if (!CheckIfFound(abilityData))
                return null;
            return abilityData.AbilityButtonImage;
        }

        public Sprite GetChestImage(ChestType chestType)
        {
            var chestData = _chestImageData.FirstOrDefault(x => x.Type == chestType);
            if (!CheckIfFound(chestData))
                return null;
            return chestData.ChestImage;
        }

        public Sprite GetUnitImage(UnitType unitType)
        {
            var unitData = _unitImageData.FirstOrDefault(x => x.Type == unitType);
            if (!CheckIfFound(unitData))
                return null;
            return unitData.UniteImage;
        }

        /// <summary>
        /// Takes the rarity from the ability's dynamic metadata and looks up the outline by that
        /// rarity, so abilities sharing a rarity share an outline sprite.
        /// </summary>
        public Sprite GetAbilityImageOutlineImage(AbilityType abilityType)
        {
            var dynamicAbilityData = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityType);
            var abilityRarityType = dynamicAbilityData.Rarity;

            var outlineData = _abilityImageOutlineData.FirstOrDefault(x => x.AbilityRarityType == abilityRarityType);
            if (!CheckIfFound(outlineData))
                return null;
            return outlineData.AbilityImageOutlineImage;
        }

        /// <summary>
        /// Abilities whose unit type counts as a monster use the MonsterForceMeta background, and
        /// every other unit type falls back to HeroAndMerc. The sprite comes from the ability
        /// background array, not from the array GetUnitTypeBackgroundImage reads.
        /// </summary>
        public Sprite GetAbilityTypeBackgroundImage(AbilityType abilityType)
        {
            var abilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityType);
            var unitMetaType = abilityMetadata.UnitType.IsUnitTypeMonster()
                ? UnitMetaType.MonsterForceMeta
                : UnitMetaType.HeroAndMerc;

            var abilityTypeBackgroundData =
                _abilityTypeBackgroundImageData.FirstOrDefault(x => x.UnitMetaType == unitMetaType);
            if (!CheckIfFound(abilityTypeBackgroundData))
                return null;
            return abilityTypeBackgroundData.UnitTypeBackgroundImage;
        }

        public Sprite GetUnitTypeBackgroundImage(UnitMetaType unitMetaType)
        {
            var unitTypeBackgroundData =
                _unitTypeBackgroundImageData.FirstOrDefault(x => x.UnitMetaType == unitMetaType);
            if (!CheckIfFound(unitTypeBackgroundData))
                return null;
            return unitTypeBackgroundData.UnitTypeBackgroundImage;
        }

        /// <summary>
        /// Matches the exact rank value, so a rank without its own row gets null and an error log
        /// rather than a nearby rank's image.
        /// </summary>
        public Sprite GetRankImage(int rank)
        {
            var rankData = _rankImageData.FirstOrDefault(x => x.Rank == rank);
            if (!CheckIfFound(rankData))
                return null;
            return rankData.RankImage;
        }

        /// <summary>
        /// Shared null check for the lookups. It logs one generic error that does not name the
        /// missing key, and returns false so the caller returns null instead of dereferencing the
        /// entry.
        /// </summary>
        private bool CheckIfFound(object o)
        {
            if (o != null)
                return true;
            Debug.LogError("Image Not Found, SpriteManager");
            return false;
        }

        #region base handling

        /// <summary>
        /// Nothing to prepare here, because every lookup reads the serialized arrays directly on
        /// each call.
        /// </summary>
        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        #endregion
    }
}
