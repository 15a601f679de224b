/*
 * Gem shop tile for base mode: after a purchase it consumes the product, unpauses the base game
 * and refreshes the gem count, then plays the gain effect. Each step is skipped when its object is
 * missing.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class BaseBuildingShopGemsTileHandler : ShopGemsTileHandler
{
	public BaseCurrencyEffectsHandler AddCurrencyEffectsHandler;

	public override void CompletePurchase (PurchaseEventArgs purchaseArgs)
	{
		ShopManager.Instance.ConsumeItem(purchaseArgs.purchasedProduct, ShopItem);


		GameObject baseController = GameObject.Find("BaseController");
		if(baseController != null)
        {
			BaseController bc = baseController.GetComponent<BaseController> ();
			if (bc != null) 
			{
				bc.UnPauseGameAfterPurchaseinBase ();
                bc.GemsAmountTextUpdate();
			}
		}

		//	animate add gems
		if (AddCurrencyEffectsHandler != null)
		{
			AddCurrencyEffectsHandler.CurrencyAmountIncreased ();
		}
	}
}
