using Assets.Scripts.Analytics.Events.Base;

namespace Analytics.Events.Base
{
    /// <summary>
    /// A promotional popup's event: which popup, what it does and the data of that action.
    /// </summary>
    public abstract class BasePromoPopupEvent : CobraAbstractPlayerEvent
    {
        protected BasePromoPopupEvent(string playerId) : base(playerId)
        {
        }

        public string PromoPopupId { get; set; }
        public string PromoActionType { get; set; }
        public string PromoData { get; set; }
    }
}
