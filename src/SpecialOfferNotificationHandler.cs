using UnityEngine;

public class SpecialOfferNotificationHandler : NotificationHandler
{
    public RectTransform Viewport;
    public RectTransform ScrollContent;

    private float displayTimeRemaining = 3.0f;

    /// <summary>
    /// The badge shows once the 24h offer window has run out, or while the current offer has not
    /// been marked as seen yet.
    /// </summary>
    public override bool IsNotificationActive()
    {
        long specialOfferTimeLimit = Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp;
        long specialOfferTimeRemaining = (24 * 60 * 60) - specialOfferTimeLimit;

        return specialOfferTimeRemaining <= 0 || GameData.Instance.SpecialOfferTimestamp != GameData.Instance.SpecialOfferNotificationTimestamp;
    }

    protected override void Update()
    {
        base.Update();

        // Start a countdown to set special offer as seen
        if (GameData.Instance.SpecialOfferTimestamp != GameData.Instance.SpecialOfferNotificationTimestamp)
        {
            // The 3s countdown only runs while the badge lies fully within the viewport's width,
            // so the offer counts as seen only after it was really on screen.
            if (displayTimeRemaining > 0.0f)
            {
                // Since the content inside the viewport is moving, not the viewport itself, we have get it's local position
                float scrollRectPos = ScrollContent.localPosition.x;
                float notificationPos = transform.localPosition.x;

                // We use a counter here to give time for the user to see the new NEW notification
                if (scrollRectPos + notificationPos > 0.0f)
                {
                    if (scrollRectPos + notificationPos - Viewport.rect.width < 0.0f)
                    {
                        displayTimeRemaining -= Time.deltaTime;
                    }
                }
            }
            else
            {
                // Marking the offer seen makes the timestamps equal, which stops this block and
                // saves the state. The timer is reset for the next offer.
                displayTimeRemaining = 3.0f;
                GameData.Instance.SpecialOfferNotificationTimestamp = GameData.Instance.SpecialOfferTimestamp;
                GameData.Instance.savePlayerData();
            }
        }
    }
}
