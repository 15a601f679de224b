/*
 * Verifies store purchases with a backend before the game acts on them. PurchaseVerification reads
 * the IAP receipt and runs local receipt validation to pick out the transaction id and quantity.
 * It then waits for SocialSDK's verification and decides whether the purchase is new, a restore or
 * a failure. Accepted new purchases are recorded and reported through SWRVE and
 * AppsFlyerIntegration. Every accepted purchase is handed to ProcessPurchaseInternal and then
 * consumed on the backend. Awake registers the instance as VerificationOnSWIM.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Swim.Social;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using SelroVex;

public class ShopVerificationOnSWIM : ShopManager
{
    protected override void Awake()
    {
        base.Awake();
        VerificationOnSWIM = this;
    }

    public IEnumerator PurchaseVerification(PurchaseEventArgs args, bool isRestoreTransaction, string productIdSuffix, float productDollarPrice, List<ShopItem> items = null)
    {
        string productId = args.purchasedProduct.definition.id;
        string productTransactionId = args.purchasedProduct.transactionID;
        string productReceipt = args.purchasedProduct.receipt;

        // The receipt is a JSON object with Store and Payload keys. The payload is decoded again
        // and must itself hold json and signature entries, which are later sent with the analytics
        // event.
        Dictionary<string, object> wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(productReceipt);
        string store = (string)wrapper["Store"];
        string payload = (string)wrapper["Payload"];

        string reciptTransactionID = string.Empty;
        int quantity = 0;

        IapRewards rewards = CreateRewardInformations(items);

        Dictionary<string, object> payloadWrapper = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
        string receiptJson = (string)payloadWrapper["json"];
        string signature = (string)payloadWrapper["signature"];

        CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), "com.example.outerpioneer");

        IPurchaseReceipt[] receiptResults = validator.Validate(args.purchasedProduct.receipt);

        // The transaction id is taken from each local receipt that matches the purchased product,
        // and a later match overwrites an earlier one. Only Apple receipts provide a quantity, so
        // it stays 0 for Google Play.
        foreach (IPurchaseReceipt receipt in receiptResults)
        {
            AppleInAppPurchaseReceipt appleReceipt = receipt as AppleInAppPurchaseReceipt;
            if ((null != appleReceipt) && (appleReceipt.productID == args.purchasedProduct.definition.id))
            {
                reciptTransactionID = appleReceipt.transactionID;
                quantity = appleReceipt.quantity;
            }

            GooglePlayReceipt playsReceit = receipt as GooglePlayReceipt;

            if ((null != playsReceit) && (playsReceit.productID == args.purchasedProduct.definition.id))
            {
                reciptTransactionID = playsReceit.transactionID;
            }
        }

        // Unknown means there is nothing to report: OnPurchaseFailed is called only when a branch
        // below sets a specific reason.
        PurchaseFailureReason failureResult = PurchaseFailureReason.Unknown;

        IAPVerificationAsk verificationResult = SocialSDK.Instance.IAPVerification(args, productTransactionId);
        yield return verificationResult;

        bool verificationIAP = false;
        // With this setting off, the backend answer is ignored and every purchase is accepted.
        if (!SWIMManager.Instance.UseSwimIAPVerificationResults)
        {
            verificationIAP = true;
        }
        else
        {
            if (verificationResult.Result_Code == EIAPVerificationResult.Invalid)
            {
                failureResult = PurchaseFailureReason.PaymentDeclined;
                verificationIAP = false;
            }
            else if (verificationResult.Result_IsDuplicate)
            {
                // A duplicate with no purchase in progress but an offer saved in GameData is
                // treated as a new purchase. A non-consumable duplicate becomes a restore, and any
                // other duplicate fails.
                if (!IsPurchase && (GameData.Instance.CurrentOfferItems != null) && !string.IsNullOrEmpty(GameData.Instance.CurrentOfferName))
                {
                    IsPurchase = true;
                    GetComponent<ShopPurchaser>().IsPurchaserReady = true;
                    isRestoreTransaction = false;
                    verificationIAP = true;
                }
                else if(args.purchasedProduct.definition.type == ProductType.NonConsumable)
                {
                    isRestoreTransaction = true;
                    IsPurchase = false;
                    verificationIAP = true;
                }
                else
                {
                    failureResult = PurchaseFailureReason.DuplicateTransaction;
                    verificationIAP = false;
                }
            }
            else
            {
                // IsPurchaserReady takes IsPurchase before IsPurchase is overwritten, so this
                // order matters.
                GetComponent<ShopPurchaser>().IsPurchaserReady = IsPurchase;
                IsPurchase = !isRestoreTransaction;
                verificationIAP = true;
            }
        }

        if (!verificationIAP)
        {
            if (failureResult != PurchaseFailureReason.Unknown)
            {
                ShopManager.Instance.OnPurchaseFailed(args.purchasedProduct, failureResult);
            }
        }
        else
        {
            // Restores are neither recorded as verified spend nor reported as analytics events,
            // but they still go through ProcessPurchaseInternal.
            if (!isRestoreTransaction)
            {
                GameData.Instance.AddVerifiedPurchase(productIdSuffix, productDollarPrice);
            }

            // Send purchase event to SWRVE if purchase is progressing
            if (!isRestoreTransaction)
            {
                SendDataToSWRVE(productId, args, receiptJson, signature, rewards, reciptTransactionID, quantity, store, payload);
            }

            // Send purchased product to handle SWRVE state update or rewards for restored transaction
            ProcessPurchaseInternal(args, isRestoreTransaction);

            // Ask backend to Consume transaction
            IAPConsumeAsk consumeResult = SocialSDK.Instance.IAPConsume(verificationResult.AppStore, verificationResult.Result_TransactionID);
            yield return consumeResult;
        }
    }

    /// <summary>
    /// Counts items by name and adds coin and gem totals as currencies only when positive. Items A,
    /// A and B with 10, 10 and 0 gems give A x2, B x1 and 20 under HC; null items give an empty
    /// summary.
    /// </summary>
    private static IapRewards CreateRewardInformations(List<ShopItem> items)
    {
        IapRewards rewards = new IapRewards();

        Dictionary<string, int> groupedItems = new Dictionary<string, int>();

        int gemsCount = 0;
        int coinsCount = 0;

        gemsCount += items != null ? items.Sum(x => x.GemsAmount) : 0;
        coinsCount += items != null ? items.Sum(x => x.CoinsAmount) : 0;


        if (items != null)
        {
            groupedItems = items.GroupBy(g => g.Name).ToDictionary(x => x.Key, x => x.Count());
        }

        foreach (KeyValuePair<string, int> item in groupedItems)
        {
            rewards.AddShopItem(item.Key, item.Value);
        }

        if (coinsCount > 0)
        {
            rewards.AddCurrency("SC", coinsCount);
        }

        if (gemsCount > 0)
        {
            rewards.AddCurrency("HC", gemsCount);
        }

        return rewards;
    }

    private void SendUserProperties(string productId)
    {
        long timestamp = Utils.getSystemTimestamp();
        // The counter is increased before it is read, so TotalIAPS includes this purchase. The new
        // USD total is the stored spend plus this product's price, and it is saved locally after
        // the attributes are sent.
        GameData.Instance.increaseTotalNumberOfPurchasedIAPS();
        float totalUSDSpent = GameData.Instance.getTotalUSDSpent() + ShopManager.Instance.GetProductDollarPrice(productId);
        // Add user properties
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("TotalUSDSpent", totalUSDSpent);
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("DateLastIAP", Utils.getDateTimeFromTimestamp(timestamp).ToString());
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("LastPurchasedIAP", productId);
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("TotalIAPS", GameData.Instance.getTotalNumberOfPurchasedIAPS());
        SWRVE.SendUserAttributes();
        // Save local data
        GameData.Instance.setLastIAPTimestamp(timestamp);
        GameData.Instance.setTotalUSDSpent(totalUSDSpent);
        GameData.Instance.savePlayerData();
    }

    private void SendDataToSWRVE(string productID, PurchaseEventArgs args, string receiptJson, string signature, IapRewards rewards, string reciptTransactionID, int quantity, string store, string payload)
    {
        // The event is always sent with a quantity of 1.
        SWRVE.SendIAPEvent(1, productID, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, receiptJson, signature, reciptTransactionID, rewards);
        SendUserProperties(productID);
        AppsFlyerIntegration.TrackPurchaseWithValidationAndroid(signature, receiptJson, args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);
    }
}
