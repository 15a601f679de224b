// Stand-in for the AppsFlyer Unity plugin: keeps its settings and records the events it is asked to track.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public class TrackedEvent
    {
        public string Name;
        public Dictionary<string, string> Values;
    }

    public static bool IsInitialized { get; private set; }
    public static readonly List<TrackedEvent> TrackedEvents = new List<TrackedEvent>();

    private static string validateObject, validateErrorMethod;

    public static void setAppsFlyerKey(string key) { }
    public static void setAppID(string appId) { }

    public static void init(string devKey, string callbackObject)
    {
        IsInitialized = true;
    }

    /// <summary>No attribution service is reachable here, so no conversion data arrives.</summary>
    public static void loadConversionData(string callbackObject) { }

    public static void createValidateInAppListener(string callbackObject, string validateMethod, string errorMethod)
    {
        validateObject = callbackObject;
        validateErrorMethod = errorMethod;
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        TrackedEvents.Add(new TrackedEvent { Name = eventName, Values = new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>()) });
        Debug.Log("AppsFlyer event: " + eventName);
    }

    /// <summary>No receipt validation service is reachable: the listener gets its error callback.</summary>
    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency)
    {
        if (validateObject == null) return;
        var listener = GameObject.Find(validateObject);
        if (listener != null)
            listener.SendMessage(validateErrorMethod, "receipt validation service not reachable", SendMessageOptions.DontRequireReceiver);
    }
}
