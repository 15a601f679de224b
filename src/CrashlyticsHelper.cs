/*
 * Thin wrappers over Fabric Crashlytics. SetKeyValue stores value.ToString(). Log joins its
 * arguments with single spaces and turns null into empty text, so Log("a", null, 3) logs "a  3".
 */
using System.Linq;
using Fabric.Crashlytics;
using UnityEngine;

public static class CrashlyticsHelper
{
    public static void SetKeyValue<T>(string key, T value)
    {
        Crashlytics.SetKeyValue(key, value.ToString());
    }

    public static void Log(params object[] messageParams)
    {
        var messageStr = string.Join(" ", messageParams.Select(x => (x ?? string.Empty).ToString()).ToArray());
        Crashlytics.Log(messageStr);
    }

    public static void SetUserIdentifier(string id)
    {
        Crashlytics.SetUserIdentifier(id);
    }

    public static void SetUserName(string name)
    {
        Crashlytics.SetUserName(name);
    }
}
