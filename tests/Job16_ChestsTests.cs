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

            var panelGo = new GameObject("ChestOpeningPanel");
            panelGo.SetActive(false);
            opening = panelGo.AddComponent<ChestOpeningPanelHandler>();
            opening.SkillCardPrefab = JdPanel.Prefab<SkillCardHandler>("SkillCard");
            JdPanel.Wire(opening);

            var bar = JdPanel.Wire(new GameObject("MenuNavigationBar", typeof(MenuNavigationBar)).GetComponent<MenuNavigationBar>());
            bar.NavigationButtons.Add(JdPanel.Wire(new GameObject("ShopButton", typeof(NavigationButton)).GetComponent<NavigationButton>()));
            handler = new GameObject("FreeChests", typeof(FreeChestsHandler)).GetComponent<FreeChestsHandler>();
            handler.menuNavigationBar = bar;
            JdPanel.Wire(handler);
            handler.FreeChests = new FreeChest[2];
            for (int i = 0; i < 2; i++)
            {
                var slot = new GameObject("FreeChest" + i);
                slot.SetActive(false);
                slot.transform.SetParent(handler.transform);
                var chest = slot.AddComponent<FreeChest>();
                chest.SlotIndex = i;
                chest.FreeChestsHandler = handler;
                chest.ChestOpeningPanel = opening;
                chest.ChestConfig = chests.GetChest("FreeChest");
                JdPanel.Wire(chest);
                handler.FreeChests[i] = chest;
            }
        });
        EngineLoop.RunFrames(1);
        handler.InitFreeChests();
        foreach (var chest in handler.FreeChests) chest.gameObject.SetActive(true);
        panel = opening;
        return handler;
    }

    [Fact]
    public void OpeningTheFreeChestGivesCardsAndCoinsAndStartsTheNextTimer()
    {
        GameRun.Start(GameRun.NewProfileFolder()); // the loading screen's robot grants the day's allowance
        var handler = FreeChests(out var panel);
        var slots = GameData.Instance.GetFreeChests();
        Assert.Equal(2, slots.Count);
        Assert.True(slots[0].GetRemainingTime() <= 0 && slots[1].GetRemainingTime() <= 0); // a new player's two chests are ready
        int created = GameData.Instance.GetTotalFreeChests();
        var skills = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();
        int tokens = skills.Sum(s => GameData.Instance.getTokenCount(s.Id));
        int coins = GameData.Instance.getCoins();
        var first = slots[0];

        handler.FreeChests[0].OnClick();
        EngineLoop.RunFrames(2);

        Assert.True(panel.gameObject.activeSelf);
        var chest = ChestsConfig.Instance.GetChest("FreeChest");
        Assert.Equal(tokens + chest.TotalTokenAmount, skills.Sum(s => GameData.Instance.getTokenCount(s.Id)));
        Assert.True(GameData.Instance.getTokenCount(GameData.Instance.getSkills().PassiveIncreasedHealth.Id) >= 1); // the tutorial chest's card
        Assert.Equal(created + 1, GameData.Instance.GetTotalFreeChests());
        Assert.NotSame(first, GameData.Instance.GetFreeChests()[0]);
        Assert.False(GameData.Instance.GetFreeChests()[0].isOpened);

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
            AdsStandIn.Fill = true;
            handler.FreeChests[1].OnClick();
            EngineLoop.RunFrames(2);
        }
        finally { AdsStandIn.Fill = false; }
        Assert.Equal(19, PlayerPrefs.GetInt("FreeChestCount", 0));
        Assert.InRange(GameData.Instance.GetFreeChests()[1].GetRemainingTime(), 4 * 60, 5 * 60);
    }

    [Fact]
    public void AfterTheTutorialBothFreeChestSlotsShowAndAskForAVideo()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        GameRun.Type("skiptut");
        var handler = FreeChests(out _);
        Assert.All(handler.FreeChests, chest => Assert.True(chest.gameObject.activeSelf && chest.WatchAdIcon.gameObject.activeSelf));
    }

    [Fact]
    public void ChestRewardsScaleWithThePlayerLevelAndNoAllowanceOpensNothing()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        PlayerPrefs.SetInt("FreeChestCount", 0);
        var handler = FreeChests(out var panel);
        var chest = ChestsConfig.Instance.GetChest("FreeChest");
        Assert.Equal(50, chest.CoinsAmount);
        Assert.Equal(2, chest.DisplayedCardsAmount);

        handler.FreeChests[0].OnClick();
        EngineLoop.RunFrames(2);
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(GameData.Instance.GetFreeChests()[0].GetRemainingTime() <= 0);

        while (GameData.Instance.getPlayerLevel() < 5) GameData.Instance.addXp(1000);
        Assert.Equal(150, chest.CoinsAmount);
        Assert.Equal(8, chest.TotalTokenAmount);
    }
}
