using System;
using System.Collections.Generic;
using System.Linq;
using Swim.Social;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's store listener: registers the products with the store, starts purchases for
/// ShopPurchaser and completes one only when the store reports it paid (and its receipt verifies).
/// </summary>
public class ShopManager : MonoBehaviour, IStoreListener
{
	// A store product id is the app's own id followed by the product's suffix.
	private static string ProductIdPrefix => Application.identifier + ".";

	public static ShopManager Instance { get; private set; }

	// Set by the SWIM verifying subclass; when present (and the SWIM SDK is up) receipts are verified by the server.
	protected ShopVerificationOnSWIM VerificationOnSWIM;

	public ChestOpeningPanelHandler ChestOpeningPanel;
	public List<TokenCurrencyChest> Chests = new List<TokenCurrencyChest>();

	public bool IsPurchase { get; set; }
	public bool IsRestore { get; set; }
	public bool IsFakePurchase { get; set; }
	public bool IsDeeplinkPurchase { get; set; }

	public event Action InitializationCompleted;
	public event Action ProductCatalogCompleted;
	public event Action<Product> PurchaseCompleted;
	public event Action<Product, PurchaseFailureReason> PurchaseFaild;
	public event Action VerifiedPurchase;

	private IStoreController storeController;
	private IExtensionProvider storeExtensions;
	private bool initializing;
	private PurchaseEventArgs purchaseArgs;
	private PotentialPurchaseOffer potencialPurchaseOffer;

	protected virtual void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	protected virtual void Start()
	{
		ForceShopInitialize();
	}

	protected virtual void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static string GetProductIdPrefix()
	{
		return ProductIdPrefix;
	}

	private static string ToSuffix(string productId)
	{
		if (productId != null && productId.StartsWith(ProductIdPrefix))
		{
			return productId.Substring(ProductIdPrefix.Length);
		}
		return productId;
	}

	#region Initialization

	public bool IsInitialized()
	{
		return storeController != null;
	}

