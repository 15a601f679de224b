using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Popup that presents one shop offer (its name, items and store price) with a buy button; the
/// purchase itself goes through its ShopPurchaser and ShopManager.
/// </summary>
public class ShopOfferPopupHandler : MonoBehaviour
{
	public GameObject MainObject;
	public Text HeaderText;
	public Text BuyNowForText;
	public ShopSpecialOfferItemHandler[] ItemHandlers;

	[SerializeField]
	private ShopPurchaser activePurchaser;

	private ShopOffer displayedOffer;

	/// <summary>Fills the popup with the offer, points its purchaser at the offer's product and shows it; the offer counts as seen.</summary>
	public void SetDisplayedOffer(ShopOffer offer)
	{
		if (offer == null)
		{
			return;
		}
		displayedOffer = offer;
		if (HeaderText != null)
		{
			HeaderText.text = Localizer.text(offer.Name);
		}
		if (ItemHandlers != null)
		{
			for (int i = 0; i < ItemHandlers.Length; i++)
			{
				bool used = i < offer.ShopItems.Count;
				ItemHandlers[i].gameObject.SetActive(used);
				if (used)
				{
					ItemHandlers[i].SetShopItem(offer.ShopItems[i]);
				}
			}
		}
		if (activePurchaser != null)
		{
			activePurchaser.GenerateListOfProducts();
			activePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + offer.TransactionIdSuffix);
			activePurchaser.TypeOfProduct = ShopOffersManager.Instance.IsOfferNonConsumable(offer) ? ProductType.NonConsumable : ProductType.Consumable;
		}
		GameData.Instance.AddSeenOfferPopup(offer.TransactionIdSuffix);
		GameData.Instance.savePlayerData();

		if (MainObject != null)
		{
			MainObject.SetActive(true);
		}
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdatePrice());
		}
	}

	/// <summary>The store may answer late: the price is asked again a few times before the buy text stays.</summary>
	private IEnumerator UpdatePrice()
	{
		for (int i = 0; i < 6 && displayedOffer != null && BuyNowForText != null; i++)
		{
			string price = ShopManager.Instance.GetLocalizedPriceString(displayedOffer.TransactionIdSuffix, activePurchaser);
			if (!string.IsNullOrEmpty(price) && price != Localizer.text("BUY_BUTTON"))
			{
				BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), price);
				yield break;
			}
			BuyNowForText.text = Localizer.text("BUY_BUTTON");
			yield return new WaitForSecondsRealtime(0.5f);
		}
	}

	/// <summary>Remembers the offer as the one being bought (its items are handed out when the store reports it paid) and starts the purchase.</summary>
	public void ButtonBuyClicked()
	{
		if (displayedOffer == null || activePurchaser == null)
		{
			return;
		}
		ShopManager.Instance.IsPurchase = true;
		ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, activePurchaser.ProductID, displayedOffer);
		ShopManager.Instance.SavePotencialPurchaseOffer("POPUP_OFFER", displayedOffer.ShopItems);
		activePurchaser.BuyProduct();
	}
}
