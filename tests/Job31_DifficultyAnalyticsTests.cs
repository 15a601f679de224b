/*
 * Covers difficulty tuning and analytics. It checks that remote balance values change the damage
 * and health curve multipliers, and that the difficulty curve rises on a logarithmic scale, with
 * console commands for its debug chart. It also checks that analytics events and user attributes
 * are queued and flushed. The attribution integration is covered for its start, purchase tracking
 * and conversion data, and the popup for its error-report path. Every test reads shared singletons
 * after GameRun.Start, and several drive behaviour through console commands typed with
 * GameRun.Type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Job31_DifficultyAnalyticsTests
{
    [Fact]
    public void RemoteDifficultyBalanceAppliesAtTheNextSceneWithBossMultipliersByBossOrder()
    {
        GameRun.Start();
        var difficulty = Object.FindObjectOfType<DifficultyManager>();
        var campaign = GameData.Instance.getCampaign();
        GameData.Instance.setSessionDataForLevel(0, campaign.GetFirstMission());
        // The first mission at session level 0 is expected to give a damage multiplier of 1.4
        // before any remote values exist.
        Assert.Equal(1.4f, difficulty.GetDamageCurveMultiplier());

        SwrveComponent.Instance.SDK.ResourceManager.SetResources(new Dictionary<string, Dictionary<string, string>>
        {
            { "DifficultyBalance", new Dictionary<string, string> {
                { "DamageCurveMultiplier", "2" }, { "HealthCurveMultiplier", "0.5" }, { "BossDamageMultiplier", "1, 3, 5" } } }
        });
        // New remote values have no effect until a scene transition; once MainMenu has loaded, 60
        // frames later, damage reads 2 and health 0.5.
        Assert.Equal(1.4f, difficulty.GetDamageCurveMultiplier());
        TransitionManager.Instance.transitionTo("MainMenu");
        EngineLoop.RunFrames(60);
        Assert.Equal(2f, difficulty.GetDamageCurveMultiplier());
        Assert.Equal(0.5f, difficulty.GetHealthCurveMultiplier());

        // Boss levels among 0 to 39 are collected in order. The second boss takes the list's
        // second entry: 2 × 3 = 6, with health unchanged at 0.5. The fourth boss is expected at 10
        // = 2 × 5, so a boss past the end of the three-entry list uses its last entry.
        var bossLevels = Enumerable.Range(0, 40).Where(i => GameData.Instance.isBossLevel(i)).ToList();
        GameData.Instance.setSessionDataForLevel(bossLevels[1], campaign.GetFirstMission());
        Assert.Equal(6f, difficulty.GetDamageCurveMultiplier());
        Assert.Equal(0.5f, difficulty.GetHealthCurveMultiplier());
        GameData.Instance.setSessionDataForLevel(bossLevels[3], campaign.GetFirstMission());
        Assert.Equal(10f, difficulty.GetDamageCurveMultiplier());
    }

    [Fact]
    public void DifficultyRisesLogarithmicallyWithTheMissionNumber()
    {
        GameRun.Start();
        var difficulty = Object.FindObjectOfType<DifficultyManager>();
        Assert.Equal(0f, difficulty.getDifficultyCurveValue(1), 4);
        float lambda5 = Mathf.Log(25f, 1.8f) - Mathf.Log(21f, 1.8f);
        // The value for mission 5 uses a difference of base-1.8 logarithms scaled by 0.75, checked
        // to four decimals; mission 1 gives 0 and the curve must keep rising from 10 to 20.
        Assert.Equal(lambda5 * 0.75f, difficulty.getDifficultyCurveValue(5), 4);
        Assert.True(difficulty.getDifficultyCurveValue(20) > difficulty.getDifficultyCurveValue(10));

        // diffChart with two arguments adds a DifficultyDebugDisplay to the manager's object, and
        // diffChartOff removes it.
        GameRun.Type("diffChart 5 2");
        Assert.NotNull(difficulty.GetComponent<DifficultyDebugDisplay>());
        GameRun.Type("diffChartOff");
        Assert.Null(difficulty.GetComponent<DifficultyDebugDisplay>());
    }

    [Fact]
    public void AnalyticsEventsAndChangedUserAttributesAreQueuedAndSentByTheConsole()
    {
        GameRun.Start();
        var sdk = SwrveComponent.Instance.SDK;
        // Flushing first empties the queue, so the later checks see only events from this test.
        GameRun.Type("sendSwrveEvents");
        Assert.Empty(sdk.QueuedEvents);

        SWRVE.SendEvent("menu.test", new SWRVE.EventBuilder().AddParam("level", 3).AddParam("ok", true));
        foreach (string name in new[] { "A", "A", "B" })
        {
            // An attribute is sent only when its value changes, so A, A, B is expected to queue
            // user events for A and B alone.
            SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("playerName", name);
            SWRVE.SendUserAttributes();
        }
        var queued = sdk.QueuedEvents.ToList();
        var named = queued.Single(e => e.Name == "menu.test");
        // Parameter values are stored as strings, so 3 becomes "3" and true becomes "true".
        Assert.Equal("3", named.Payload["level"]);
        Assert.Equal("true", named.Payload["ok"]);
        Assert.Equal(new[] { "A", "B" }, queued.Where(e => e.Type == "user").Select(e => e.Payload["playerName"]));

        // The console send empties the queue and moves its events to the sent list.
        GameRun.Type("sendSwrveEvents");
        Assert.Empty(sdk.QueuedEvents);
        Assert.Contains(sdk.SentEvents, e => e.Name == "menu.test");
    }

    [Fact]
    public void AppsFlyerStartsOnceTracksLaunchAndPurchasesAndReadsConversionData()
    {
        GameRun.Start();
        var appsFlyer = new GameObject("AppsFlyerIntegration").AddComponent<SelroVex.AppsFlyerIntegration>();
        // Ninety frames are stepped before the SDK is expected to report itself initialised.
        EngineLoop.RunFrames(90);
        Assert.True(AppsFlyer.IsInitialized);

        GameRun.Type("appsflyerpurchase");
        var purchase = AppsFlyer.TrackedEvents.Last();
        Assert.Equal("af_purchase", purchase.Name);
        Assert.Equal("1.99", purchase.Values["af_revenue"]);
        // The console purchase records revenue 1.99; a direct purchase of 1.999 is formatted to
        // two decimals, giving "2.00".
        SelroVex.AppsFlyerIntegration.TrackPurchase("id", "gems", 1.999m, "usd");
        Assert.Equal("2.00", AppsFlyer.TrackedEvents.Last().Values["af_revenue"]);

        // Non-organic data with agency a and campaign c gives referrer a.c. An is_fb flag of true
        // gives fb instead, and an Error status falls back to Organic.
        appsFlyer.didReceiveConversionData("{\"af_status\":\"Non-organic\",\"agency\":\"a\",\"campaign\":\"c\"}");
        Assert.Equal("a.c", SelroVex.AppsFlyerIntegration.conversionData.referrer_id);
        appsFlyer.didReceiveConversionData("{\"af_status\":\"Non-organic\",\"is_fb\":\"true\"}");
        Assert.Equal("fb", SelroVex.AppsFlyerIntegration.conversionData.referrer_id);
        appsFlyer.didReceiveConversionData("{\"af_status\":\"Error\"}");
        Assert.Equal("Organic", SelroVex.AppsFlyerIntegration.conversionData.referrer_id);
    }

    [Fact]
    public void ReportIssueWithoutAReportAddressOffersTheRecordToCopyAndOkRestoresThePopup()
    {
        GameRun.Start();
        var popup = Job29_MenusAndTransitionsTests.Popup<PopupHandler>();
        var reporting = popup.GetComponent<ErrorReporting>();
        bool ok = false;
        popup.ShowPopup("Error", "Something failed", "ErrorPopup", "OK", null, "REPORT", null, false, true, false, () => ok = true);

        // With no report address, ReportIssue turns the popup into a copy-the-record view with a
        // COPY TO CLIPBOARD button and a CLOSE button.
        reporting.ReportIssue("E42", "details");
        Assert.Equal("COPY TO CLIPBOARD", popup.AdditionalButtonText.text);
        Assert.Equal("PLEASE COPY THIS RECORD AND SEND IT TO US", popup.PopupText.text);
        Assert.Equal("CLOSE", popup.OkButtonText.text);

        // With auto-close off, the first OK only restores the earlier popup (OK label, message in
        // capitals, additional button hidden) without running the callback; the second OK runs it.
        popup.AutoCloseOnButtonClick = false;
        popup.OnOkClick();
        Assert.Equal("OK", popup.OkButtonText.text);
        Assert.Equal("SOMETHING FAILED", popup.PopupText.text);
        Assert.False(popup.AdditionalButton.gameObject.activeSelf);
        Assert.False(ok);
        popup.OnOkClick();
        Assert.True(ok);
    }
}
