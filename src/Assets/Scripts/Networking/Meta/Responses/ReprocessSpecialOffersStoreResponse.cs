using Assets.Scripts.Networking.Meta.Objects.Store;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The special offers after they changed.
    /// </summary>
    public class ReprocessSpecialOffersStoreResponse : BaseResponse
    {
        public SpecialOffersStoreData SpecialOffersStore { get; set; }
    }
}
