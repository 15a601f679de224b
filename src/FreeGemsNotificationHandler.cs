/// <summary>
/// Reports a notification once the system timestamp passes the last free-gems claim plus the shop's
/// free-currency interval.
/// </summary>
public class FreeGemsNotificationHandler : NotificationHandler
{
    public override bool IsNotificationActive()
    {
        return Utils.getSystemTimestamp() > GameData.Instance.ShopFreeGemsClaimTimestamp + ShopRewardedVideoTileHandler.FreeCurrencyInterval;
    }
}
