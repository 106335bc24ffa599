/*
 * Button for packages bought with in-game currency, showing the package price and buying through
 * StoreManager.InternalPurchase.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects.Store;
using UnityEngine;

namespace Assets.Scripts.Lobby.Store
{
    public class InternalStoreButton : BaseStoreButton<InternalStorePackageData>
    {
        public override void Setup(InternalStorePackageData baseStorePackageData)
        {
            base.Setup(baseStorePackageData);

            if (baseStorePackageData == null)
            {
                Debug.LogError("Tried to Setup InternalStorePackageData but package data is null");
                return;
            }

            // Price and PriceType are joined by one space, so a Price of 500 with a PriceType
            // shown as Gems gives the label "500 Gems".
            string storeTabText = string.Format("{0} {1}", baseStorePackageData.Price, baseStorePackageData.PriceType);
            SetPrice(storeTabText);
        }

        protected override void Purchase()
        {
            // Passes autoUpdatePlayerData as true, unlike the special-offer button.
            StoreManager.InternalPurchase(BaseStorePackageData, autoUpdatePlayerData: true, triggeredByType: global::Types.TriggeredByType.Store);
        }
    }
}
