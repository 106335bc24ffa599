/*
 * Store navigation data whose trigger is always the open-army-chest button; the store type comes
 * from the caller.
 */
using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.UI.MetaTopBar
{
  public class OpenArmyChestButtonNavigationData : BaseOpenStoreNavigationData
  {
    public OpenArmyChestButtonNavigationData(StoreItemType storeType) : base(NavigationTrigger.OpenArmyChestButton, storeType)
    {
    }
  }
}
