/*
 * Shows a gem bundle's amount on a shop tile and starts its purchase. On Awake it reads the
 * ShopPurchaser on the same GameObject and hooks its start, complete and fail events to show or
 * hide the shared fade overlay. ButtonBuyClicked wraps the single ShopItem in a ShopOffer and
 * registers it with ShopManager as the pending purchase. PurchaseComplete later fetches the stored
 * purchase args from ShopManager and hands them to CompletePurchase, which consumes the item.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;

public class ShopGemsTileHandler : MonoBehaviour {
    public Text CurrencyAmountText;
    public ShopItem ShopItem;


    private ShopOffer displayedOffer;
    protected ShopPurchaser purchaser;

    protected virtual void Awake() {
        // Get the UI Element from the game object;
        purchaser = GetComponent<ShopPurchaser>();

        // Get the currency amount from the root ShopItem
        CurrencyAmountText.text = ShopItem.GemsAmount.ToString();


        // Fade listeners are attached only when a ShopPurchaser sits on the same GameObject.
        if (purchaser != null) {
            purchaser.OnPurchaseStarted.AddListener(activateFade);
            purchaser.OnPurchaseComplete.AddListener((product) => { deactivateFade(); });
            purchaser.OnPurchaseFailed.AddListener((product, reason) => { deactivateFade(); });
        }

    }

    void activateFade() {
        if (FadeManager.Instance) {
            FadeManager.Instance.Fade.SetActive(true);
            // The back button is disabled together with the fade, so only when a FadeManager
            // instance exists.
            GameData.Instance.disableAndroidBackButton();
        }
    }

    void deactivateFade() {
        if (FadeManager.Instance)
            FadeManager.Instance.Fade.SetActive(false);
    }


    public void ButtonBuyClicked() {
        displayedOffer = new ShopOffer();
        displayedOffer.Name = ShopItem.Name;
        // The lowercased product ID must exactly match a member name of the suffix enum, otherwise
        // Enum.Parse throws; for example "Gems_Pack" becomes "gems_pack" and must exist as that
        // member.
        displayedOffer.ProductSuffix = (suffix) System.Enum.Parse(typeof(suffix), purchaser.ProductID.ToLower());
        // This yields the enum member's name, which is the same text as the lowercased product ID.
        displayedOffer.TransactionIdSuffix = displayedOffer.ProductSuffix.ToString();
        displayedOffer.ShopItems = new List<ShopItem>() { ShopItem };
        ShopManager.Instance.IsPurchase = true;
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, purchaser.ProductID, displayedOffer);
        // ShopItem.AssignItemToUserAccount later reads this pending offer's ShopItems to collect
        // chests.
        ShopManager.Instance.SavePotencialPurchaseOffer("GEMS_OFFER", displayedOffer.ShopItems);

    }

    public void PurchaseComplete() {

        // Get the purchaseArgs from the global shop manager to guarantee the argument will be there
        PurchaseEventArgs purchaseArgs = ShopManager.Instance.GetPurchaseArgs();
        CompletePurchase(purchaseArgs);
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    /// <summary>
    /// Virtual so subclasses can change what completion does; the base version only asks
    /// ShopManager to consume the purchased product for this ShopItem.
    /// </summary>
    public virtual void CompletePurchase(PurchaseEventArgs purchaseArgs) {
        ShopManager.Instance.ConsumeItem(purchaseArgs.purchasedProduct, ShopItem);

    }

}
