/*
 * Checks trophy progress, completion and claiming, driven either by direct GameData calls
 * (addCoins, addGems) or by whole play sequences borrowed from other job test classes, and read
 * back through TrophiesManager.GetPlayerTrophyProgress and the Trophy state checks. Progress
 * reaches a trophy only while its tier is unlocked and stops at the target. Completion raises the
 * static TrophyCompleted event and queues a notification, and claiming marks the trophy finished
 * and counts it for its tier. Helpers build a single tile or a whole trophy room in code inside
 * EngineLoop.Batch, wired by JdPanel.Wire, so that claims can also be made from the UI. The last
 * test checks the shipped PioneerTrophies config itself.
 */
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
        // COLLECT_COINS has a target of 1000, as the progress text 400/1000 in a later test shows.
        var trophy = GameData.Instance.getTrophies().CollectCoins();
        var completed = new List<string>();
        // Kept in a variable so that the very same delegate is removed in finally; the event is
        // static, and a leftover handler would keep collecting completions from later tests.
        System.Action<Trophy> onCompleted = t => completed.Add(t.Id);
        TrophiesManager.TrophyCompleted += onCompleted;
        try
        {
            GameData.Instance.addCoins(600, "Test");
            Assert.Equal(600, TrophiesManager.GetPlayerTrophyProgress(trophy));
            Assert.False(trophy.IsReadyToClaim());

            // This brings the coins added to 1200, yet progress is held at the target of 1000
            // below.
            GameData.Instance.addCoins(600, "Test");
        }
        finally { TrophiesManager.TrophyCompleted -= onCompleted; }

        Assert.Equal(1000, TrophiesManager.GetPlayerTrophyProgress(trophy));
        Assert.Equal(new[] { "COLLECT_COINS" }, completed);
        Assert.True(trophy.IsReadyToClaim());
        Assert.Contains("COLLECT_COINS", GameData.Instance.GetTrophiesNotificationsQueue());
        // Completion only makes the trophy ready to claim; it counts as finished only after
        // ClaimTrophy.
        Assert.False(trophy.IsFinished());

        // Read before claiming; the claim must raise this tier's finished count by exactly one.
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
        // Claiming the coins trophy is what unlocks the gems trophy's tier in this fresh profile.
        TrophiesManager.ClaimTrophy(coins);
        Assert.False(gems.IsLocked());
        GameData.Instance.addGems(300, "Test");
        // Only gems added after the unlock count: 300, not the 600 added in all.
        Assert.Equal(300, TrophiesManager.GetPlayerTrophyProgress(gems));
        Assert.Equal(1000, TrophiesManager.GetPlayerTrophyProgress(coins));
    }

    /// <summary>A save holding progress of a trophy that the config no longer has still starts, with its other progress.</summary>
    [Fact]
    public void SavedProgressOfATrophyNoLongerConfiguredDoesNotStopTheStart()
    {
        string folder = GameRun.NewProfileFolder();
        GameRun.Start(folder);
        // Injects saved progress under an id that the loaded config does not define.
        GameData.Instance.GetTrophiesData()["RETIRED_TROPHY"] = new SavedTrophyData { Progress = 1 };
        GameData.Instance.addCoins(600, "Test");
        GameData.Instance.savePlayerData();
        EngineLoop.Frame();
        // Session count at the first start; the restart must raise it by exactly one.
        int sessions = GameData.Instance.getSessionCount();

        GameRun.Start(folder);
        // A raised session count and an existing difficulty manager show that startup ran through
        // after loading the unknown entry, and the coin progress saved alongside it survives.
        Assert.Equal(sessions + 1, GameData.Instance.getSessionCount());
        Assert.NotNull(GameData.Instance.GetDifficultyManager());
        Assert.Equal(600, TrophiesManager.GetPlayerTrophyProgress(GameData.Instance.getTrophies().CollectCoins()));
    }

    /// <summary>
    /// Builds a wired tile with three active and three inactive colours inside one batch, then
    /// assigns the trophy once the batch has returned.
    /// </summary>
    static TrophyTileHandler Tile(Trophy trophy)
    {
        TrophyTileHandler tile = null;
        EngineLoop.Batch(() =>
        {
            tile = JdPanel.Wire(new GameObject("TrophyTile", typeof(TrophyTileHandler)).GetComponent<TrophyTileHandler>());
            tile.ActiveColors = new List<Color> { Color.white, Color.white, Color.white };
            tile.InactiveColors = new List<Color> { Color.gray, Color.gray, Color.gray };
        });
        // setTrophy fills the tile from the trophy's current state; later changes reach it through
        // Refresh or a completion, as the next test shows.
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

        // The gems tile is refreshed by hand before its lock icon is checked.
        coins.ClaimButtonPressed();
        gems.Refresh();
        Assert.True(coins.FinishParent.activeSelf);
        Assert.False(coins.ClaimParent.activeSelf);
        Assert.False(gems.LockedIcon.gameObject.activeSelf);
    }

    /// <summary>The menu's trophy room, hidden, with its tiles, tier buttons and reward panels, showing displayed.</summary>
    static TrophyRoomPanelHandler TrophyRoom(List<Trophy> displayed)
    {
        TrophyRoomPanelHandler room = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("TrophyRoom");
            // The room starts inactive so that none of its components run until the test sets
            // DisplayedTrophies and calls SetActive(true); Unity runs Awake and OnEnable only once
            // an object is active.
            go.SetActive(false);
            go.AddComponent<DisableWhenInvisibleOnScroll>();
            room = go.AddComponent<TrophyRoomPanelHandler>();
            var template = JdPanel.Prefab<TrophyTileHandler>("TrophyTile").GetComponent<TrophyTileHandler>();
            template.ActiveColors = new List<Color> { Color.white, Color.white, Color.white };
            template.InactiveColors = new List<Color> { Color.gray, Color.gray, Color.gray };
            // Tiles are 200 by 200, the unit in which the 400-wide tile parent is checked later.
            template.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
            room.TrophyTileTemplate = template;
            room.scrollTo = new GameObject("Scroll", typeof(ScrollRect), typeof(ScrollToObjectHandler)).GetComponent<ScrollToObjectHandler>();
            var reward = new GameObject("TrophyReward");
            // The reward and card panels start hidden, so a later activeSelf check shows that
            // claiming opened them.
            reward.SetActive(false);
            room.trophyRewardPanel = reward.AddComponent<AchievementRewardPanel>();
            room.trophyRewardPanel.rewardPanel = Job04_XpAndRankTests.RewardPanel();
            room.trophyRewardPanel.rewardPanel.Rewards.AddComponent<RectTransform>();
            var cards = new GameObject("Cards");
            cards.SetActive(false);
            room.trophyRewardPanel.cardsGivingPanel = cards.AddComponent<CardsGivingPanelHandler>();
            room.trophyRewardPanel.cardsGivingPanel.SkillCardPrefab = JdPanel.Prefab<SkillCardHandler>("SkillCard");
            JdPanel.Wire(room.trophyRewardPanel.cardsGivingPanel);
            JdPanel.Wire(room.trophyRewardPanel);
            room.TrophyTilesParent = new GameObject("Tiles", typeof(RectTransform)).transform;
            room.TrophyTilesParent.SetParent(go.transform);
            JdPanel.Wire(room);
            // The scroll view's content is the tiles parent, whose width the room sets from its
            // tile count.
            room.scrollTo.GetComponent<ScrollRect>().content = room.TrophyTilesParent.GetComponent<RectTransform>();
            // One navigation button per tier; the config test below checks three tiers: bronze,
            // silver and gold.
            for (int i = 0; i < 3; i++)
                room.navigationBar.NavigationButtons.Add(JdPanel.Wire(new GameObject("Tier" + i, typeof(NavigationButton)).GetComponent<NavigationButton>()));
            room.DisplayedTrophies = displayed;
            JdPanel.Wire(go.GetComponent<DisableWhenInvisibleOnScroll>()).Viewport.sizeDelta = new Vector2(5000, 1000);
        });
        return room;
    }

    /// <summary>
    /// Searches inactive tiles too, and Single throws unless exactly one tile holds the trophy.
    /// </summary>
    static TrophyTileHandler TileOf(TrophyRoomPanelHandler room, Trophy trophy) =>
        room.TrophyTilesParent.GetComponentsInChildren<TrophyTileHandler>(true).Single(t => t.Trophy == trophy);

    [Fact]
    public void ClaimingInTheTrophyRoomFinishesTheTrophyAndShowsItsCards()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var trophies = GameData.Instance.getTrophies();
        var coins = trophies.CollectCoins();
        var room = TrophyRoom(new List<Trophy> { trophies.ChangePlayerName, coins, trophies.TrophiesDictionary["COLLECT_GEMS"], trophies.TrophiesDictionary["TROPHY_BUY_CARDS_GOLD"] });
        room.gameObject.SetActive(true);
        // Two frames after activation let the room build its tiles before they are looked up.
        EngineLoop.RunFrames(2);
        GameData.Instance.addCoins(1000, "Test");
        var tile = TileOf(room, coins);
        Assert.True(tile.ClaimParent.activeSelf);
        Assert.Equal(400, room.TrophyTilesParent.GetComponent<RectTransform>().sizeDelta.x); // four tiles: two columns of 200

        tile.ClaimButtonPressed();
        EngineLoop.RunFrames(2);
        Assert.True(coins.IsFinished());
        Assert.True(tile.FinishParent.activeSelf);
        Assert.True(room.trophyRewardPanel.cardsGivingPanel.gameObject.activeSelf);
    }

    static int Progress(string id) => TrophiesManager.GetPlayerTrophyProgress(GameData.Instance.getTrophies().TrophiesDictionary[id]);

    static Trophy Trophy(string id) => GameData.Instance.getTrophies().TrophiesDictionary[id];

    /// <summary>Moves the results screen on (its Continue) to the chest it gives, as after a won mission.</summary>
    static void ContinueFromTheResults()
    {
        // Waits up to 10 * 30 = 300 frames for the success screen, then gives the screen a free
        // chest for both chest slots and a test opening panel before pressing Continue.
        EngineLoop.RunUntil(() => GameScene.Results.successScreen.activeSelf, 10 * 30);
        var chest = Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/FreeChest");
        GameScene.Results.bossTokensChest = GameScene.Results.passiveTokensChest = chest;
        GameScene.Results.chestOpeningPanel = Job16_ChestsTests.OpeningPanel();
        GameScene.Results.continuePressed();
        EngineLoop.RunFrames(2);
    }

    static void ClaimCompleted(Trophy trophy)
    {
        // The trophy id is the failure message, so a failing call shows which trophy was not
        // ready.
        Assert.True(trophy.IsReadyToClaim(), trophy.Id);
        TrophiesManager.ClaimTrophy(trophy);
        Assert.True(trophy.IsFinished());
    }

    /// <summary>Planet 8, the end of chapter 1, from the campaign: onLanded, then Xeldar held at his floor till he runs off, back to the beacon.</summary>
    static void WinXeldarsPlanet(System.Action onLanded)
    {
        Job11_BossesTests.StartXeldarsPlanet();
        // The beacon is found before landing so that the player can later be moved onto it to
        // leave the planet.
        var beacon = Job12_MissionsTests.AwayFromTheBeacon();
        onLanded();
        var boss = Object.FindObjectOfType<BossBehaviour>();
        var objectives = GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
        // A single 100000-damage hit, after which FightXeldar gets a limit of 900 and stops once
        // the first objective reports finished.
        boss.GetComponent<HealthHandler>().getHit(Vector3.zero, 100000, DamageType.TYPE_DEFAULT, GameScene.Player);
        Job11_BossesTests.FightXeldar(boss, 900, () => objectives[0].IsFinished());
        Assert.True(objectives[0].IsFinished());
        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30);
        // Level index 7 is planet 8, counting from zero; the star check later uses the same index.
        Assert.True(GameData.Instance.isLevelCompleted(7));
    }

    [Fact]
    public void TheGamesOwnEventsAdvanceTheirTrophiesAndATiersClaimsUnlockItsSkillInTheTrophyRoom()
    {
        // an artifact: planet 10's optional one, counted when the results screen moves on
        var objectives = Job12_MissionsTests.PlayPlanet(10, () =>
        {
            Job12_MissionsTests.PickUp<ObjectivePickUpItem>("Prefabs/Objectives/PickUpItem", "OBJECTIVE_PICK_UP_ITEM");
            Job12_MissionsTests.PickUp<ObjectivePickUpArtifact>("Prefabs/Objectives/PickUpArtifact", "OBJECTIVE_PICK_UP_ARTIFACT");
        }, new Vector3(20, 0, 0), new Vector3(0, 0, 20));
        var beacon = Job12_MissionsTests.AwayFromTheBeacon();
        // Each pick-up objective gets up to 4 * 30 = 120 frames to finish.
        Assert.True(Job12_MissionsTests.HoldIn(objectives[0], objectives[0].IsFinished, 4 * 30));
        Assert.True(Job12_MissionsTests.HoldIn(objectives[1], objectives[1].IsFinished, 4 * 30));
        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30);
        // Reaching the beacon alone does not count the artifact; only moving on from the results
        // screen does.
        Assert.Equal(0, Progress("FIND_ARTIFACTS"));
        ContinueFromTheResults();
        Assert.Equal(1, Progress("FIND_ARTIFACTS"));
        Assert.Equal(1, Progress("FIND_DESERT_ARTIFACTS")); // planet 10 is a desert planet
        ClaimCompleted(Trophy("FIND_AOEDE_ARTIFACT")); // the artifact of planet 10 itself
        // Faults must stay empty; its entries, joined by newlines, become the failure message.
        Assert.True(GameScene.Faults().Count == 0, string.Join("\n", GameScene.Faults()));

        // a base building built on each of the base's two slots
        var controller = Job22_BaseBuildingTests.OpenBase(true);
        // Building on slot 0 and then on slot 1 gives BUILD_BASE progress of 1 and then 2.
        for (int slot = 0; slot < 2; slot++)
        {
            controller.SetSlotIndexSelectedByPlayer(slot);
            controller.StartBuilding(BaseBuildingType.BUILDING_STANDARD_B);
            controller.CompleteBuilding(true);
            Assert.Equal(slot + 1, Progress("BUILD_BASE"));
        }
        ClaimCompleted(Trophy("BUILD_BASE"));

        // a kill, Xeldar's run-off and the stars of his (boss) planet, then the trophy room
        WinXeldarsPlanet(() =>
        {
            var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 10, new Vector3(0, 0, 3));
            // 100 damage against a unit given 10 health, so the single hit is a kill.
            enemy.getHit(Vector3.zero, 100, DamageType.TYPE_DEFAULT, GameScene.Player);
            Assert.Equal(1, Progress("KILL_ENEMIES"));
        });
        var trophies = GameData.Instance.getTrophies();
        Assert.True(Trophy("DRIVE_OFF_XELDAR").IsReadyToClaim());
        Assert.True(Trophy("REACH_CHAPTER_TWO").IsReadyToClaim()); // planet 9 reached
        ContinueFromTheResults();
        // Counts which of the three stars of level 7 were obtained; the trophy's progress must
        // equal that count.
        int bossStars = Enumerable.Range(0, 3).Count(star => GameData.Instance.isMissionStarObtained(7, star));
        Assert.InRange(bossStars, 1, 3);
        Assert.Equal(bossStars, Progress("BOSS_PLANET_STARS"));
        Assert.Equal(1, Progress("FINISH_CHAPTERS"));
        Assert.True(trophies.DontOverheat.IsReadyToClaim()); // the pioneer never fired

        // three bronze trophies claimed in the room unlock the bronze reward: a weapon locked till then
        var bronze = trophies.BronzeTier;
        // Single: the config must hold exactly one collection reward for the bronze tier, and here
        // it needs 3 trophies.
        var reward = trophies.rewardsForCollection.Single(r => r.tier == bronze);
        Assert.Equal(3, reward.amount);
        Assert.True(reward.skill.IsLocked());
        // A locked-skill panel built for the reward skill shows the requirement text, which starts
        // with the amount 3 and a colour tag.
        var locked = new GameObject("LockedSkill", typeof(RectTransform), typeof(LockedSkillHandler)).GetComponent<LockedSkillHandler>();
        JdPanel.Wire(locked).SetLockedSkill(reward.skill);
        Assert.StartsWith("Collect 3 <color=#", locked.LockedSkillInfo.text);
        var claimed = new List<Trophy> { Trophy("DRIVE_OFF_XELDAR"), Trophy("REACH_CHAPTER_TWO"), trophies.DontOverheat };
        var room = TrophyRoom(claimed.Concat(new[] { trophies.CollectCoins(), trophies.TrophiesDictionary["TROPHY_BUY_CARDS_GOLD"] }).ToList());
        room.gameObject.SetActive(true);
        EngineLoop.RunFrames(2);
        // Before each of the three claims no bronze reward is pending; the third claim makes the
        // tier's finished count 3 and sets the weapon as the unlocked reward.
        foreach (var trophy in claimed)
        {
            Assert.Null(GameData.Instance.GetRewardUnlockedByTrophies(bronze));
            TileOf(room, trophy).ClaimButtonPressed();
            EngineLoop.RunFrames(2);
            Assert.True(trophy.IsFinished());
        }
        Assert.Equal(3, GameData.Instance.FinishedTrophiesAmount[bronze]);
        Assert.Same(reward.skill, GameData.Instance.GetRewardUnlockedByTrophies(bronze));
        Assert.True(room.trophyRewardPanel.gameObject.activeSelf);
        // The header is the localized bronze text formatted with the tier colour as RGBA hex and
        // the amount 3.
        Assert.Equal(string.Format(Localizer.text("TROPHY_UNLOCK_REWARD_BRONZE"), ColorUtility.ToHtmlStringRGBA(bronze.TextColor), 3),
            room.trophyRewardPanel.rewardDescriptionHeader.text);
        // Continue clears the pending reward, and the weapon is no longer locked.
        room.trophyRewardPanel.ContinueClicked();
        Assert.False(reward.skill.IsLocked());
        Assert.Null(GameData.Instance.GetRewardUnlockedByTrophies(bronze));
        Assert.True(GameScene.Faults().Count == 0, string.Join("\n", GameScene.Faults()));
    }

    [Fact]
    public void EveryTrophyListTheGameProgressesAndEveryTiersRewardIsShipped()
    {
        var trophies = Resources.Load<PioneerTrophies>("Config/PioneerTrophies");
        // the game adds progress to each of its trophy lists (HealthHandler, GameData, ResultsScreenHandler, ...)
        var lists = typeof(PioneerTrophies).GetFields().Where(f => f.FieldType == typeof(List<Trophy>)).ToList();
        // Selecting names makes a failure list the empty lists by field name.
        Assert.Empty(lists.Where(f => ((List<Trophy>)f.GetValue(trophies)).Count == 0).Select(f => f.Name));

        // Localization keys are the text before the first semicolon on each line of the English
        // file, trimmed.
        var text = Resources.Load<TextAsset>("Localization/en").text.Split('\n').Select(l => l.Split(';')[0].Trim()).ToHashSet();
        var tiers = new[] { trophies.BronzeTier, trophies.SilverTier, trophies.GoldTier };
        Assert.All(lists.SelectMany(f => (List<Trophy>)f.GetValue(trophies)), trophy =>
        {
            Assert.Contains(trophy.Id, text);
            Assert.Contains(trophy.DescriptionId, text);
            Assert.Contains(trophy.Tier, tiers);
            Assert.True(trophy.TargetValueProgress > 0, trophy.Id);
        });

        // each tier's collection reward: a skill locked but by it, for no more trophies than the tier has
        Assert.All(tiers, tier =>
        {
            var rewards = trophies.rewardsForCollection.Where(r => r.tier == tier).ToList();
            Assert.NotEmpty(rewards);
            Assert.All(rewards, r => Assert.True(!r.skill.IsUnlockedByLevel && r.skill.IsUnlockedByTrophies, r.skill.Id));
            // A reward may ask for at least one trophy and at most the number of non-legacy
            // trophies in its tier.
            Assert.All(rewards, r => Assert.InRange(r.amount, 1, trophies.TrophiesDictionary.Values.Count(t => t.Tier == tier && !t.Legacy)));
        });
    }
}

static class Job19Trophies
{
    /// <summary>
    /// Shorthand for the COLLECT_COINS entry, used across these tests.
    /// </summary>
    public static Trophy CollectCoins(this PioneerTrophies trophies) => trophies.TrophiesDictionary["COLLECT_COINS"];
}
