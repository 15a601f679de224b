using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing;


public static class ShopLocalVerification
{
    /// <summary>
    /// For Android purchases - generates IAP event and user properties
    /// </summary>
    /// <param name="productId"></param>
    private static void SendUserProperties(string productId)
    {
        long timestamp = Utils.getSystemTimestamp();
        GameData.Instance.increaseTotalNumberOfPurchasedIAPS();

        // The new total adds this product's dollar price and is persisted only after the
        // attributes are sent.
        float totalUSDSpent = GameData.Instance.getTotalUSDSpent() + ShopManager.Instance.GetProductDollarPrice(productId);

        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("TotalUSDSpent", totalUSDSpent);
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("DateLastIAP", Utils.getDateTimeFromTimestamp(timestamp).ToString());
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("LastPurchasedIAP", productId);
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("TotalIAPS", GameData.Instance.getTotalNumberOfPurchasedIAPS());
        SWRVE.SendUserAttributes();

        GameData.Instance.setLastIAPTimestamp(timestamp);
        GameData.Instance.setTotalUSDSpent(totalUSDSpent);
        GameData.Instance.savePlayerData();
    }

    /// <summary>
    /// Returns true only when a validated receipt entry matches both the product id and the
    /// transaction id.
    /// </summary>
    public static bool VerifyPurchase(PurchaseEventArgs args, List<ShopItem> items) {

        // IMPORTANT: this code is for local verification during development, it uses default tangle. You should not include this in your release client code.


        var productId = args.purchasedProduct.definition.id;
        var receipt = args.purchasedProduct.receipt;
        var store = string.Empty;
        var signature = string.Empty;
        var transaction = args.purchasedProduct.transactionID;
        var product = string.Empty;
        var payload = string.Empty;

        // building the reward items from the given shop items
        IapRewards rewards = createRewardInformations(items);

        // A missing "Store", "Payload", "json" or "signature" key throws KeyNotFoundException, and
        // only IAPSecurityException is caught below.
        var wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(receipt);

        // For production purchases, Unity IAP returns the "Store" string directly,
        // no translation needed.
        store = (string)wrapper["Store"];
        payload = (string)wrapper["Payload"]; // For Apple this will be the base64 encoded ASN.1 receipt
                                              // For Google Play, this will be the JSON string containing the purchase data

        //    {"PayloadData"} May contain Extra Information as JSON string
        //    {"Payload"}
        //             {"json"} Google Store Receipt in JSON string
        //             {"signature"} Google Store Receipt signature
        var payloadwrapper = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
        product = (string)payloadwrapper["json"];
        signature = (string)payloadwrapper["signature"];

        bool receiptMatched = false;

        try
        {
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), "com.fennoren.outerpioneer");

            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            var result = validator.Validate(args.purchasedProduct.receipt);
            foreach (IPurchaseReceipt productReceipt in result)
            {
                AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                if (null != apple)
                {
                }

                GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                if (null != google)
                {
                }

                UnityChannelReceipt unity = productReceipt as UnityChannelReceipt;
                if (null != unity)
                {
                }

                // Apple receipts can list several purchases, so only the entry for this
                // transaction counts.
                if (productId == productReceipt.productID && transaction == productReceipt.transactionID)
                {
                    // Analytics and spending totals are sent at most once per call, even when
                    // matching entries repeat.
                    if (receiptMatched)
                    {
                        continue;
                    }
                    receiptMatched = true;

                    SWRVE.SendIAPEvent(1, productId, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode,
                        product, signature, transaction, rewards);

                    SendUserProperties(productId);

                    SelroVex.AppsFlyerIntegration.TrackPurchaseWithValidationAndroid(signature, product, args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                }
            }
        }
        catch (IAPSecurityException)
        {
            // A receipt that fails validation grants no analytics and reports failure.
            return false;
        }

        return receiptMatched;
    }


    private static IapRewards createRewardInformations(List<ShopItem> items)
    {
        IapRewards rewards = new IapRewards();

        Dictionary<string, int> uniqueShopItems = new Dictionary<string, int>();

        // Sum runs before the null check below, so a null list throws here.
        int totalGemAmounts = items.Sum(x => x.GemsAmount);
        int totalCoinsAmounts = items.Sum(x => x.CoinsAmount);

        if (items != null)
        {
            // Items are counted by Name; two copies of one item give a count of 2.
            uniqueShopItems = items.GroupBy(g => g.Name)
                                       .ToDictionary(x => x.Key, x => x.Count());
        }

        // add dynamic rewards
        foreach (KeyValuePair<string, int> item in uniqueShopItems)
        {
            rewards.AddShopItem(item.Key, item.Value);
        }
        
        // add resources
        if (totalCoinsAmounts > 0)
            rewards.AddCurrency("SC", totalCoinsAmounts);

        if (totalGemAmounts > 0)
            rewards.AddCurrency("HC", totalGemAmounts);

        return rewards;
    }

}
