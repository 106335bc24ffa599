/*
 * Navigation data raised by the promo popup, carrying the in-game redirection target, which is set
 * only in the constructor.
 */
using Assets.Scripts.UI.PromotionalPopup;

namespace Assets.Scripts.UI.MetaTopBar
{
  public class PromoPopupNavigationData : ScreenNavigationData
  {
    public PromoPopupNavigationData(InGameRedirectionType redirectionType) : base(NavigationTrigger.PromoPopup)
    {
      TargetRedirection = redirectionType;
    }

    public InGameRedirectionType TargetRedirection { get; private set; }
  }
}
