/*
 * Forwards the deeplink stored under the _sd key of a Swrve push payload to Deeplink.Instance.
 * This happens both when a notification arrives and when the app is opened from one.
 */
using UnityEngine;
using SwrveUnity;
using System.Collections.Generic;

/// <summary>
/// Use the interface ISwrvePushNotificationListener to add Handlers OnNotificationReceived and OnOpenedFromPushNotification.
/// </summary>
public class CustomPushNotificationListener : ISwrvePushNotificationListener {

    public void OnNotificationReceived(Dictionary<string, object> notificationJson)
    {
        if (notificationJson.ContainsKey("_sd")) {
            string deeplink = notificationJson["_sd"] as string;

            ProcessDeeplink (deeplink);
        }
    }

    public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
    {
        if (notificationJson.ContainsKey("_sd"))
        {
            string deeplink = notificationJson["_sd"] as string;

            ProcessDeeplink (deeplink);
        }
    }
    /// <summary>
    /// An _sd value that is not a string reaches here as null. When no Deeplink instance exists,
    /// nothing happens.
    /// </summary>
    private static void ProcessDeeplink(string deeplink)
    {
        if (Deeplink.Instance != null)
            Deeplink.Instance.execute (deeplink, false);
    }
}
