/*
 * Shows a confirmation popup for buying a chest and fills it in two stages. Show stores the
 * callbacks, sets the title, clears the previous contents and disables input, then asks the server
 * for the chest's details. When the matching reply arrives, OnChestDetailsReceived fills in the
 * price, the images, the coin and card ranges and the guaranteed card counts, and turns input back
 * on.
 */
using System;
using System.Globalization;

using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;

using UnityEngine;
using TMPro;
using UnityEngine.UI;

using MideRel.ServerComms.GameServerComms;

namespace Cobra.Scripts.UI.Store
{
	public class GetChestPopupView : BaseStorePopupView
	{
		private const string POPUP_TITLE_TEXT_FORMAT_STRING = "Get {0}?";

		[SerializeField]
		[Tooltip("Chance to get coins text")]
		private TextMeshProUGUI _coinsRangeText;
		
		[SerializeField]
		[Tooltip("Chance to get total cards amount text")]
		private TextMeshProUGUI _cardsRangeText;
		
		[SerializeField]
		[Tooltip("Chest price text")]
		private TextMeshProUGUI _chestPriceText;
		
		[SerializeField]
		[Tooltip("Chest image")]
		private Image _chestImage;
		
		[SerializeField]
		[Tooltip("Currency logo image")]
		private Image _chestPriceCurrencyImage;
		
		[SerializeField]
		[Tooltip("Game object of element holding info about epic guaranteed cards")]
		private GameObject _epicGuaranteedElement;
		
		[SerializeField]
		[Tooltip("Text displays amount of guaranteed epic cards")]
		private TextMeshProUGUI _epicGuaranteedAmountText;
		
		[SerializeField]
		[Tooltip("Game object of element holding info about legendary guaranteed cards")]
		private GameObject _legendaryGuaranteedElement;
		
		[SerializeField]
		[Tooltip("Text displays amount of guaranteed legendary cards")]
		private TextMeshProUGUI _legendaryGuaranteedAmountText;
		
		private StoreChestItemModel _chestModel;
		
		private int _detailsRequestId;
		
		public void Show(StoreChestItemModel chestModel, Action confirmCallback, Action closeCallback = null)
		{
			_chestModel = chestModel;
			
			_confirmCallback = confirmCallback;
			_closeCallback = closeCallback;
			
			_popupTitleText.text = string.Format(POPUP_TITLE_TEXT_FORMAT_STRING, chestModel.ChestName);
			
			ResetData();
			Show();

			// Input stays off until the details reply arrives, so the purchase can't be confirmed
			// while the popup is only half filled.
			IsInputEnabled = false;
			// Each Show takes a new request number, and a reply is used only if no later Show has
			// started. If chest A opens as request 1 and chest B as request 2 before A's reply
			// comes back, A's reply compares 1 with 2 and is dropped.
			int requestId = ++_detailsRequestId;
			MetaServerWrapper.GetChestDetails((int) chestModel.ChestType, response =>
			{
				if (requestId == _detailsRequestId)
				{
					OnChestDetailsReceived(response);
				}
			});
		}

		/// <summary>
		/// Blanks every text field and hides the images, so nothing from a previously shown chest
		/// stays visible while the new details load.
		/// </summary>
		private void ResetData()
		{
			_coinsRangeText.text = string.Empty;
			_cardsRangeText.text = string.Empty;
			_chestPriceText.text = string.Empty;

			_chestImage.gameObject.SetActive(false);

			_epicGuaranteedElement.SetActive(false);
			_legendaryGuaranteedElement.SetActive(false);
			
			_chestPriceCurrencyImage.gameObject.SetActive(false);
		}

		private void OnChestDetailsReceived(Response<GetChestDetailsResponse> response)
		{
			IsInputEnabled = true;
			
			// The price comes from the local model, not from the server reply. Invariant culture
			// keeps the number format the same on every device locale, so 250 shows as 250.
			_chestPriceText.text = _chestModel.Price.ToString(CultureInfo.InvariantCulture);

			_chestImage.gameObject.SetActive(true);
			_chestImage.sprite = SpriteManager.instance.GetChestImage(_chestModel.ChestType);
			
			_chestPriceCurrencyImage.gameObject.SetActive(true);
			_chestPriceCurrencyImage.sprite = SpriteManager.instance.GetStoreCurrencyImage(_chestModel.CurrencyType);
			
			_coinsRangeText.text = response.ResponseData.CoinsRange;
			_cardsRangeText.text = response.ResponseData.CardsRange.ToString(CultureInfo.InvariantCulture);

			// A count of zero or less shows as a dash. Both guarantee rows are made visible either
			// way.
			string singleChestEpicGuaranteedCardsAmountText = response.ResponseData.EpicGuaranteed > 0 ? response.ResponseData.EpicGuaranteed.ToString() : "-";
			_epicGuaranteedAmountText.text = singleChestEpicGuaranteedCardsAmountText;
			_epicGuaranteedElement.SetActive(true);
				
			string singleChestLegendaryGuaranteedCardsAmountText = response.ResponseData.LegendaryGuaranteed > 0 ? response.ResponseData.LegendaryGuaranteed.ToString() : "-";
			_legendaryGuaranteedAmountText.text = singleChestLegendaryGuaranteedCardsAmountText;
			_legendaryGuaranteedElement.SetActive(true);
		}
	}
}
