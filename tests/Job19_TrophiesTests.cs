using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 19: trophies — progress from the game's own events, completion, claiming, tier locks.</summary>
public class Job19_TrophiesTests
{
    [Fact]
    public void CollectingCoinsCompletesTheTrophyWhichIsThenClaimed()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var trophy = GameData.Instance.getTrophies().CollectCoins();
        var completed = new List<string>();
        System.Action<Trophy> onCompleted = t => completed.Add(t.Id);
        TrophiesManager.TrophyCompleted += onCompleted;
        try
        {
            GameData.Instance.addCoins(600, "Test");
            Assert.Equal(600, TrophiesManager.GetPlayerTrophyProgress(trophy));
            Assert.False(trophy.IsReadyToClaim());

            GameData.Instance.addCoins(600, "Test");
        }
        finally { TrophiesManager.TrophyCompleted -= onCompleted; }

        Assert.Equal(1000, TrophiesManager.GetPlayerTrophyProgress(trophy));
        Assert.Equal(new[] { "COLLECT_COINS" }, completed);
        Assert.True(trophy.IsReadyToClaim());
        Assert.Contains("COLLECT_COINS", GameData.Instance.GetTrophiesNotificationsQueue());
        Assert.False(trophy.IsFinished());

        int finished = GameData.Instance.FinishedTrophiesAmount[trophy.Tier];
        TrophiesManager.ClaimTrophy(trophy);
        Assert.True(trophy.IsFinished());
        Assert.Equal(finished + 1, GameData.Instance.FinishedTrophiesAmount[trophy.Tier]);
    }

    [Fact]
    public void LockedTrophyAndOtherItemsGainNoProgressUntilItsTierUnlocks()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var coins = GameData.Instance.getTrophies().CollectCoins();
        var gems = GameData.Instance.getTrophies().TrophiesDictionary["COLLECT_GEMS"];

        GameData.Instance.addGems(300, "Test"); // gems trophy locked, coins trophy's condition is COINS
        Assert.True(gems.IsLocked());
        Assert.Equal(0, TrophiesManager.GetPlayerTrophyProgress(gems));
        Assert.Equal(0, TrophiesManager.GetPlayerTrophyProgress(coins));

        GameData.Instance.addCoins(1000, "Test");
        TrophiesManager.ClaimTrophy(coins);
        Assert.False(gems.IsLocked());
        GameData.Instance.addGems(300, "Test");
        Assert.Equal(300, TrophiesManager.GetPlayerTrophyProgress(gems));
        Assert.Equal(1000, TrophiesManager.GetPlayerTrophyProgress(coins));
    }

    static TrophyTileHandler Tile(Trophy trophy)
    {
        TrophyTileHandler tile = null;
        EngineLoop.Batch(() =>
        {
            tile = JdPanel.Wire(new GameObject("TrophyTile", typeof(TrophyTileHandler)).GetComponent<TrophyTileHandler>());
            tile.ActiveColors = new List<Color> { Color.white, Color.white, Color.white };
            tile.InactiveColors = new List<Color> { Color.gray, Color.gray, Color.gray };
        });
        tile.setTrophy(trophy);
        return tile;
    }

    [Fact]
    public void TrophyTilesShowProgressClaimAndLockAndClaimFromTheTile()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var coins = Tile(GameData.Instance.getTrophies().CollectCoins());
        var gems = Tile(GameData.Instance.getTrophies().TrophiesDictionary["COLLECT_GEMS"]);
        GameData.Instance.addCoins(400, "Test");
        coins.Refresh(); // as the trophy room does when it opens
        Assert.Equal("400/1000", coins.ProgressText.text);
        Assert.True(coins.ProgressParent.activeSelf);
        Assert.True(gems.LockedIcon.gameObject.activeSelf);

        GameData.Instance.addCoins(600, "Test"); // completion refreshes the tile
        Assert.True(coins.ClaimParent.activeSelf);
        Assert.False(coins.ProgressParent.activeSelf);

        coins.ClaimButtonPressed();
        gems.Refresh();
        Assert.True(coins.FinishParent.activeSelf);
        Assert.False(coins.ClaimParent.activeSelf);
        Assert.False(gems.LockedIcon.gameObject.activeSelf);
    }

    [Fact]
    public void ClaimingInTheTrophyRoomFinishesTheTrophyAndShowsItsCards()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var trophies = GameData.Instance.getTrophies();
        var coins = trophies.CollectCoins();
        TrophyRoomPanelHandler room = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("TrophyRoom");
            go.SetActive(false);
            go.AddComponent<DisableWhenInvisibleOnScroll>();
            room = go.AddComponent<TrophyRoomPanelHandler>();
            var template = JdPanel.Prefab<TrophyTileHandler>("TrophyTile").GetComponent<TrophyTileHandler>();
            template.ActiveColors = new List<Color> { Color.white, Color.white, Color.white };
            template.InactiveColors = new List<Color> { Color.gray, Color.gray, Color.gray };
            template.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
            room.TrophyTileTemplate = template;
            room.scrollTo = new GameObject("Scroll", typeof(ScrollRect), typeof(ScrollToObjectHandler)).GetComponent<ScrollToObjectHandler>();
            var reward = new GameObject("TrophyReward");
            reward.SetActive(false);
            room.trophyRewardPanel = reward.AddComponent<AchievementRewardPanel>();
            var cards = new GameObject("Cards");
            cards.SetActive(false);
            room.trophyRewardPanel.cardsGivingPanel = cards.AddComponent<CardsGivingPanelHandler>();
            room.trophyRewardPanel.cardsGivingPanel.SkillCardPrefab = JdPanel.Prefab<SkillCardHandler>("SkillCard");
            JdPanel.Wire(room.trophyRewardPanel.cardsGivingPanel);
            JdPanel.Wire(room.trophyRewardPanel);
            room.TrophyTilesParent = new GameObject("Tiles", typeof(RectTransform)).transform;
            room.TrophyTilesParent.SetParent(go.transform);
            JdPanel.Wire(room);
            room.scrollTo.GetComponent<ScrollRect>().content = room.TrophyTilesParent.GetComponent<RectTransform>();
            for (int i = 0; i < 3; i++)
                room.navigationBar.NavigationButtons.Add(JdPanel.Wire(new GameObject("Tier" + i, typeof(NavigationButton)).GetComponent<NavigationButton>()));
            room.DisplayedTrophies = new List<Trophy> { trophies.ChangePlayerName, coins, trophies.TrophiesDictionary["COLLECT_GEMS"], trophies.TrophiesDictionary["TROPHY_BUY_CARDS_GOLD"] };
            JdPanel.Wire(go.GetComponent<DisableWhenInvisibleOnScroll>()).Viewport.sizeDelta = new Vector2(5000, 1000);
        });
        room.gameObject.SetActive(true);
        EngineLoop.RunFrames(2);
        GameData.Instance.addCoins(1000, "Test");
        var tile = room.TrophyTilesParent.GetComponentsInChildren<TrophyTileHandler>(true).Single(t => t.Trophy == coins);
        Assert.True(tile.ClaimParent.activeSelf);
        Assert.Equal(400, room.TrophyTilesParent.GetComponent<RectTransform>().sizeDelta.x); // four tiles: two columns of 200

        tile.ClaimButtonPressed();
        EngineLoop.RunFrames(2);
        Assert.True(coins.IsFinished());
        Assert.True(tile.FinishParent.activeSelf);
        Assert.True(room.trophyRewardPanel.cardsGivingPanel.gameObject.activeSelf);
    }
}

static class Job19Trophies
{
    public static Trophy CollectCoins(this PioneerTrophies trophies) => trophies.TrophiesDictionary["COLLECT_COINS"];
}
