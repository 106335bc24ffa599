/*
 * Button for a special-offer package: it labels its price the same way as InternalStoreButton but
 * buys through StoreManager.InternalSpecialOfferPurchase.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Store;
using UnityEngine;

namespace Assets.Scripts.Lobby.Store
{
    public class SpecialOfferStoreButton : BaseStoreButton<InternalStorePackageData>
    {
        public override void Setup(InternalStorePackageData baseStorePackageData)
        {
            base.Setup(baseStorePackageData);

            if (baseStorePackageData == null)
            {
                Debug.LogError("Tried to Setup InternalStorePackageData but package data is null");
                return;
            }

            // The label is Price, a space, then PriceType, which is the same text
            // InternalStoreButton builds.
            string storeTabText = string.Format("{0} {1}", baseStorePackageData.Price, baseStorePackageData.PriceType);
            SetPrice(storeTabText);
        }

        protected override void Purchase()
        {
            // Unlike InternalStoreButton, this button passes autoUpdatePlayerData as false.
            StoreManager.InternalSpecialOfferPurchase(BaseStorePackageData, autoUpdatePlayerData: false, triggeredByType: global::Types.TriggeredByType.Store);
        }
    }
}
