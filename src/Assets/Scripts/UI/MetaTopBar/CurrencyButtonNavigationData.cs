/*
 * Store navigation data whose trigger is always the currency button; the caller chooses the store
 * type.
 */
using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.UI.MetaTopBar
{
  public class CurrencyButtonNavigationData : BaseOpenStoreNavigationData
  {
    public CurrencyButtonNavigationData(StoreItemType storeType) : base(NavigationTrigger.CurrencyButton, storeType)
    {
    }
  }
}
