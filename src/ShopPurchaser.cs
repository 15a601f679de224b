/*
 * Drives the purchase flow for one store product placed in the scene. Awake builds a map from the
 * private ProductList enum to store IDs (ShopManager's prefix plus a suffix) and resolves
 * ProductID for the serialized package. OnEnable marks the purchaser ready, subscribes to
 * ShopManager's completed and failed events and fills the price label. BuyProduct raises
 * OnPurchaseStarted, blocks the back button and asks ShopManager to start the purchase. The
 * completion and failure callbacks route the result to the UnityEvents or to default handling,
 * then hide the fade and make the purchaser ready again.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using System;

public class ShopPurchaser : MonoBehaviour
{
    [HideInInspector]
    public UnityEvent OnPurchaseStarted;
    [Tooltip("Event fired after a successful purchase of this product")]
    public OnPurchaseCompletedEvent OnPurchaseComplete;
    [Tooltip("Event fired after a failed purchase of this product")]
    [HideInInspector]
    public OnPurchaseFailedEvent OnPurchaseFailed;
    [Tooltip("[Optional] Displays the localized price from the app store")]
    [SerializeField] Text priceText;

    /// <summary>
    /// Selects which dictOfProducts entry becomes ProductID; NONE maps to the literal "none".
    /// </summary>
    [SerializeField] ProductList package = ProductList.NONE;

    [SerializeField]
    ProductType typeOfProduct = ProductType.Consumable;

    /// <summary>
    /// Built once per instance by GenerateListOfProducts; keys are enum values and values are full
    /// store IDs.
    /// </summary>
    Dictionary<ProductList, string> dictOfProducts;

    public ProductType TypeOfProduct
    {
        get { return typeOfProduct;}
        set { typeOfProduct = value; } 
    }

    /// <summary>
    /// False from the moment BuyProductID runs until a completion, failure or restore-finish path
    /// sets it back; FailPurchase reacts only while it is false.
    /// </summary>
    bool isPurchaserReady = false;
    public bool IsPurchaserReady
    {
        get { return isPurchaserReady; }
        set { isPurchaserReady = value; }
    }

    string productID;
    public string ProductID
    {
        get { return productID; }
        private set { productID = value; }
    }

    float timestampBuying;

    /// <summary>
    /// Overwritten in each instance's Awake, so with several purchasers it holds whichever one woke
    /// last.
    /// </summary>
    public static ShopPurchaser _instance;

    /// <summary>
    /// The map must exist before OnEnable's UpdateText reads ProductID; Unity runs Awake before
    /// OnEnable, so the price label sees the selected package's ID.
    /// </summary>
    void Awake()
    {
        GenerateListOfProducts();
		_instance = this;
    }

    void OnEnable()
    {
        IsPurchaserReady = true;
		Initialize();
    }

    /// <summary>
    /// Removes the same handlers Initialize added, so a disabled purchaser no longer reacts to
    /// purchases.
    /// </summary>
    void OnDisable()
    {
        // Remove event callbacks.
        ShopManager.Instance.PurchaseCompleted -= CompletePurchase;
        ShopManager.Instance.PurchaseFaild -= FailPurchase;
    }

    void Initialize()
    {
        // Add event callbacks.
        ShopManager.Instance.PurchaseCompleted += CompletePurchase;
        ShopManager.Instance.PurchaseFaild += FailPurchase;
        
        // Fill in UI with const values.
        UpdateText();
    }

    /// <summary>
    /// Showing the fade also disables the Android back button; hiding it clears the back-button
    /// action by passing null.
    /// </summary>
    void SetBackgroundFade(bool fadeEnabled)
    {
        // Set fade screen.
        FadeManager.Instance.Fade.SetActive(fadeEnabled);

        if (fadeEnabled)
            GameData.Instance.disableAndroidBackButton();
        else
            GameData.Instance.setAndroidBackButtonAction(null);
    }

    /// <summary>
    /// Runs only while the map is null, so later calls neither re-add keys (Add throws on
    /// duplicates) nor refresh ProductID; after the first call ProductID changes only through
    /// ChangeProductID. Example: with prefix "p." and package SMALL_HC, ProductID becomes
    /// "p.small_hc".
    /// </summary>
    public void GenerateListOfProducts()
    {
        if (dictOfProducts == null)
        {
            var productIdPrefix = ShopManager.GetProductIdPrefix();
            
            dictOfProducts = new Dictionary<ProductList, string>();
            dictOfProducts.Add(ProductList.NONE, "none");
            dictOfProducts.Add(ProductList.SMALL_HC, productIdPrefix + "small_hc");
            dictOfProducts.Add(ProductList.MEDIUM_HC, productIdPrefix + "medium_hc");
            dictOfProducts.Add(ProductList.LARGE_HC, productIdPrefix + "large_hc");
            dictOfProducts.Add(ProductList.HUGE_HC, productIdPrefix + "huge_hc");
            dictOfProducts.Add(ProductList.COLLOSAL_HC, productIdPrefix + "collosal_hc");
            dictOfProducts.Add(ProductList.EXT_OFF_1, productIdPrefix + "ext_off_1");
            dictOfProducts.Add(ProductList.EXT_OFF_2, productIdPrefix + "ext_off_2");

            dictOfProducts.Add(ProductList.SPE_OFF_L, productIdPrefix + "spe_off_l");
            dictOfProducts.Add(ProductList.SPE_OFF_M, productIdPrefix + "spe_off_m");
            dictOfProducts.Add(ProductList.SPE_OFF_S, productIdPrefix + "spe_off_s");
            dictOfProducts.Add(ProductList.SPE_OFF_XL, productIdPrefix + "spe_off_xl");
            dictOfProducts.Add(ProductList.SPE_OFF_XXL,  productIdPrefix + "spe_off_xxl" );
            dictOfProducts.Add(ProductList.SPE_OFF_XXXL, productIdPrefix + "spe_off_xxxl");

            dictOfProducts.Add(ProductList.WEL_OFF_1, productIdPrefix + "wel_off_1");
            dictOfProducts.Add(ProductList.WEL_OFF_2, productIdPrefix + "wel_off_2");
            dictOfProducts.Add(ProductList.WEL_OFF_3, productIdPrefix + "wel_off_3");

            dictOfProducts.Add(ProductList.LIVE_OFFER_1, productIdPrefix + "live_offer_1");
            dictOfProducts.Add(ProductList.LIVE_OFFER_2, productIdPrefix + "live_offer_2");
            dictOfProducts.Add(ProductList.LIVE_OFFER_3, productIdPrefix + "live_offer_3");
            dictOfProducts.Add(ProductList.LIVE_OFFER_4, productIdPrefix + "live_offer_4");
            dictOfProducts.Add(ProductList.LIVE_OFFER_5, productIdPrefix + "live_offer_5");
            dictOfProducts.Add(ProductList.LIVE_OFFER_6, productIdPrefix + "live_offer_6");
            dictOfProducts.Add(ProductList.LIVE_OFFER_7, productIdPrefix + "live_offer_7");
            dictOfProducts.Add(ProductList.LIVE_OFFER_8, productIdPrefix + "live_offer_8");
            dictOfProducts.Add(ProductList.LIVE_OFFER_9, productIdPrefix + "live_offer_9");
            dictOfProducts.Add(ProductList.LIVE_OFFER_10, productIdPrefix + "live_offer_10");
            dictOfProducts.Add(ProductList.LIVE_OFFER_11, productIdPrefix + "live_offer_11");
            dictOfProducts.Add(ProductList.LIVE_OFFER_12, productIdPrefix + "live_offer_12");
            dictOfProducts.Add(ProductList.LIVE_OFFER_13, productIdPrefix + "live_offer_13");
            dictOfProducts.Add(ProductList.EXT_OFF_3, productIdPrefix + "ext_off_3");
            dictOfProducts.Add(ProductList.EXT_OFF_4, productIdPrefix + "ext_off_4");
            dictOfProducts.Add(ProductList.EXT_OFF_5, productIdPrefix + "ext_off_5");

            // This entry's suffix is "cards_off_01" with a leading zero, unlike the other cards
            // entries.
            dictOfProducts.Add(ProductList.CARDS_OFF_1, productIdPrefix + "cards_off_01");
            dictOfProducts.Add(ProductList.CARDS_OFF_2, productIdPrefix + "cards_off_2");
            dictOfProducts.Add(ProductList.CARDS_OFF_3, productIdPrefix + "cards_off_3");
            dictOfProducts.Add(ProductList.CARDS_OFF_4, productIdPrefix + "cards_off_4");
            dictOfProducts.Add(ProductList.CARDS_OFF_5, productIdPrefix + "cards_off_5");
            dictOfProducts.Add(ProductList.EXT_OFF_6, productIdPrefix + "ext_off_6");
            dictOfProducts.Add(ProductList.EXT_OFF_7, productIdPrefix + "ext_off_7");
            dictOfProducts.Add(ProductList.EXT_OFF_8, productIdPrefix + "ext_off_8");
            dictOfProducts.Add(ProductList.EXT_OFF_9, productIdPrefix + "ext_off_9");
            dictOfProducts.Add(ProductList.EXT_OFF_10, productIdPrefix + "ext_off_10");
            
            
            // package must be one of the values added above; SOFFER_1, SPECIALOFFER and
            // SPECIALOFFER_1 exist in the enum without an entry, and selecting one makes this
            // indexer throw KeyNotFoundException.
            ProductID = dictOfProducts[package];
        }
    }

    public void ResetPurchaser()
    {
        package = ProductList.NONE;
        IsPurchaserReady = true;
    }

    /// <summary>
    /// Buy-button entry point: OnPurchaseStarted listeners run first, then the back button is
    /// disabled and the purchase continues through ContinueByuing.
    /// </summary>
    public void BuyProduct()
    {
        OnPurchaseStarted.Invoke(); 
        
        GameData.Instance.disableAndroidBackButton();
        ContinueByuing();
    }

    public void ContinueByuing()
    {
        // Sets ShopManager's purchase flag, which BreakBuying later clears.
        if (!ShopManager.Instance.IsPurchase)
            ShopManager.Instance.IsPurchase = true;

        BuyProductID(ProductID);
    }

    public void BreakBuying()
    {
        SetBackgroundFade(false);
        ShopManager.Instance.IsPurchase = false;
        
    }

    /// <summary>
    /// Both the ready flag and MyPurchaseManager.isPurchase are set before the store call, because
    /// CompletePurchase ignores results unless isPurchase is true and FailPurchase ignores them
    /// unless the purchaser is not ready.
    /// </summary>
    public void BuyProductID(string productId)
    {

		Debug.Log("tavo--设置购买成功属性ShopPurchaser--BuyProductID:"+productId);

        // Block purchaser when player click buy.
        IsPurchaserReady = false;
		MyPurchaseManager.isPurchase=true;

        // Check if success initialize unity IAP.
        var product = ShopManager.Instance.GetProduct(productId);
        // The purchase starts only if ShopManager knows the ID and reports it available; otherwise
        // the fade is hidden and the not-initialized popup is shown, while IsPurchaserReady stays
        // false.
        if (product != null && product.availableToPurchase)
            ShopManager.Instance.InitiatePurchaseOnShopManager(product);
        else
        {
            SetBackgroundFade(false);
            ShopManager.Instance.ShowPopupShopIsNotInitialized();
        }
    }

    public void RestorePurchases()
    {
        if (!ShopManager.Instance.IsInitialized()) return;
    }

    void CompletePurchase(Product product)
    {
        
		Debug.Log("tavo--ShopPurchaser--CompletePurchase:"+MyPurchaseManager.isPurchase);
        // Every subscribed purchaser receives each completion; the static isPurchase flag gates
        // handling, and clearing it at the end means the first subscriber to run handles a
        // completion and later ones skip it.
        if (MyPurchaseManager.isPurchase)
        {
            // Add default callback if this product doesn't have callback.
            if (OnPurchaseComplete != null && OnPurchaseComplete.GetPersistentEventCount() > 0)
            {Debug.Log("tavo--ShopPurchaser--CompletePurchase1:");
                OnPurchaseComplete.Invoke(product);
            }
            else
            {Debug.Log("tavo--ShopPurchaser--CompletePurchase2:");
                UnknownOfferPurchaseCompleted(product);
            }
            
            SetBackgroundFade(false);
            IsPurchaserReady = true;
            MyPurchaseManager.isPurchase = false;
        }
    }

    /// <summary>
    /// Credits the items of ShopManager's pending offer, then updates bookkeeping by offer name:
    /// custom and special offers store a timestamp and mark the transaction suffix as seen; custom
    /// offers also advance the displayed index, special offers remove the displayed offer, and
    /// deep-link or unlisted names get only their items.
    /// </summary>
    void UnknownOfferPurchaseCompleted(Product product)
    {
        ShopOffer purchasedOffer = ShopManager.Instance.GetPotencialPurchaseOffer().Offer;
        
        // Add item into player store.
        if (ShopManager.Instance.GetPotencialPurchaseOffer() != null)
            ShopManager.Instance.ConsumeItems(product, ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems);
        switch (purchasedOffer.Name)
        {
            case "DEEPLINK_OFFER":
                break;
            case "CUSTOM_OFFER":
                GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
                GameData.Instance.AddSeenSpecialOfferId(purchasedOffer.TransactionIdSuffix);
                GameData.Instance.DisplayedCustomOfferIndex++;
                break;
            case "SPECIAL_OFFER":
                GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
                GameData.Instance.AddSeenSpecialOfferId(purchasedOffer.TransactionIdSuffix);
                ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();
                break;
        }
    }

    void FailPurchase(Product product, PurchaseFailureReason failReason)
    {
		Debug.Log("tavo--ShopPurchaser--FailPurchase:"+product.transactionID);
        // Only a purchaser that started a purchase reacts; the failed event takes over when
        // assigned, otherwise the fade is hidden, and the purchaser is made ready again either
        // way.
        if (!IsPurchaserReady)
        {
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed.Invoke(product, failReason);
            }
            else
            {
                SetBackgroundFade(false);
            }

            IsPurchaserReady = true;
        }
    }

    /// <summary>
    /// Marks a restore in progress: the purchase flag is cleared, the restore flag set, the
    /// purchaser blocked and the fade shown.
    /// </summary>
    void InternalStartRestore()
    {
        ShopManager.Instance.IsPurchase = false;
        ShopManager.Instance.IsRestore = true;
        IsPurchaserReady = false;
        SetBackgroundFade(true);
    }

    /// <summary>
    /// Either outcome hides the fade, clears the restore flag and makes the purchaser ready again.
    /// </summary>
    void InternalRestoreFinished(bool success = false)
    {
        if (!success)
        {
            SetBackgroundFade(false);
            ShopManager.Instance.IsRestore = false;
            IsPurchaserReady = true;
        }
        else
        {
            SetBackgroundFade(false);
            IsPurchaserReady = true;
            ShopManager.Instance.IsRestore = false;
        }
    }

    /// <summary>
    /// Shows the store's localized price when ShopManager has the product and a price string, and
    /// the localized buy-button text otherwise; without a price label nothing is written.
    /// </summary>
    public void UpdateText()
    {
        Product product = ShopManager.Instance.GetProduct(ProductID);

        if (product != null)
        {
            var localizedPrice = product.metadata.localizedPriceString;

            if (priceText != null && product.metadata.localizedPriceString != null)
            {
                priceText.text = localizedPrice;
            }

            if (priceText != null && localizedPrice == null)
            {
                priceText.text = Localizer.text("BUY_BUTTON");
            }
        }
        else if (priceText != null)
        {
            priceText.text = Localizer.text("BUY_BUTTON");
        }
    }

    /// <summary>
    /// Finds the enum key whose stored ID equals newID and selects that package; if nothing
    /// matches, package keeps its value and ProductID is re-read from it. Example: passing the ID
    /// stored for WEL_OFF_2 sets package to WEL_OFF_2.
    /// </summary>
    public void ChangeProductID(string newID)
    {
        foreach (KeyValuePair<ProductList, string> item in dictOfProducts)
        {
            if (item.Value == newID)
            {
                package = item.Key;
                break;
            }
        }

        ProductID = dictOfProducts[package];
    }

	/// <summary>
	/// Concrete serializable subclasses let these generic UnityEvents be assigned in the inspector.
	/// </summary>
	[Serializable]
    public class OnPurchaseCompletedEvent : UnityEvent<Product> {}
    
    [Serializable]
    public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> {}

    private enum ProductList
    {
        NONE,
        SMALL_HC,
        MEDIUM_HC,
        LARGE_HC,
        HUGE_HC,
        COLLOSAL_HC,
        EXT_OFF_1,
        EXT_OFF_2,

        // SubscriptionOffers
        SOFFER_1,

        //SpecialOffers
        SPE_OFF_L,
        SPE_OFF_M,
        SPE_OFF_S,
        SPE_OFF_XL,
        SPE_OFF_XXL,
        SPE_OFF_XXXL,
        
        SPECIALOFFER,
        SPECIALOFFER_1,

        //WELCOME OFFERS
        WEL_OFF_1,
        WEL_OFF_2,
        WEL_OFF_3,
        
        //Live Offers
        LIVE_OFFER_1,
        LIVE_OFFER_2,
        LIVE_OFFER_3,
        LIVE_OFFER_4,
        LIVE_OFFER_5,
        LIVE_OFFER_6,
        LIVE_OFFER_7,
        LIVE_OFFER_8,
        LIVE_OFFER_9,
        LIVE_OFFER_10,
        LIVE_OFFER_11,
        LIVE_OFFER_12,
        LIVE_OFFER_13,

        //EXT OFFERS
        EXT_OFF_3,
        EXT_OFF_4,
        EXT_OFF_5,

        //CARDS OFFERS
        CARDS_OFF_1,
        CARDS_OFF_2,
        CARDS_OFF_3,
        CARDS_OFF_4,
        CARDS_OFF_5,

        EXT_OFF_6,
        EXT_OFF_7,
        EXT_OFF_8,
        EXT_OFF_9,
        EXT_OFF_10,

    }
}
