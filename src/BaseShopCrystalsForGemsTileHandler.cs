/*
 * Shop tile that exchanges gems for crystals. Prices come from the ShopItem and can be overridden
 * by remote SWRVE resource attributes. A purchase spends gems, adds crystals, saves, reports
 * analytics, plays currency effects and completes a trophy. Without enough gems it plays the
 * shortfall effect and calls SnapTo(2) on the shop panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseShopCrystalsForGemsTileHandler : MonoBehaviour
{
    public ShopItem ShopItem;

    public Text CrystalsText;
    public Text GemsText;
    public Text NameText;

    public BaseController BaseController;
    public BaseShpPanelSnapHandler ShopSnapHandler;
    public BaseCurrencyEffectsHandler GemsCurrencyEffectsHandler;
    public BaseCurrencyEffectsHandler CrystalsCurrencyEffectsHandler;

    public string SwrvePurchaseItemName;

    private int GemsCost;
    private int CrystalsAmount;

    protected virtual void Start()
    {
        GemsCost = ShopItem.GemsCost;
        CrystalsAmount = ShopItem.CrystalsAmount;

        var swrveCurrencies = SWRVE.GetResourceAttributeArray<int>("BaseBuilding", ShopItem.Name, new int[1]);
        // The override applies only when exactly two values arrive: crystals first, then gem cost.
        // For example, [500, 20] sells 500 crystals for 20 gems.
        if (swrveCurrencies.Length == 2)
        {
            CrystalsAmount = swrveCurrencies[0];
            GemsCost = swrveCurrencies[1];
        }

        CrystalsText.text = CrystalsAmount.ToString();
        GemsText.text = GemsCost.ToString();
        NameText.text = ShopItem.GetLocalizedName();
    }

    public void ExchangeCurrency()
    {
        if (GameData.Instance.getGems() >= GemsCost)
        {
            GameData.Instance.spendGems(GemsCost);
            GameData.Instance.addCrystals(CrystalsAmount, "Exchange");

            // Saved right after both balance changes, so both persist together before analytics
            // are sent.
            GameData.Instance.savePlayerData();

            SWRVE.SendUserAttributes(false);
            SWRVE.SendPurchase(SwrvePurchaseItemName, "HC", GemsCost, 1);

            // Visual Effects
            CrystalsCurrencyEffectsHandler.CurrencyAmountIncreased();
            GemsCurrencyEffectsHandler.CurrencyAmountDecreased();

            // BaseController is optional; without it the tile still completes the exchange and
            // skips only the base HUD effects and text updates.
            if (BaseController != null)
            {
                BaseController.GemsAmountDecreesedFX();
                BaseController.CrystalsAmountIncreasedFX();

                BaseController.ResourceAmountTextUpdate();
                BaseController.GemsAmountTextUpdate();
            }
            TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().ExchangeGemsForCoins);
        }
        else
        {
            GemsCurrencyEffectsHandler.NotEnoughCurrency();
            ShopSnapHandler.SnapTo(2);
        }
    }
}
