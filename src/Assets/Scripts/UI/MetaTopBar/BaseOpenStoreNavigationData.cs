/*
 * Base for navigation data that opens the store; subclasses fix the trigger, and the store item
 * type is set once at construction.
 */
using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.UI.MetaTopBar
{
  public abstract class BaseOpenStoreNavigationData : ScreenNavigationData
  {
    protected BaseOpenStoreNavigationData(NavigationTrigger navigationTrigger, StoreItemType storeType) : base(navigationTrigger)
    {
      StoreTypeToOpen = storeType;
    }

    public StoreItemType StoreTypeToOpen { get; private set; }
  }
}
