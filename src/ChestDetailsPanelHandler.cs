/*
 * Shows a chest's contents, drop rates and gem price, and sells it. OnEnable takes over the
 * Android back button, plays a pop-in animation and fills the texts from ChestConfig; ClosePanel
 * restores the previous back action. Buying spends gems, saves, and hands the chest to
 * ChestOpeningPanel, which is activated in this panel's place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestDetailsPanelHandler : MonoBehaviour {

	public Text HeaderText;
	public Text TokensAmountText;
	public Text CoinsAmountText;
	public Text CommonCardsDropRateText;
	public Text RareCardsDropRateText;
	public Text EpicCardsDropRateText;
	public Text GalacticCardsDropRateText;
	public Text GemsCostText;
	public GameObject BuyButton;
	public TokenCurrencyChest ChestConfig;
	public ChestOpeningPanelHandler ChestOpeningPanel;
	public RawImage Chest3DImage;
	/// <summary>
	/// The back action that was in place before this panel opened, restored by ClosePanel.
	/// </summary>
	private Action prevAndroidBackButton;
	/// <summary>
	/// Callers can set this to false before enabling the panel to hide the buy button; ClosePanel
	/// resets it to true for the next opening.
	/// </summary>
	public bool IsBuyButtonVisible = true;
	
	// Use this for initialization
	protected virtual void OnEnable () 
	{
		prevAndroidBackButton = GameData.Instance.getAndroidBackButton();
		GameData.Instance.setAndroidBackButtonAction(() => 
			{ 
				ClosePanel(); 
			});

		showAnimation ();

		HeaderText.text = Localizer.text(ChestConfig.ChestName);
		// The counts are wrapped in rich-text size tags before going into the localized {0} slot.
		TokensAmountText.text = string.Format (Localizer.text("SHOP_CARDS_AMOUNT"), string.Format("<size=75>{0}</size>", ChestConfig.TotalTokenAmount));
		CoinsAmountText.text = string.Format (Localizer.text ("SHOP_BONUS"), string.Format("<size=55>{0}</size>", ChestConfig.CoinsAmount));

		// Each rate is a rounded share of the summed frequencies, and the last shown tier absorbs
		// the rounding so the rates add up to 100. With frequencies 1, 1, 1, 0 each rounds to 33,
		// so epic becomes 34 and galactic 0; with 1, 1, 1, 1 all four are 25.
		float totalFrequency = ChestConfig.CommonTokenFrequency + ChestConfig.RareTokenFrequency + ChestConfig.EpicTokenFrequency + ChestConfig.GalacticTokenFrequency;
		int commonRate = Mathf.RoundToInt(ChestConfig.CommonTokenFrequency*100f/totalFrequency);
		int rareRate = Mathf.RoundToInt(ChestConfig.RareTokenFrequency*100f/totalFrequency);
		int epicRate = Mathf.RoundToInt(ChestConfig.EpicTokenFrequency*100f/totalFrequency);

		if (ChestConfig.GalacticTokenFrequency == 0f)
		{
			epicRate = 100 - commonRate - rareRate;
		}

		int galacticRate = 100 - commonRate - rareRate - epicRate;

		CommonCardsDropRateText.text = string.Format ("{0}%", commonRate);
		RareCardsDropRateText.text = string.Format ("{0}%", rareRate);
		EpicCardsDropRateText.text = string.Format ("{0}%", epicRate);
		// The galactic row's parent is hidden when its rate comes out as zero or less.
		if (galacticRate > 0)
		{
			GalacticCardsDropRateText.transform.parent.gameObject.SetActive(true);
			GalacticCardsDropRateText.text = string.Format("{0}%",galacticRate);
		}
		else
		{	
			GalacticCardsDropRateText.transform.parent.gameObject.SetActive(false);
		}

		GemsCostText.text = ChestConfig.GemsCost.ToString();

		Chest3DImage.texture = ChestConfig.RenderTexture;

		BuyButton.SetActive (IsBuyButtonVisible);
	}

	public void ClosePanel()
	{
		GameData.Instance.setAndroidBackButtonAction(prevAndroidBackButton);
		gameObject.SetActive(false);

		IsBuyButtonVisible = true;
	}

	public void BuyButtonClicked()
	{
		// Is enough Gems?
		if (GameData.Instance.getGems() >= ChestConfig.GemsCost) {

			GameData.Instance.spendGems(ChestConfig.GemsCost);
			GameData.Instance.savePlayerData();

			ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>() { ChestConfig };

			ChestOpeningPanel.gameObject.SetActive(true);
			gameObject.SetActive(false);

			SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder ();
			eventBuilder.AddParam("chestName", ChestConfig.ChestName);
			SWRVE.SendEvent ("shop.clickBuyChest", eventBuilder);
		} else 
		{
			// Passes the shortfall, so a cost of 50 with 35 gems passes 15.
			GameData.Instance.notEnoughGemsForPurchase(ChestConfig.GemsCost - GameData.Instance.getGems());
		}
	}

	private void showAnimation()
	{
		// Resets the scale first so ScaleFrom ends at normal size, even after an interrupted
		// earlier pop-in.
		transform.localScale = Vector3.one;
		iTween.ScaleFrom (gameObject, iTween.Hash ("easeType", iTween.EaseType.spring, "scale", new Vector3(2.5f, 2.5f, 2.5f), "time", 0.25f, "islocal", true, "movetopath", false));
	}

	// DEPRECATED
	// Use this function to set cost of gems in guis
	void setGemsCostByName(string name)
	{
		// Only these two asset names set a price; any other chest keeps its configured GemsCost.
		if (ChestConfig.name.Equals ("EpicChest")) 
		{
			ChestConfig.GemsCost = 55;
			return;
		}

		if (ChestConfig.name.Equals ("GalacticChest")) 
		{
			ChestConfig.GemsCost = 130;
			return;
		}
	}
}
