// Test switches shared by the ad stand-ins (GoogleMobileAds, TapjoyUnity, MyAdvertisementManager); set only by tests.
public static class AdsStandIn
{
    /// <summary>false (default): no ad network answers, every ad fails to load. true: ads load, play and close.</summary>
    public static bool Fill;

    /// <summary>Whether a rewarded ad that plays is watched to its end (and so pays its reward).</summary>
    public static bool WatchToEnd = true;

    /// <summary>The offerwall's currency as the ad network reports it: its name and the player's balance there.</summary>
    public static string TapjoyCurrencyName = "Coins";
    public static int TapjoyBalance;
}
