/*
 * Each frame, counts the listed handlers that report an active notification and shows that count
 * on a badge, touching the UI only when the count changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopNotificationHandler : MonoBehaviour
{
    public Text NotificationsAmountText;
    public GameObject NotificationObject;

    public List<NotificationHandler> NotificationHandlers;

    /// <summary>
    /// Starts at -1, below any real count, so the first Update always sets the badge.
    /// </summary>
    private int prevNumberOfNotifications = -1;

    protected virtual void Update()
    {
        int activeNotificationsCount = 0;
        for (int i = 0; i < NotificationHandlers.Count; i++)
        {
            if (NotificationHandlers[i].IsNotificationActive())
            {
                activeNotificationsCount++;
            }
        }
        if (activeNotificationsCount != prevNumberOfNotifications)
        {
            // At zero the text keeps its old number, but the badge is hidden below.
            if (activeNotificationsCount > 0)
            {
                NotificationsAmountText.text = activeNotificationsCount.ToString();
            }
            prevNumberOfNotifications = activeNotificationsCount;
            NotificationObject.SetActive(activeNotificationsCount > 0);
        }
    }
}
