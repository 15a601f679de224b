using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopNotificationHandler : MonoBehaviour
{
    public Text NotificationsAmountText;
    public GameObject NotificationObject;

    public List<NotificationHandler> NotificationHandlers;

    /// <summary>
    /// Starts at -1 because the count is never negative, so the first Update always writes the
    /// badge state, even when there are zero notifications.
    /// </summary>
    private int prevNumberOfNotifications = -1;

    protected virtual void Update()
    {
        int num = 0;
        for (int i = 0; i < NotificationHandlers.Count; i++)
        {
            if (NotificationHandlers[i].IsNotificationActive())
            {
                num++;
            }
        }
        // The text and active state are only written when the count changes.
        if (num != prevNumberOfNotifications)
        {
            // When the count drops to zero the text keeps the old number, which does not show
            // because the badge is hidden.
            if (num > 0)
            {
                NotificationsAmountText.text = num.ToString();
            }
            prevNumberOfNotifications = num;
            NotificationObject.SetActive(num > 0);
        }
    }
}
