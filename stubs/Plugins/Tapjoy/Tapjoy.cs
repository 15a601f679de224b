// Stand-in for Tapjoy (TapjoyUnity): connects and serves offerwall content only when AdsStandIn.Fill; shown content plays and is dismissed.

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);

        public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;

        public static bool IsConnected { get; private set; }

        /// <summary>Connects only when the ad network answers (AdsStandIn.Fill).</summary>
        public static void Connect() { IsConnected = AdsStandIn.Fill; }

        public static void SetUserID(string userId) { }

        /// <summary>Answers the currency balance the network holds for the player; nothing when not connected.</summary>
        public static void GetCurrencyBalance()
        {
            if (!IsConnected) return;
            OnGetCurrencyBalanceResponse?.Invoke(AdsStandIn.TapjoyCurrencyName, AdsStandIn.TapjoyBalance);
        }
    }

    public class TJPlacement
    {
        public delegate void OnContentReadyHandler(TJPlacement placement);
        public delegate void OnContentShowHandler(TJPlacement placement);
        public delegate void OnContentDismissHandler(TJPlacement placement);

        public static event OnContentReadyHandler OnContentReady;
        public static event OnContentShowHandler OnContentShow;
        public static event OnContentDismissHandler OnContentDismiss;

        private readonly string name;
        private bool contentReady;

        private TJPlacement(string name) { this.name = name; }

        public static TJPlacement CreatePlacement(string placementName) => new TJPlacement(placementName);

        public string GetName() => name;

        public bool IsContentReady() => contentReady;

        /// <summary>Content arrives only from a connected network that has fill.</summary>
        public void RequestContent()
        {
            contentReady = Tapjoy.IsConnected && AdsStandIn.Fill;
            if (contentReady) OnContentReady?.Invoke(this);
        }

        /// <summary>Ready content is shown and dismissed; it is used up.</summary>
        public void ShowContent()
        {
            if (!contentReady) return;
            contentReady = false;
            OnContentShow?.Invoke(this);
            OnContentDismiss?.Invoke(this);
        }
    }
}
