/*
 * Button for real-money packages: a click passes the package Id to StoreManager.IapPurchase,
 * marked as triggered from the store.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects.Store;

namespace Assets.Scripts.Lobby.Store
{
    public class IAPStoreButton : BaseStoreButton<IapStorePackageData>
    {
        protected override void Purchase()
        {
            StoreManager.IapPurchase(BaseStorePackageData.Id, global::Types.TriggeredByType.Store);
        }
    }
}
