using System.Globalization;
using TMPro;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    /// <summary>
    /// A store item's card: shows its model and follows the model's changes.
    /// </summary>
    public abstract class BaseStoreItemView : MonoBehaviour
    {
        [Tooltip("Text shows item price")] [SerializeField]
        protected TextMeshProUGUI _itemPriceText;

        [Tooltip("The card's own transform, where purchase animations start")] [SerializeField]
        protected RectTransform _selfRectTransform;

        protected BaseStoreItemModel Model { get; private set; }

        /// <summary>
        /// Shows the model, and from then on each of its changes.
        /// </summary>
        public virtual void ApplyModel(BaseStoreItemModel itemModel)
        {
            if (Model != null)
            {
                Model.ModelChanged -= OnModelChanged;
            }

            Model = itemModel;
            Model.ModelChanged += OnModelChanged;
        }

        /// <summary>
        /// Shows the model's price.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            _itemPriceText.text = Model.Price.ToString(CultureInfo.InvariantCulture);
        }

        protected virtual void OnDestroy()
        {
            if (Model != null)
            {
                Model.ModelChanged -= OnModelChanged;
            }
        }
    }
}
