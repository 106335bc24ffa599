/*
 * Base for a store button that shows one package. Setup keeps the package and writes one text
 * block per item into the title, and OnClicked hands the buy action to the subclass's Purchase.
 * Setup has to run before a click, because Purchase reads the stored package.
 */
using Assets.Scripts.Networking.Meta.Objects.Store;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
    public abstract class BaseStoreButton<TStorePackageData> : MonoBehaviour where TStorePackageData : BaseStorePackageData
    {
        /// <summary>
        /// Blocks are joined with no separator, so with two items the second item's name follows
        /// the first item's Type on the same line.
        /// </summary>
        private const string ITEM_DISPLAY_NAME_FORMAT = "{0} \n Amount: {1} \n Type: {2}";

        private TStorePackageData _baseStorePackageData;

        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private Text _priceText;

        public TStorePackageData BaseStorePackageData
        {
            get
            {
                return _baseStorePackageData;
            }
        }

        public void OnClicked()
        {
            Purchase();
        }

        public void SetPrice(string price)
        {
            _priceText.text = price;
        }

        public virtual void Setup(TStorePackageData baseStorePackageData)
        {
            _baseStorePackageData = baseStorePackageData;

            StringBuilder itemNameList = new StringBuilder();
            foreach (var basePackageContentData in baseStorePackageData.Items)
            {
                itemNameList.AppendFormat(ITEM_DISPLAY_NAME_FORMAT, basePackageContentData.Name, basePackageContentData.Amount, basePackageContentData.Type);
            }
            _titleText.text = itemNameList.ToString();
        }

        protected abstract void Purchase();
    }
}
