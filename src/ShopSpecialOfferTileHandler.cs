/*
 * Runs the shop's rotating special offer tile. Start waits for ShopManager initialization, hooks
 * the fade screen to the purchaser's events and calls ChangeDisplayedOffer. ChangeDisplayedOffer
 * fetches an offer, fills the item tiles, points the purchaser at the offer's product and switches
 * between the 3D welcome layout and the plain layout. Update counts down a 24-hour window from a
 * stored timestamp and moves to a new offer when the window ends; a matching completed purchase
 * does the same at once. ButtonBuyClicked must run before SpecialOfferPurchaseCompleted, which
 * checks the purchase against the offer saved there.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class PotentialPurchaseOffer
{
    public ShopOffer Offer;
    public string Id;
}

public class ShopSpecialOfferTileHandler : MonoBehaviour
{
    public ShopSpecialOfferItemHandler[] ItemHandlers;
    public Text HeaderText;
    public Text TimeLeftText;
    public Text TotalValueText;
    public Text BuyNowForText;

    [SerializeField]
    private ShopPurchaser activePurchaser;

    public ChestOpeningPanelHandler ChestOpeningPanel;
    public GameObject SpecialOfferUIObject;
    public GameObject WelcomeOfferUIObject;
    public const long SPECIAL_OFFER_DURATION = 24 * 60 * 60; // 24 hours in seconds

    public RenderedToTextureObjectHandler RenderedToTextureObjectHandler;
    public Shop3DOfferUIHandler Shop3DOfferUIHandler;

    public GameObject LoadingIndicator;

    private ShopOffer displayedOffer = null;
    private bool isInitialized;

    // Use this for initialization
    protected virtual void Start()
    {
        // initialize either runs now or once ShopManager reports completion; it removes its own
        // subscription, so it runs at most once per event.
        if(ShopManager.Instance.IsInitialized())
        {
            initialize();
        }
        else
        {
            ShopManager.Instance.InitializationCompleted += initialize;
        }

        activePurchaser.OnPurchaseStarted.AddListener(activateFade);
        activePurchaser.OnPurchaseComplete.AddListener(delegate { deactivateFade(); });
        activePurchaser.OnPurchaseFailed.AddListener(delegate { deactivateFade(); });
        ChangeDisplayedOffer();
    }

    private void activateFade()
    {
        FadeManager.Instance.Fade.SetActive(true);
    }

    private void deactivateFade()
    {
        FadeManager.Instance.Fade.SetActive(false);
    }

    void initialize()
    {
        // A zero timestamp means no window has started yet, so the 24-hour window begins now.
        if (GameData.Instance.SpecialOfferTimestamp == 0)
        {
            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
        }

        // Until this flag is set, Update neither shows the countdown nor rotates the offer.
        isInitialized = true;

        if (GameData.Instance.ShouldMakeNewOfferForRestore())
        {
            GameData.Instance.TurnOffNewOfferForRestore();
        }

        ShopManager.Instance.InitializationCompleted -= initialize;
    }

    IEnumerator UpdateSpecialOfferCost()
    {
        if (displayedOffer == null)
        {
            yield break;
        }

        string priceString = string.Empty;
        // Polls the price up to six times, 0.5 real seconds apart, which is about 3 seconds and
        // unaffected by timeScale. A price of "0", an empty string or the plain buy label counts
        // as not ready; if every attempt fails, the button keeps the plain buy label.
        for(int i = 0; i < 6; i++)
        {
            priceString = ShopManager.Instance.GetLocalizedPriceString(displayedOffer.TransactionIdSuffix, activePurchaser);

            if(priceString != "0" && priceString != string.Empty && priceString != Localizer.text("BUY_BUTTON"))
            {
                BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), priceString);
                break;
            }
            BuyNowForText.text = string.Format(Localizer.text("BUY_BUTTON"));
            yield return new WaitForSecondsRealtime(0.5f);
        } 
    }

    public void ChangeDisplayedOffer()
    {
        ShowLoadingIndicator();

        displayedOffer = ShopOffersManager.Instance.GenerateSpecialOffer();

        for (int i = 0; i < displayedOffer.ShopItems.Count; i++)
        {
            ItemHandlers[i].SetShopItem(displayedOffer.ShopItems[i]);
        }

        string percentageDiscount = ShopOffersManager.Instance.GetOfferPercentageDiscount(displayedOffer);
        TotalValueText.text = "";

        // A discount containing NaN is taken to mean prices are not available yet, so a handler is
        // registered for when the product catalog completes; that handler unregisters itself after
        // one call.
        if (percentageDiscount.Contains("NaN"))
        {
            ShopManager.Instance.ProductCatalogCompleted += SetOfferPercentageDiscountAfterShopInitialization;
        }

        // Coroutines cannot start on an inactive object; while the tile is hidden, OnEnable starts
        // the price update instead.
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateSpecialOfferCost());
        }

        activePurchaser.GenerateListOfProducts();
        // The purchaser's product id is ShopManager's prefix plus the offer's transaction suffix,
        // and the product type follows whether the offer is non-consumable.
        activePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + displayedOffer.TransactionIdSuffix);
        bool isOfferNonConsumable = ShopOffersManager.Instance.IsOfferNonConsumable(displayedOffer);
        activePurchaser.TypeOfProduct = isOfferNonConsumable ? ProductType.NonConsumable : ProductType.Consumable;

        HeaderText.text = Localizer.text(displayedOffer.Name);

        // An offer with a 3D prefab name is shown as a welcome offer. The loading indicator then
        // stays up until the async load event fires, and HideLoadingIndicator unsubscribes itself
        // when that happens.
        bool isWelcomeOffer = !string.IsNullOrEmpty(displayedOffer.Rendered3DPrefabName);

        WelcomeOfferUIObject.SetActive(isWelcomeOffer);
        SpecialOfferUIObject.SetActive(!isWelcomeOffer);

        if (isWelcomeOffer)
        {
            if (LoadingIndicator != null)
            {
                RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted += HideLoadingIndicator;
            }

            RenderedToTextureObjectHandler.ShowOfferObject(displayedOffer.Rendered3DPrefabName);
            Shop3DOfferUIHandler.SetDisplayedOffer(displayedOffer);
        }
        else
        {
            HideLoadingIndicator();
        }
    }

    private void ShowLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(true);
        }
    }

    private void HideLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted -= HideLoadingIndicator;
            LoadingIndicator.SetActive(false);
        }
    }

    private void SetOfferPercentageDiscountAfterShopInitialization()
    {
        ShopOffersManager.Instance.GetOfferPercentageDiscount(displayedOffer);
        TotalValueText.text = "";
        ShopManager.Instance.ProductCatalogCompleted -= SetOfferPercentageDiscountAfterShopInitialization;
    }

    public void SpecialOfferPurchaseCompleted()
    {
        // Items are granted only when the purchased product's id matches the offer saved by
        // ButtonBuyClicked. The window then restarts, the offer is marked seen and removed, and a
        // new one is shown.
        if (ShopManager.Instance.GetPurchaseArgs() != null && ShopManager.Instance.GetPurchaseArgs().purchasedProduct.definition.id == ShopManager.Instance.GetPotencialPurchaseOffer().Id)
        {
            ShopManager.Instance.ConsumeItems(ShopManager.Instance.GetPurchaseArgs().purchasedProduct, ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems);

            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
            GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);

            ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();
            ChangeDisplayedOffer();
        }else
        {
            // Any other result starts a connection check and passes InformAboutAccountIssue and
            // activePurchaser.BreakBuying to it.
            StartCoroutine(InternetConnectionManager.Instance.checkConnection(InformAboutAccountIssue, activePurchaser.BreakBuying));
        }

        GameData.Instance.setAndroidBackButtonAction(null);
    }

    void InformAboutAccountIssue()
    {
        ShopManager.Instance.ShowPopupShopIsNotInitialized();
    }

    protected virtual void OnEnable()
    {
        // When a restore has flagged a new offer, a fresh one is generated, which also starts the
        // price update if the tile is active; otherwise only the price text is refreshed.
        if(GameData.Instance.ShouldMakeNewOfferForRestore())
        {
            ChangeDisplayedOffer();
            GameData.Instance.TurnOffNewOfferForRestore();
        }
        else
        {
            StartCoroutine(UpdateSpecialOfferCost());
        }
    }

    public void ButtonBuyClicked()
    {
        ShopManager.Instance.IsPurchase = true;
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, activePurchaser.ProductID, displayedOffer);
        ShopManager.Instance.SavePotencialPurchaseOffer("SPECIAL_OFFER", displayedOffer.ShopItems);
    }

    public void Update()
    {
        if (!isInitialized)
        {
            return;
        }
        long timeElapsed = Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp;
        long timeLeft = SPECIAL_OFFER_DURATION - timeElapsed;
        if (timeLeft > 0)
        {
            TimeLeftText.text = string.Format(Localizer.text("ENDS_IN"), Utils.timeInSecondsToHMS(timeLeft));
        }
        else
        {
            // Realigns the window to the 24-hour grid instead of restarting it now. With 90000 s
            // elapsed, 90000 % 86400 = 3600, so the timestamp moves to now minus 3600 and the next
            // offer shows 82800 s left.
            long missingStartTime = (Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp) % SPECIAL_OFFER_DURATION;
            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp() - missingStartTime;
            GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);
            ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();
            ChangeDisplayedOffer();
        }
    }
}
