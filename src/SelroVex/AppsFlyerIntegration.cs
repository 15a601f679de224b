/*
 * Starts the AppsFlyer SDK once per process, keeps the hosting object alive across scene loads,
 * and offers static helpers for sending events and purchases. Start handles initialization,
 * conversion-data loading, receipt-validation listeners, a delayed launch event and two console
 * commands. The SDK reports back through the public handler methods. Only the conversion-data
 * handler keeps anything: it stores the parsed result in a static field that conversionData reads.
 * ConversionData turns that result into a short referrer string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// An example implementation of the AppsFlyer plugin that creates a persistent object, initializes AppsFlyer,
/// and tracks a launch event.
/// </summary>

namespace SelroVex {
public class AppsFlyerIntegration : MonoBehaviour
{
    // Keeps track of whether AppsFlyer has been initialized.
    private static bool IsInitialized = false;
    /// <summary>
    /// Stays null until the SDK delivers conversion data, and each later delivery replaces it.
    /// </summary>
    private static ConversionData conversionDataObject = null;

    [SerializeField]
    private string DevKey = string.Empty;
    [SerializeField]
    private string IOSAppID = string.Empty;
    [SerializeField]
    private string AndroidPackageName = string.Empty;

    public static ConversionData conversionData
    {
        get => conversionDataObject;
    }

    // Mark AppsFlyerTrackerCallbacks as not to be destroyed upon scene change.
    private void Start()
    {
        // The static flag means only the first instance runs setup. Later instances, such as those
        // from reloading a scene that holds this component, skip all of it, including
        // DontDestroyOnLoad.
        if (!IsInitialized)
        {
            IsInitialized = true;
            DontDestroyOnLoad(gameObject);

            AppsFlyer.setAppsFlyerKey(DevKey);
            AppsFlyer.setAppID(AndroidPackageName);
            // The string names the receiver of the SDK's callbacks, and it matches the validation
            // listener below. That listener's handler names are the names of public methods in
            // this class.
            AppsFlyer.init(DevKey, "AppsFlyerIntegration");
            AppsFlyer.loadConversionData("AppsFlyerIntegration");

            AppsFlyer.createValidateInAppListener("AppsFlyerIntegration", "didFinishValidateReceipt", "didFinishValidateReceiptWithError");

            // The launch event is sent two seconds after setup rather than at once.
            Invoke(nameof(TrackAppLaunch), 2f);
            // Both console handlers ignore the command text they receive.
            ConsoleCommandManager.RegisterConsoleCommand("appsflyerevent", DebugAppsFlyerEvent, "Sends debug apps flyer event");
            ConsoleCommandManager.RegisterConsoleCommand("appsflyerpurchase", DebugAppsFlyerPurchaseEvent, "Sends debug apps flyer purchase event");
        }
    }

    void TrackAppLaunch()
    {
        TrackEvent("AppLaunch");
    }

    void DebugAppsFlyerEvent(string command)
    {
        TrackEvent("test_event");
    }

    void DebugAppsFlyerPurchaseEvent(string command)
    {
        TrackPurchase("com.fennoren.outerpioneer.test", "purchase", 1.99m, "usd");
    }

    #region AppsFlyerTrackerCallbacks Impl

    public void didReceiveConversionData(String data)
    {
        // Replaces the stored object with a freshly parsed one instead of merging into the old
        // one.
        conversionDataObject = JsonUtility.FromJson<ConversionData>(data);
    }

    public void didReceiveConversionDataWithError(String error)
    {
    }

    public void didFinishValidateReceipt(String validateResult)
    {
    }

    public void didFinishValidateReceiptWithError(String error)
    {
    }

    public void onAppOpenAttribution(String validateResult)
    {
    }

    public void onAppOpenAttributionFailure(string error)
    {
    }

    public void onInAppBillingSuccess()
    {
    }

    public void onInAppBillingFailure(string error)
    {
    }

    #endregion

    /// <summary>
    /// A null payload is swapped for an empty dictionary, so the SDK always receives a dictionary.
    /// </summary>
    public static void TrackEvent(string eventName, Dictionary<string, string> eventPayload = null)
    {
        if (eventPayload == null)
        {
            AppsFlyer.trackRichEvent(eventName, new Dictionary<string, string>());
        }
        else
        {
            AppsFlyer.trackRichEvent(eventName, eventPayload);
        }
    }

    public static void TrackPurchaseWithValidationAndroid(string signature,
        string purchaseData,
        decimal revenue,
        string currency)
    {
        AppsFlyer.validateReceipt(
            "YOUR_GOOGLE_PLAY_LICENSE_KEY",
            purchaseData,
            signature,
            string.Format("{0:0.00}", revenue),
            currency);

    }

    public static void TrackPurchase(string contentID,
                                                    string contentType,
                                                    decimal revenue,
                                                    string currency)
    {
        string eventName = "af_purchase";
        Dictionary<string, string> eventPayload = new Dictionary<string, string>();
        eventPayload.Add("af_content_id", contentID);
        eventPayload.Add("af_content_type", contentType);
        // Invariant culture keeps a period as the decimal separator. For example, 1.99m becomes
        // "1.99" even where the locale writes "1,99", and 2m becomes "2.00".
        eventPayload.Add("af_revenue", string.Format(CultureInfo.InvariantCulture, "{0:0.00}", revenue));
        eventPayload.Add("af_currency", currency);

        AppsFlyer.trackRichEvent(eventName, eventPayload);
    }

    [Serializable]
    public class ConversionData
    {
        public const string ORGANIC = "Organic";
        public const string NON_ORGANIC = "Non-organic";
        public const string ERROR = "Error";

        public string is_first_launch;
        public string af_status = ORGANIC;

        public string is_fb = "false";
        public string agency;
        public string media_source;
        public string campaign;
        public string adgroup = "empty";
        public string adgroup_id = "empty";
        public string campaign_id = "empty";
        public string adset = "empty";
        public string adset_id = "empty";
        public string ad_id = "empty";

        public string referrer_id
        {
            get
            {
                // Non-organic with is_fb not "true" gives agency.campaign when agency is set (for
                // example "ag.summer"). Otherwise it gives the campaign, or "Non-organic" if both
                // are empty. An is_fb of "true" gives "fb" whatever af_status is. Anything else,
                // including af_status "Error", gives "Organic".
                if (af_status == NON_ORGANIC && is_fb != "true")
                {
                    // non-organic
                    if (!string.IsNullOrEmpty(agency))
                        return $"{agency}.{campaign}";
                    else if (!string.IsNullOrEmpty(campaign))
                        return campaign;
                    else
                        return NON_ORGANIC;
                }
                else if (is_fb == "true")
                {
                    return "fb";
                }
                else
                {
                    return ORGANIC;
                }
            }
        }
    }
}
}
