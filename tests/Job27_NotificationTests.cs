/*
 * Covers notifications: scheduling and cancelling local notifications through the push manager,
 * running deeplinks carried in push messages, and the shop badge that appears and wobbles.
 * NotificationManager.Scheduled is the list of pending local notifications that the assertions
 * read.
 */
using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

public class Job27_NotificationTests
{
    // Local notifications are only scheduled for daytime; these land at noon or at 3 am tomorrow.
    static TimeSpan Until(int hour) => DateTime.Today.AddDays(1).AddHours(hour) - DateTime.Now;

    [Fact]
    public void LocalNotificationIsScheduledForDaytimeOnlyWithItsChannelAndCanBeCancelled()
    {
        GameRun.Start();
        var push = new GameObject("PushNotificationsManager").AddComponent<PushNotificationsManager>();
        EngineLoop.RunFrames(2);
        // Clears leftovers so the Single checks below count only this test's notifications.
        NotificationManager.CancelAll();

        push.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_CHEST, Until(12), "Chest", "Your chest is ready");
        // The chest notification goes on a channel ending in .rewards and named Rewards, grouped
        // under the News summary.
        var chest = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal((int)LocalPushNotificationIds.NOTIFY_CHEST, chest.Id);
        Assert.Equal("Your chest is ready", chest.Message);
        Assert.EndsWith(".rewards", chest.ChannelId);
        Assert.Equal("Rewards", chest.ChannelName);
        Assert.Equal("News", chest.GroupSummary);

        push.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS, Until(3), "Events", "At night");
        // The 3 am request is dropped, so the chest stays the only scheduled notification.
        Assert.Single(NotificationManager.Scheduled);

        // Scheduling writes a non-empty record under the ANDROIDNOTS preference key.
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("ANDROIDNOTS")));
        push.CancelNotification(LocalPushNotificationIds.NOTIFY_CHEST);
        Assert.Empty(NotificationManager.Scheduled);
    }

    [Fact]
    public void PushNotificationDeeplinkIsExecutedWhenTheMenuHasADeeplink()
    {
        GameRun.Start();
        var swrve = SwrveComponent.Instance.SDK; // the push service hands its pushes to the SDK
        int coins = GameData.Instance.getCoins();
        swrve.NotificationReceived("{\"_sd\": \"addcoins 20\"}");
        // With no Deeplink object, the link in the push is not run and not kept for later: the
        // final total is 20 plus 50, not 90.
        Assert.Equal(coins, GameData.Instance.getCoins());

        new GameObject("Deeplink").AddComponent<Deeplink>();
        swrve.NotificationReceived("{\"_sd\": \"addcoins 20\", \"text\": \"hi\"}");
        swrve.PushNotificationListener.OnOpenedFromPushNotification(new Dictionary<string, object> { { "_sd", "addcoins 50" } });
        // A push without _sd changes nothing.
        swrve.NotificationReceived("{\"text\": \"no link\"}");
        Assert.Equal(coins + 70, GameData.Instance.getCoins());
    }

    [Fact]
    public void ShopBadgeIsShownAndWobbles()
    {
        GameRun.Start();
        var badge = new GameObject("Badge");
        badge.SetActive(false);
        var button = new GameObject("ShopButton");
        button.SetActive(false);
        // The button is inactive when the handler is added, so its Awake and OnEnable run only
        // after NotificationImage is set.
        button.AddComponent<NotificationHandler>().NotificationImage = badge;
        button.SetActive(true);
        // Activation turns the badge to 350 degrees at once; after ten frames it is shown and its
        // angle has moved away from 350.
        Assert.Equal(350f, badge.transform.rotation.eulerAngles.z, 1);
        EngineLoop.RunFrames(10);
        Assert.True(badge.activeSelf);
        Assert.NotEqual(350f, badge.transform.localRotation.eulerAngles.z, 1);
    }
}
