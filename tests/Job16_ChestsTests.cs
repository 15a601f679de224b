/*
 * Builds the shop's free-chest slots, the chest opening panel and the galaxy map's campaign chest
 * panel from plain GameObjects inside EngineLoop.Batch. It then drives clicks on a real game run
 * and checks what GameData records. FreeChests wires two slots to one handler and one opening
 * panel, and calls InitFreeChests after a frame, before it activates the slots. The tests read
 * tokens, coins and chest counters before a click and compare them after, so reward amounts come
 * from ChestsConfig rather than fixed numbers. EarnStars fakes campaign progress by marking every
 * star of the first planets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 16: chests — free chest slots and timers, opening a chest, its card and coin rewards.</summary>
public class Job16_ChestsTests
{
    /// <summary>The shop's free chest slots and the chest opening panel, as the menu holds them.</summary>
    static FreeChestsHandler FreeChests(out ChestOpeningPanelHandler panel)
    {
        FreeChestsHandler handler = null;
        ChestOpeningPanelHandler opening = null;
        EngineLoop.Batch(() =>
        {
            new GameObject("PushNotificationsManager", typeof(PushNotificationsManager));
            new GameObject("ShopManager", typeof(ShopManager));
            var chests = new GameObject("ChestsConfig", typeof(ChestsConfig)).GetComponent<ChestsConfig>();

            opening = OpeningPanel();

            var bar = JdPanel.Wire(new GameObject("MenuNavigationBar", typeof(MenuNavigationBar)).GetComponent<MenuNavigationBar>());
            bar.NavigationButtons.Add(JdPanel.Wire(new GameObject("ShopButton", typeof(NavigationButton)).GetComponent<NavigationButton>()));
            handler = new GameObject("FreeChests", typeof(FreeChestsHandler)).GetComponent<FreeChestsHandler>();
            handler.menuNavigationBar = bar;
            JdPanel.Wire(handler);
            // Two slots match the two free chests a new player's profile holds.
            handler.FreeChests = new FreeChest[2];
            for (int i = 0; i < 2; i++)
            {
                var slot = new GameObject("FreeChest" + i);
                // Each slot starts inactive so it does not start up before InitFreeChests has run
                // on the handler.
                slot.SetActive(false);
                slot.transform.SetParent(handler.transform);
                var chest = slot.AddComponent<FreeChest>();
                chest.SlotIndex = i;
                chest.FreeChestsHandler = handler;
                chest.ChestOpeningPanel = opening;
                // Every slot shares the FreeChest config from the one ChestsConfig object made in
                // this batch.
                chest.ChestConfig = chests.GetChest("FreeChest");
                JdPanel.Wire(chest);
                handler.FreeChests[i] = chest;
            }
        });
        // One frame lets the batch's objects start up before InitFreeChests reads them. The slots
        // are only activated after that call.
        EngineLoop.RunFrames(1);
        handler.InitFreeChests();
        foreach (var chest in handler.FreeChests) chest.gameObject.SetActive(true);
        panel = opening;
        return handler;
    }

    /// <summary>The menu's chest opening panel, hidden until a chest is opened.</summary>
    internal static ChestOpeningPanelHandler OpeningPanel()
    {
        // The panel object is deactivated before the handler is added, so the handler's enable
        // code runs only when a chest opens the panel.
        var panelGo = new GameObject("ChestOpeningPanel");
        panelGo.SetActive(false);
        var opening = panelGo.AddComponent<ChestOpeningPanelHandler>();
        opening.SkillCardPrefab = JdPanel.Prefab<SkillCardHandler>("SkillCard");
        return JdPanel.Wire(opening);
    }

    [Fact]
    public void OpeningTheFreeChestGivesCardsAndCoinsAndStartsTheNextTimer()
    {
        GameRun.Start(GameRun.NewProfileFolder()); // the loading screen's robot grants the day's allowance
        var handler = FreeChests(out var panel);
        var slots = GameData.Instance.GetFreeChests();
        Assert.Equal(2, slots.Count);
        Assert.True(slots[0].GetRemainingTime() <= 0 && slots[1].GetRemainingTime() <= 0); // a new player's two chests are ready
        // Opening a chest replaces it with a newly made one, so this counter should rise by
        // exactly one.
        int created = GameData.Instance.GetTotalFreeChests();
        var skills = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();
        // Tokens are summed across all skills, so the check holds whichever skills the chest's
        // cards go to.
        int tokens = skills.Sum(s => GameData.Instance.getTokenCount(s.Id));
        int coins = GameData.Instance.getCoins();
        var first = slots[0];

        // Clicking the ready slot opens the panel and grants the card tokens at once. Coins arrive
        // only after Continue.
        handler.FreeChests[0].OnClick();
        EngineLoop.RunFrames(2);

        Assert.True(panel.gameObject.activeSelf);
        var chest = ChestsConfig.Instance.GetChest("FreeChest");
        Assert.Equal(tokens + chest.TotalTokenAmount, skills.Sum(s => GameData.Instance.getTokenCount(s.Id)));
        Assert.True(GameData.Instance.getTokenCount(GameData.Instance.getSkills().PassiveIncreasedHealth.Id) >= 1); // the tutorial chest's card
        Assert.Equal(created + 1, GameData.Instance.GetTotalFreeChests());
        // Slot 0 now holds a different, unopened chest object in place of the one just opened.
        Assert.NotSame(first, GameData.Instance.GetFreeChests()[0]);
        Assert.False(GameData.Instance.GetFreeChests()[0].isOpened);

        // The sequence is tap, then 120 frames for the reveal, then Continue, which closes the
        // panel and pays the chest's coins.
        panel.TapToOpenClicked();
        EngineLoop.RunFrames(30 * 4);
        panel.OnContinueClicked();
        EngineLoop.RunFrames(2);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(coins + chest.CoinsAmount, GameData.Instance.getCoins());

        // The second slot asks for a video (remote setting); the next chest replacing an opened one
        // waits the next interval (5 minutes by default).
        try
        {
            // Fill is cleared in finally, so a failing click cannot leave it set for later tests.
            AdsStandIn.Fill = true;
            handler.FreeChests[1].OnClick();
            EngineLoop.RunFrames(2);
        }
        finally { AdsStandIn.Fill = false; }
        // The allowance of free chest openings is read straight from PlayerPrefs, where it is
        // kept.
        Assert.Equal(19, PlayerPrefs.GetInt("FreeChestCount", 0));
        Assert.InRange(GameData.Instance.GetFreeChests()[1].GetRemainingTime(), 4 * 60, 5 * 60);
    }

    [Fact]
    public void AfterTheTutorialBothFreeChestSlotsShowAndAskForAVideo()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        // skiptut marks the tutorial done, after which both slots show and carry the video icon.
        GameRun.Type("skiptut");
        var handler = FreeChests(out _);
        Assert.All(handler.FreeChests, chest => Assert.True(chest.gameObject.activeSelf && chest.WatchAdIcon.gameObject.activeSelf));
    }

    [Fact]
    public void ChestRewardsScaleWithThePlayerLevelAndNoAllowanceOpensNothing()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        // Zeroing the stored allowance is what makes the click below open nothing.
        PlayerPrefs.SetInt("FreeChestCount", 0);
        var handler = FreeChests(out var panel);
        var chest = ChestsConfig.Instance.GetChest("FreeChest");
        // For a new player the chest gives 50 coins and shows 2 cards. The same config later
        // reports 150 coins and 8 tokens at level 5, so its amounts are read from the player level
        // on each call.
        Assert.Equal(50, chest.CoinsAmount);
        Assert.Equal(2, chest.DisplayedCardsAmount);

        handler.FreeChests[0].OnClick();
        EngineLoop.RunFrames(2);
        Assert.False(panel.gameObject.activeSelf);
        // With nothing opened, the slot's chest is still ready.
        Assert.True(GameData.Instance.GetFreeChests()[0].GetRemainingTime() <= 0);

        while (GameData.Instance.getPlayerLevel() < 5) GameData.Instance.addXp(1000);
        Assert.Equal(150, chest.CoinsAmount);
        Assert.Equal(8, chest.TotalTokenAmount);
    }

    /// <summary>The galaxy map's campaign chest panel, hidden, with its hint and a preview for each campaign chest.</summary>
    static ChapterChestRewardUIHandler CampaignChestPanel()
    {
        ChapterChestRewardUIHandler panel = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("ChapterChestReward");
            go.SetActive(false);
            panel = go.AddComponent<ChapterChestRewardUIHandler>();
            panel.ChestOpeningPanelHandler = OpeningPanel();
            panel.ChestContentsHint = new GameObject("ChestContentsHint");
            panel.ChestContentsHint.transform.SetParent(go.transform);
            panel.ChestContentsHint.SetActive(false);
            // DisableInsteadOfDestroy keeps the hint object alive, so after its delay it hides and
            // can show again on a later claim.
            panel.ChestWaitAndDestroy = panel.ChestContentsHint.AddComponent<WaitAndDestroy>();
            panel.ChestWaitAndDestroy.DisableInsteadOfDestroy = true;
            // The preview names match chest config names. The panel activates only the preview
            // whose name is the offered chest's.
            panel.ChestsPreviews = new List<GameObject> { new GameObject("StarsChest"), new GameObject("BigStarsChest") };
            JdPanel.Wire(panel);
        });
        return panel;
    }

    /// <summary>The first planets won with all three stars each.</summary>
    static void EarnStars(int planets)
    {
        // Marks the planets completed and then all three stars of each, so the total is 3 per
        // planet: for example, 3 planets give 9.
        GameData.Instance.setCompletedLevels(planets);
        for (int planet = 0; planet < planets; planet++)
            for (int star = 0; star < 3; star++) GameData.Instance.setMissionStar(planet, star);
    }

    [Fact]
    public void TheCampaignChestShowsTheStarsMissingOpensAtItsThresholdAndThenAsksForTheNext()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        GameRun.Type("skiptut");
        var campaign = GameData.Instance.getCampaign();
        // Thresholds must rise strictly, and each reward must be the object ChestsConfig returns
        // by that name. The Same checks later rely on this.
        Assert.True(campaign.ChestRewards.Count >= 2);
        Assert.All(campaign.ChestRewards.Skip(1).Zip(campaign.ChestRewards), p => Assert.True(p.First.StarsAmount > p.Second.StarsAmount));
        Assert.All(campaign.ChestRewards, c => Assert.Same(ChestsConfig.Instance.GetChest(c.ChestReward.name), c.ChestReward));
        var first = campaign.ChestRewards[0];
        var second = campaign.ChestRewards[1];
        var panel = CampaignChestPanel();
        EarnStars(3);
        int stars = GameData.Instance.getStarsCount();
        Assert.Equal(9, stars);
        Assert.True(stars < first.StarsAmount);

        panel.gameObject.SetActive(true);
        // The panel's coin and card figures are expected to match the first entry of the chest's
        // scaling table.
        var shown = first.ChestReward.RewardsScalling[0];
        Assert.Equal(stars + "/" + first.StarsAmount, panel.StarsAmountText.text);
        Assert.Equal("You need " + (first.StarsAmount - stars), panel.StarsMissingText.text);
        Assert.Equal(shown.CoinsAmount.ToString(), panel.CoinsAmountText.text);
        Assert.Equal(shown.TotalTokenAmount.ToString(), panel.CardsAmountText.text);
        Assert.False(panel.ClaimNotification.activeSelf);
        Assert.Equal(new[] { first.ChestReward.name }, panel.ChestsPreviews.Where(p => p.activeSelf).Select(p => p.name));
        panel.ClaimButtonClicked(); // too few stars: the hint shows what the chest holds, for a while
        Assert.True(panel.ChestContentsHint.activeSelf);
        Assert.False(panel.ChestOpeningPanelHandler.gameObject.activeSelf);
        // After these frames, WaitAndDestroy has disabled the hint rather than destroying it.
        EngineLoop.RunFrames(45);
        Assert.False(panel.ChestContentsHint.activeSelf);

        // Adds planets one at a time until the star total reaches the first threshold, for example
        // 4 planets give 12 stars.
        for (int planets = 4; GameData.Instance.getStarsCount() < first.StarsAmount; planets++) EarnStars(planets);
        stars = GameData.Instance.getStarsCount();
        panel.gameObject.SetActive(false); // back to the galaxy map
        panel.gameObject.SetActive(true);
        // Reopening refreshes the panel: the claim notice shows and the star count text hides.
        Assert.True(panel.ClaimNotification.activeSelf);
        Assert.False(panel.StarsAmountText.gameObject.activeSelf);
        var skills = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();
        int tokens = skills.Sum(s => GameData.Instance.getTokenCount(s.Id));
        int coins = GameData.Instance.getCoins();

        panel.ClaimButtonClicked();
        var opening = panel.ChestOpeningPanelHandler;
        Assert.True(opening.gameObject.activeSelf);
        // The opening panel is handed exactly one config, the first campaign chest.
        Assert.Same(first.ChestReward, opening.ChestsConfigs.Single());
        Assert.Equal(tokens + first.ChestReward.TotalTokenAmount, skills.Sum(s => GameData.Instance.getTokenCount(s.Id)));
        // Claiming raises the stored claimed count, which selects the next threshold shown after
        // Continue.
        Assert.Equal(1, GameData.Instance.GetClaimedCampaignChestsAmount());
        opening.TapToOpenClicked();
        EngineLoop.RunFrames(30 * 4);
        Assert.True(opening.ContinueButton.activeSelf);
        Assert.Equal("x " + first.ChestReward.CoinsAmount, opening.CurrencyText.text);
        opening.OnContinueClicked();
        Assert.False(opening.gameObject.activeSelf);
        Assert.Equal(coins + first.ChestReward.CoinsAmount, GameData.Instance.getCoins());
        Assert.Equal(stars + "/" + second.StarsAmount, panel.StarsAmountText.text); // the next chest's threshold
        Assert.Equal("You need " + (second.StarsAmount - stars), panel.StarsMissingText.text);
        Assert.False(panel.ClaimNotification.activeSelf);
        Assert.True(panel.StarsAmountText.gameObject.activeSelf);

        // past the last chest the threshold grows by the gap between the last two, and the last chest is offered again
        var last = campaign.ChestRewards[^1];
        int gap = last.StarsAmount - campaign.ChestRewards[^2].StarsAmount;
        // Setting the claims two past the last chest's index makes the threshold the last one plus
        // twice the gap. For example, thresholds of 30 and 45 give a gap of 15 and a target of 75.
        GameData.Instance.SetClaimedCampaignChestsAmount(campaign.ChestRewards.Count + 1);
        // UpdateReward is called directly because the panel is not reopened here.
        panel.UpdateReward();
        Assert.Equal(stars + "/" + (last.StarsAmount + 2 * gap), panel.StarsAmountText.text);
        Assert.Equal(new[] { last.ChestReward.name }, panel.ChestsPreviews.Where(p => p.activeSelf).Select(p => p.name));
    }
}
