/*
 * Shows a rotating custom shop offer: it gets an offer from the offers manager, fills the item
 * tiles, header and price, and sets the purchaser's product id and type to match. Update runs the
 * countdown only after the shop manager has finished initializing. When the stored timestamp plus
 * the duration has passed, Update moves to the next offer index, realigns the timestamp and builds
 * a new offer. ButtonBuyClicked records the pending offer, and CustomOfferPurchaseCompleted grants
 * the items when the purchased product matches it. The purchaser's start, complete and fail events
 * switch a global fade overlay on and off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopCustomOfferTileHandler : MonoBehaviour
{
    public ShopSpecialOfferItemHandler[] ItemHandlers;
    /// <summary>
    /// Defaults to one day in seconds; Start passes this value to the remote resource lookup, whose
    /// result replaces it before the first offer is built.
    /// </summary>
    public long CustomOfferDuration = Utils.SECONDS_A_DAY;

    public UnityEngine.UI.Text HeaderText;
    public UnityEngine.UI.Text TimeLeftText;
    public UnityEngine.UI.Text TotalValueText;
    public UnityEngine.UI.Text BuyNowForText;

    [SerializeField]
    private ShopPurchaser activePurchaser;

    public ChestOpeningPanelHandler ChestOpeningPanel;
    public GameObject CustomOfferUIObject;
    public GameObject WelcomeOfferUIObject;
    public RenderedToTextureObjectHandler RenderedToTextureObjectHandler;
    public Shop3DOfferUIHandler Shop3DOfferUIHandler;
    public GameObject LoadingIndicator;

    private ShopOffer displayedOffer;

    /// <summary>
    /// Stays false until initialize runs, so Update shows no countdown and never expires an offer
    /// before the timestamp is set.
    /// </summary>
    private bool isInitialized = false;

    protected virtual void Start()
    {
        if (ShopManager.Instance.IsInitialized())
        {
            initialize();
        }
        else
        {
            // initialize removes itself from this event, so it runs once even if the event fires
            // again.
            ShopManager.Instance.InitializationCompleted += initialize;
        }

        activePurchaser.OnPurchaseStarted.AddListener(activateFade);
   
        activePurchaser.OnPurchaseComplete.AddListener((product) =>
        {
            deactivateFade();
        });
        activePurchaser.OnPurchaseFailed.AddListener((product, reason) =>
        {
            deactivateFade();
        });
        CustomOfferDuration = SWRVE.GetResourceAttribute("CustomShopOffers", "OfferTimeSeconds", CustomOfferDuration);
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

    private void initialize()
    {
        // A zero timestamp means no offer period has started, so the first offer gets a full
        // duration from now.
        if (GameData.Instance.CustomOfferTimestamp == 0)
        {
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
        }
        isInitialized = true;
        if (GameData.Instance.ShouldMakeNewOfferForRestore())
        {
            GameData.Instance.TurnOffNewOfferForRestore();
        }

        ShopManager.Instance.InitializationCompleted -= initialize;
    }

    private IEnumerator UpdateSpecialOfferCost()
    {
        if (displayedOffer == null)
        {
            yield break;
        }

        string cena = string.Empty;
        WaitForSecondsRealtime WFSR = new WaitForSecondsRealtime(0.5f);
        // Up to six tries 0.5 real seconds apart (about 3 s, unaffected by timeScale); "0", empty
        // or the BUY_BUTTON text count as a price that has not loaded yet.
        for (int i = 0; i < 6; i++)
        {
            cena = ShopManager.Instance.GetLocalizedPriceString(displayedOffer.TransactionIdSuffix, activePurchaser);
            if (cena != "0" && cena != string.Empty && cena != Localizer.text("BUY_BUTTON"))
            {
                BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), cena);
                break;
            }
            else
            {
                // Shows the plain buy label while waiting; if no price arrives after all six
                // tries, this label stays.
                BuyNowForText.text = string.Format(Localizer.text("BUY_BUTTON"));
                yield return WFSR;
            }
        }
    }

    public void ChangeDisplayedOffer()
    {
        ShowLoadingIndicator();
        displayedOffer = ShopOffersManager.Instance.GenerateCustomOffer();
        // ItemHandlers needs at least as many entries as the offer has items, or the indexing
        // throws.
        for (int i = 0; i < displayedOffer.ShopItems.Count; i++)
        {
            ItemHandlers[i].SetShopItem(displayedOffer.ShopItems[i]);
        }
        TotalValueText.text = "";
        StartCoroutine(UpdateSpecialOfferCost());
        activePurchaser.GenerateListOfProducts();
        // The product list is rebuilt before the product id is switched to prefix plus the offer
        // suffix.
        activePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + displayedOffer.TransactionIdSuffix);
        var isProductNonconsumable = ShopOffersManager.Instance.IsOfferNonConsumable(displayedOffer);
        activePurchaser.TypeOfProduct = isProductNonconsumable ? ProductType.NonConsumable : ProductType.Consumable;
        HeaderText.text = Localizer.text(displayedOffer.Name);
        // A non-empty prefab name picks the 3D welcome-style panel; otherwise the flat panel is
        // shown and the loading indicator is hidden at once.
        var show3DOfferObject = !string.IsNullOrEmpty(displayedOffer.Rendered3DPrefabName);

        WelcomeOfferUIObject.SetActive(show3DOfferObject);
        CustomOfferUIObject.SetActive(!show3DOfferObject);

        if (show3DOfferObject)
        {
            if (LoadingIndicator != null)
            {
                // The indicator hides when async loading finishes; HideLoadingIndicator
                // unsubscribes, so handlers do not pile up across offer changes.
                this.RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted += HideLoadingIndicator;
            }

            this.RenderedToTextureObjectHandler.ShowOfferObject(displayedOffer.Rendered3DPrefabName);
            this.Shop3DOfferUIHandler.SetDisplayedOffer(displayedOffer);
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
            this.RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted -= HideLoadingIndicator;
            LoadingIndicator.SetActive(false);
        }
    }

    public void CustomOfferPurchaseCompleted()
    {
        var purchaseArgs = ShopManager.Instance.GetPurchaseArgs();
        var potencialPurchaseOffer = ShopManager.Instance.GetPotencialPurchaseOffer();
        // Items are granted only when the stored purchase's product id equals the pending offer id
        // saved by ButtonBuyClicked.
        if (purchaseArgs != null && purchaseArgs.purchasedProduct.definition.id == potencialPurchaseOffer.Id)
        {
            ShopManager.Instance.ConsumeItems(purchaseArgs.purchasedProduct, potencialPurchaseOffer.Offer.ShopItems);
            // Resetting the timestamp gives the next offer a full, fresh period.
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
            GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);
            GameData.Instance.DisplayedCustomOfferIndex++;

            ChangeDisplayedOffer();
        }
        else
        {
            // In every other case, a connection check runs with the account-issue popup and the
            // purchaser's BreakBuying as its two callbacks.
            StartCoroutine(InternetConnectionManager.Instance.checkConnection(InformAboutAccountIssue, activePurchaser.BreakBuying));
        }
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    private void InformAboutAccountIssue()
    {
        ShopManager.Instance.ShowPopupShopIsNotInitialized();
    }

    protected virtual void OnEnable()
    {
        // A pending restore flag rebuilds the offer once on enable and is then cleared; otherwise
        // only the price text is refreshed.
        if (GameData.Instance.ShouldMakeNewOfferForRestore())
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
        // Saves the offer and product id so CustomOfferPurchaseCompleted can match the completed
        // purchase against it.
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, activePurchaser.ProductID, displayedOffer);
        ShopManager.Instance.SavePotencialPurchaseOffer("CUSTOM_OFFER", displayedOffer.ShopItems);
    }

    public void Update()
    {
        if (!isInitialized)
        {
            return;
        }
        long timeLeft = getOfferSecondsRemaining();
        if (timeLeft > 0)
        {
            TimeLeftText.text = string.Format(Localizer.text("ENDS_IN"), Utils.timeInSecondsToHMS(timeLeft, false));
        }
        else
        {
            // Keeps periods on the original schedule: with a duration of 86400 and a timestamp
            // 200000 s old, tmp = 27200, so the new timestamp is now − 27200 and 59200 s remain.
            // However many periods were missed, the index still advances by only one.
            long tmp = (Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp) % CustomOfferDuration;
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp() - tmp;

            GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);
            GameData.Instance.DisplayedCustomOfferIndex++;
            GameData.Instance.savePlayerData();
            ChangeDisplayedOffer();
        }
    }

    private long getOfferSecondsRemaining()
    {
        long diff = Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp;
        // Goes negative once the offer has expired, which Update treats as the signal to rotate.
        return CustomOfferDuration - diff;
    }
}