	/// <summary>Registers every product of the game (one per product suffix) with the store, unless that is done or under way.</summary>
	public void ForceShopInitialize()
	{
		if (IsInitialized() || initializing)
		{
			return;
		}
		initializing = true;
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (suffix productSuffix in Enum.GetValues(typeof(suffix)))
		{
			builder.AddProduct(ProductIdPrefix + productSuffix, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		initializing = false;
		storeController = controller;
		storeExtensions = extensions;
		if (InitializationCompleted != null)
		{
			InitializationCompleted();
		}
		if (ProductCatalogCompleted != null)
		{
			ProductCatalogCompleted();
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		initializing = false;
		Debug.Log("ShopManager: store initialisation failed: " + error);
	}

	#endregion

	#region Products and prices

	public Product GetProduct(string productId)
	{
		if (storeController == null || string.IsNullOrEmpty(productId))
		{
			return null;
		}
		return storeController.products.WithID(productId);
	}

	/// <summary>The store's price text for the product with this suffix; the buy-button text while the store has none.</summary>
	public string GetLocalizedPriceString(string productSuffix, ShopPurchaser purchaser)
	{
		Product product = GetProduct(ProductIdPrefix + productSuffix);
		if (product == null && purchaser != null)
		{
			product = GetProduct(purchaser.ProductID);
		}
		if (product != null && !string.IsNullOrEmpty(product.metadata.localizedPriceString))
		{
			return product.metadata.localizedPriceString;
		}
		return Localizer.text("BUY_BUTTON");
	}

	public float GetProductLocalizedPrice(string productSuffix)
	{
		Product product = GetProduct(ProductIdPrefix + productSuffix);
		return product != null ? (float)product.metadata.localizedPrice : 0f;
	}

	/// <summary>
	/// The product's price in US dollars: the store's price when the store prices in USD, otherwise the remote
	/// "ShopDollarPrices" entry for the product suffix (0 when unknown).
	/// </summary>
	public float GetProductDollarPrice(string productId)
	{
		Product product = GetProduct(productId);
		if (product != null && product.metadata.isoCurrencyCode == "USD" && product.metadata.localizedPrice > 0)
		{
			return (float)product.metadata.localizedPrice;
		}
		return SWRVE.GetResourceAttribute<float>("ShopDollarPrices", ToSuffix(productId), 0f);
	}

	/// <summary>Dollars per unit of the store's currency, averaged over the products whose dollar and local prices are known; 1 when none are.</summary>
	public float GetLocalCurrencyToDollarConversionRate()
	{
		if (storeController == null)
		{
			return 1f;
		}
		float sum = 0f;
		int count = 0;
		foreach (Product product in storeController.products.all)
		{
			float local = (float)product.metadata.localizedPrice;
			float dollars = GetProductDollarPrice(product.definition.id);
			if (local > 0f && dollars > 0f)
			{
				sum += dollars / local;
				count++;
			}
		}
		return count > 0 ? sum / count : 1f;
	}

	/// <summary>The average dollar price of the player's verified purchases (0 for a player who never paid).</summary>
	public float GetAverageDollarPurchaseCost()
	{
		List<float> prices = GameData.Instance != null ? GameData.Instance.GetVerifiedPurchasesDollarsPrices() : null;
		if (prices == null || prices.Count == 0)
		{
			return 0f;
		}
		return prices.Average();
	}

	#endregion

	#region Pending offer

	public void GeneratePotencialPurchaseOffer(string productSuffix, string productId, ShopOffer offer)
	{
		potencialPurchaseOffer = new PotentialPurchaseOffer { Offer = offer, Id = productId };
	}

	public PotentialPurchaseOffer GetPotencialPurchaseOffer()
	{
		return potencialPurchaseOffer;
	}

	/// <summary>Keeps the kind and items of the offer being bought in the profile, so a purchase finishing later is recognised.</summary>
	public void SavePotencialPurchaseOffer(string offerName, List<ShopItem> items)
	{
		if (GameData.Instance == null)
		{
			return;
		}
		GameData.Instance.CurrentOfferName = offerName;
		GameData.Instance.CurrentOfferItems = items != null ? items.Where(x => x != null).Select(x => x.Name).ToList() : new List<string>();
		GameData.Instance.savePlayerData();
	}

	private void ClearSavedOffer()
	{
		if (GameData.Instance == null)
		{
			return;
		}
		GameData.Instance.CurrentOfferName = string.Empty;
		GameData.Instance.CurrentOfferItems = null;
	}

	public PurchaseEventArgs GetPurchaseArgs()
	{
		return purchaseArgs;
	}

	#endregion

	#region Purchasing

	public void InitiatePurchaseOnShopManager(Product product)
	{
		if (!IsInitialized() || product == null)
		{
			ShowPopupShopIsNotInitialized();
			if (product != null)
			{
				OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			}
			return;
		}
		storeController.InitiatePurchase(product);
	}

	/// <summary>
	/// Called by the store only for a paid purchase. The receipt is verified (by the SWIM server when its SDK is
	/// up, else locally); only a verified purchase is completed.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		purchaseArgs = args;
		string productId = args.purchasedProduct.definition.id;
		string productSuffix = ToSuffix(productId);
		float dollarPrice = GetProductDollarPrice(productId);
		List<ShopItem> items = (potencialPurchaseOffer != null && potencialPurchaseOffer.Offer != null && (potencialPurchaseOffer.Id == productId || potencialPurchaseOffer.Offer.TransactionIdSuffix == productSuffix))
			? potencialPurchaseOffer.Offer.ShopItems : new List<ShopItem>();
		bool isRestore = IsRestore && !IsPurchase;
		IsFakePurchase = false;

		if (VerificationOnSWIM != null && SocialSDK.Instance != null)
		{
			StartCoroutine(VerificationOnSWIM.PurchaseVerification(args, isRestore, productSuffix, dollarPrice, items));
			return PurchaseProcessingResult.Pending;
		}

		bool verified;
		try
		{
			verified = ShopLocalVerification.VerifyPurchase(args, items);
		}
		catch (Exception e)
		{
			// A receipt that cannot even be read counts as not verified.
			Debug.Log("ShopManager: unreadable receipt: " + e.Message);
			verified = false;
		}
		if (!verified)
		{
			OnPurchaseFailed(args.purchasedProduct, PurchaseFailureReason.SignatureInvalid);
			return PurchaseProcessingResult.Complete;
		}
		if (!isRestore && GameData.Instance != null)
		{
			GameData.Instance.AddVerifiedPurchase(productSuffix, dollarPrice);
		}
		ProcessPurchaseInternal(args, isRestore);
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>Completes a verified purchase: the purchasers hand out its items, and the store is told it is done.</summary>
	protected void ProcessPurchaseInternal(PurchaseEventArgs args, bool isRestoreTransaction)
	{
		purchaseArgs = args;
		Product product = args.purchasedProduct;
		if (isRestoreTransaction && GameData.Instance != null)
		{
			GameData.Instance.AddRestoredPurchase(product.definition.id);
		}
		if (PurchaseCompleted != null)
		{
			PurchaseCompleted(product);
		}
		if (VerifiedPurchase != null)
		{
			VerifiedPurchase();
		}
		if (storeController != null)
		{
			storeController.ConfirmPendingPurchase(product);
		}
		IsRestore = false;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log("ShopManager: purchase of " + (product != null ? product.definition.id : "(none)") + " failed: " + failureReason);
		IsRestore = false;
		IsFakePurchase = false;
		if (product != null && storeController != null && failureReason != PurchaseFailureReason.ExistingPurchasePending)
		{
			storeController.ConfirmPendingPurchase(product);
		}
		if (PurchaseFaild != null)
		{
			PurchaseFaild(product, failureReason);
		}
	}

	/// <summary>Gives the player the items of a completed purchase and forgets the pending offer.</summary>
	public void ConsumeItems(Product product, List<ShopItem> items)
	{
		if (items != null)
		{
			foreach (ShopItem item in items)
			{
				ConsumeItemInternal(product, item);
			}
		}
		FinishConsume();
	}

	public void ConsumeItem(Product product, ShopItem item)
	{
		ConsumeItemInternal(product, item);
		FinishConsume();
	}

	private void ConsumeItemInternal(Product product, ShopItem item)
	{
		if (item == null)
		{
			return;
		}
		item.AssignItemToUserAccount();
	}

	private void FinishConsume()
	{
		ClearSavedOffer();
		if (GameData.Instance != null)
		{
			GameData.Instance.savePlayerData();
		}
	}

	/// <summary>Asks the store for the player's earlier purchases again; restored ones arrive through ProcessPurchase.</summary>
	public void RestorePurchases()
	{
		if (!IsInitialized() || storeExtensions == null)
		{
			return;
		}
		IsRestore = true;
		IsPurchase = false;
		Action<bool> finished = success =>
		{
			IsRestore = false;
			Debug.Log("ShopManager: restore finished: " + success);
		};
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			storeExtensions.GetExtension<IAppleExtensions>().RestoreTransactions(finished);
		}
		else
		{
			storeExtensions.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(finished);
		}
	}

	public void ShowPopupShopIsNotInitialized()
	{
		PopupHandler popup = null;
		MenuStateManager menu = FindObjectOfType<MenuStateManager>();
		if (menu != null)
		{
			popup = menu.PopupScreen;
		}
		if (popup == null)
		{
			popup = FindObjectOfType<PopupHandler>();
		}
		if (popup == null)
		{
			Debug.Log("ShopManager: the store is not available");
			return;
		}
		popup.ShowPopupBasedOnLocalisationIDs("INFO", "SHOP_NOT_INITIALIZED", "SHOP_NOT_INITIALIZED", "OK", string.Empty, string.Empty, string.Empty);
	}

	#endregion
}
