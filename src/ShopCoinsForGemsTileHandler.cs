/*
 * Shows a shop tile that trades gems for coins. Start sets the item's gem price from its object
 * name and then displays both amounts. ExchangeCurrency spends the gems, adds the coins, saves,
 * and reports the purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCoinsForGemsTileHandler : MonoBehaviour {

	public ShopItem ShopItem;

	public Text CoinsText;
	public Text GemsText;
	// 55 - CoinsS
	// 160 - CoinsM
	// 880 - CoinsL
	// 2750 - CoinsXL
	// 15000 -CoinsXXL
	protected virtual void Start(){
		// This must run before the gem text is filled, so the tile shows the price that was just
		// set.
		setGemsCostNum (ShopItem.name);
		CoinsText.text = ShopItem.CoinsAmount.ToString();
		GemsText.text = ShopItem.GemsCost.ToString();
	}

	public void ExchangeCurrency() {
		Debug.Log ("dev--ShopCoinsForGemsTileHandler--ExchangeCurrency");
		if(GameData.Instance.getGems() >= ShopItem.GemsCost) {
			GameData.Instance.spendGems(ShopItem.GemsCost);
			GameData.Instance.addCoins(ShopItem.CoinsAmount,"Exchange",true);

			GameData.Instance.savePlayerData();
			SWRVE.SendPurchase(ShopItem.Name, "HC", ShopItem.GemsCost, 1);
			TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().ExchangeGemsForCoins);
		} else{
			// Passes the shortfall: with 100 gems and a 160 price, it passes 60.
			GameData.Instance.notEnoughGemsForPurchase(ShopItem.GemsCost - GameData.Instance.getGems());
		}
	}

	/// <summary>
	/// An unmatched name leaves GemsCost as it was.
	/// </summary>
	private void setGemsCostNum(string name){
		if(name.Equals("CoinsS")){
			ShopItem.GemsCost = 55;
		}else if(name.Equals("CoinsM")){
			ShopItem.GemsCost = 160;
		}else if(name.Equals("CoinsL")){
			ShopItem.GemsCost = 880;
		}else if(name.Equals("CoinsXL")){
			ShopItem.GemsCost = 2750;
		}else if(name.Equals("CoinsXXL")){
			ShopItem.GemsCost = 15000;
		}
	}
}
