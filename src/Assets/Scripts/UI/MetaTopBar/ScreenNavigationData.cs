/*
 * Base navigation payload recording which trigger caused the navigation, read-only after
 * construction.
 */
namespace Assets.Scripts.UI.MetaTopBar
{
  public class ScreenNavigationData
  {
    public ScreenNavigationData(NavigationTrigger trigger)
    {
      Trigger = trigger;
    }

    public NavigationTrigger Trigger { get; private set; }
  }
}
