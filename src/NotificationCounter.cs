using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This counts active shop badges scrolled out of view to the left or right, shows a count badge on
/// each side, and remembers the nearest hidden badge for the arrow buttons.
/// </summary>
public class NotificationCounter : MonoBehaviour
{
    public RectTransform Viewport;
    public RectTransform ScrollContent;

    public NotificationHandler[] Notifications;
    public RectTransform[] ShopTiles;

    public GameObject LeftCounter;
    public GameObject RightCounter;

    public Text LeftCounterText;
    public Text RightCounterText;

    private int currentLeftIndex;
    private int currentRightIndex;

    private int leftPrevCount = -1;
    private int rightPrevCount = -1;

    protected virtual void Awake()
    {
        // Reparent notifications under scrollview content
        for (int i = 0; i < Notifications.Length; i++)
        {
            // Badges are moved under the scroll content so they scroll with their tiles and their
            // local x lines up with the content offset.
            Notifications[i].transform.SetParent(ScrollContent);
        }

        // The counters start at zero scale. The first Update always finds prevCount -1, which
        // differs from any count, so it sets them up.
        LeftCounter.transform.localScale = Vector3.zero;
        RightCounter.transform.localScale = Vector3.zero;
    }

    protected virtual void Update()
    {
        // Since the content inside the viewport is moving, not the viewport itself, we have get it's local position
        float scrollRectPos = ScrollContent.localPosition.x;

        // Count notifications
        int countLeft = 0;
        int countRight = 0;

        // NOTE: Threshold is required to avoid counting notifications hidden under navigation arrows
        float threshold = 25.0f;

        // Additional vars required to find the first notification off screen
        float leftMax = 0.0f;
        float rightMin = 0.0f;

        currentRightIndex = 0;
        currentLeftIndex = 0;

        // Cycle through all the notifications on all of the tabs
        for (int i = 0; i < Notifications.Length; i++)
        {
            // Do not count if not active
            if (Notifications[i].IsNotificationActive() == false)
                continue;

            float notificationPos = Notifications[i].transform.localPosition.x;

            // The sum gives the badge x relative to the viewport's left edge. For example, content
            // at -300 and badge at 200 gives -100, which is below -25, so it counts on the left.
            if (scrollRectPos + notificationPos < -threshold)
            {
                // Search for the right most of the left notifications
                if (leftMax < scrollRectPos + notificationPos || leftMax == 0.0f)
                {
                    leftMax = scrollRectPos + notificationPos;
                    currentLeftIndex = i;
                }

                // Totally off screen (left)
                countLeft++;
            }
            else if (scrollRectPos + notificationPos - Viewport.rect.width > threshold)
            {
                // Search for the left most of the right notifications
                if (rightMin > scrollRectPos + notificationPos - Viewport.rect.width || rightMin == 0.0f)
                {
                    rightMin = scrollRectPos + notificationPos - Viewport.rect.width;
                    currentRightIndex = i;
                }

                // Totally off screen (right)
                countRight++;
            }
        }

        // Update notification counter
        UpdateNotificationCounter(countLeft, ref leftPrevCount, LeftCounterText, LeftCounter);
        UpdateNotificationCounter(countRight, ref rightPrevCount, RightCounterText, RightCounter);
    }

    private void UpdateNotificationCounter(int currNotificationCount, ref int prevCount, Text counterText, GameObject counter)
    {
        // number changed/first time setting it
        if (prevCount != currNotificationCount)
        {
            // Set the counter text to the number of notifications
            if (currNotificationCount != 0)
            {
                counterText.text = currNotificationCount.ToString();
            }

            // Animate on/off counter
            if (prevCount <= 0)
            {
                ShowCounter(counter);
            }

            if (currNotificationCount == 0)
            {
                HideCounter(counter);
            }

            prevCount = currNotificationCount;
        }
    }

    private void ShowCounter(GameObject counter)
    {
        iTween.Stop(counter);

        iTween.ScaleTo(counter, iTween.Hash("scale", new Vector3(1.0f, 1.0f, 1.0f), "time", 0.4f, "islocal", true, "easetype", iTween.EaseType.easeOutBack, "delay", 0.02f));
    }

    private void HideCounter(GameObject counter)
    {
        iTween.Stop(counter);

        iTween.ScaleTo(counter, iTween.Hash("scale", new Vector3(0.0f, 0.0f, 0.0f), "time", 0.4f, "islocal", true, "delay", 0.02f));
    }

    /// <summary>
    /// The forward arrow scrolls to the nearest hidden badge on the left, and the backward arrow to
    /// the one on the right. This relies on ShopTiles matching Notifications index for index.
    /// </summary>
    public void CenteringOnNotification(bool isForwardDirection)
    {
        int centeringIndex = 0;

        if (isForwardDirection == false)
        {
            // When no badge is hidden on that side, the index stays 0 and the first tile is the
            // target.
            centeringIndex = currentRightIndex;
        }
        else
        {
            centeringIndex = currentLeftIndex;
        }

        // Get the target object
        RectTransform targetObject = ShopTiles[centeringIndex];

        // This needs an object named "ShopScrollView" with a ScrollToObjectHandler in the scene.
        GameObject.Find("ShopScrollView").GetComponent<ScrollToObjectHandler>().ScrollHorizontally(targetObject);
    }
}
