// Stand-in for the platform bridge's ad calls (MyAdvertisementManager): with no fill (AdsStandIn.Fill false) every ad fails to load; with fill an ad plays and closes.
using UnityEngine;

public static class MyAdvertisementManager
{
    private static string videoCallbackObject, videoCallbackMethod, videoRewardId;

    /// <summary>The bridge's Java class (org.roid.sharp.ILBridge) is answered here: its static setVideoCompleteCallback call registers the callback.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void JoinJavaBridge()
    {
        AndroidJavaStandIn.StaticCalls["org.roid.sharp.ILBridge"] = (method, args) =>
        {
            if (method == "setVideoCompleteCallback" && args.Length == 3) SetVideoCompleteCallback(args[0] as string, args[1] as string, args[2] as string);
        };
    }

    /// <summary>The bridge's registration of the object and method told when a rewarded video has been watched.</summary>
    public static void SetVideoCompleteCallback(string objectName, string methodName, string rewardId)
    {
        videoCallbackObject = objectName;
        videoCallbackMethod = methodName;
        videoRewardId = rewardId;
    }

    /// <summary>A rewarded video: with fill it plays to its end and the registered callback is told; else it fails to load and nobody is called.</summary>
    public static void OnShowVideoAds()
    {
        if (!AdsStandIn.Fill)
        {
            Debug.Log("MyAdvertisementManager: video ad failed to load (no fill)");
            return;
        }
        if (!AdsStandIn.WatchToEnd || string.IsNullOrEmpty(videoCallbackObject)) return;
        var target = GameObject.Find(videoCallbackObject);
        if (target != null) target.SendMessage(videoCallbackMethod, videoRewardId, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>An interstitial ("inner") ad: with fill it plays and closes; else it fails to load.</summary>
    public static void OnShowInnerAds(int placement)
    {
        if (!AdsStandIn.Fill) Debug.Log("MyAdvertisementManager: interstitial ad " + placement + " failed to load (no fill)");
    }

    public static void OnShowBannerAds(bool show) { }

    public static void OnHideBannerAds() { }
}
