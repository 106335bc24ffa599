/*
 * Counts down to the next special-offer refresh on a Text label. When the count ends, it hides the
 * label, asks the meta server to reprocess the special offers store and hands the new data to
 * PlayerMetaStateClientManager. Nothing runs until Init starts a Timer, and StoreUiManager calls
 * Init again each time the special-offer data is replaced.
 */
using Assets.Scripts.Networking.Meta;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;

namespace Assets.Scripts.Lobby.Store
{
    [RequireComponent(typeof(Text))]
    public class SpecialOfferTimer : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        private const string SPECIAL_OFFER_TIMER_FORMAT = "Next Offer in {0}";

        private int _timeUntilNextSpecialOffer;
        private Timer _timer;

        public void Init(int timeUntilNextSpecialOffer)
        {
            _text.enabled = true;
            _timeUntilNextSpecialOffer = timeUntilNextSpecialOffer;

            _timer = new Timer(_timeUntilNextSpecialOffer, OnTimerTick, ignoreTimescale: true, onCompleteCallback: OnTimerCompleted);
        }

        /// <summary>
        /// The null check covers two cases: Init was never called, or the timer has already
        /// completed.
        /// </summary>
        private void OnDestroy()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void OnTimerCompleted()
        {
            // Dropping the reference keeps OnDestroy from disposing a timer that has already
            // finished.
            _timer = null;
            _text.enabled = false;

            MetaServerWrapper.ReprocessSpecialOffersStore(OnReprocessSpecialOffersStoreCallback);
        }

        private void OnReprocessSpecialOffersStoreCallback(Response<ReprocessSpecialOffersStoreResponse> response)
        {
            // Both the transport result and the server's own status must be ok. On failure the
            // error is logged and the client's special-offer data is left as it was.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogError("Failed to reprocess special offers store data: " + response);
                return;
            }

            PlayerMetaStateClientManager.ClientInstance.UpdateSpecialOfferStoreData(response.ResponseData.SpecialOffersStore);
        }

        private void OnTimerTick(int elapsedTime)
        {
            _text.text = string.Format(SPECIAL_OFFER_TIMER_FORMAT, TimeSpanUtil.AsTimeSpanFromSeconds(elapsedTime));
        }
    }
}
