/*
 * Reports a notification once the system timestamp exceeds the last free-coins claim by more than
 * 86400 (24*60*60).
 */
using UnityEngine;

public class FreeCoinsNotificationHandler : NotificationHandler
{
    public override bool IsNotificationActive()
    {
        return Utils.getSystemTimestamp() > GameData.Instance.ShopFreeCoinsClaimTimestamp + (24 * 60 * 60);
    }
}
