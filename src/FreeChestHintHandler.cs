/*
 * Runs every frame through Unity's Update, polling the two assigned chest notification handlers
 * and setting the hint GameObject's active state.
 */
using UnityEngine;

public class FreeChestHintHandler : MonoBehaviour
{
    public NotificationHandler FreeChestHandler1;
    public NotificationHandler FreeChestHandler2;

    public GameObject NotificationHint;

    protected virtual void Update()
    {
        bool hasNotification = FreeChestHandler1.IsNotificationActive() || FreeChestHandler2.IsNotificationActive();

        NotificationHint.SetActive(false);
    }
}
