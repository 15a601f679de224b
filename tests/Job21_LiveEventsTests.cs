using System.Collections.Generic;
using System.Reflection;
using Swim.Social.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Job21_LiveEventsTests
{
    /// <summary>
    /// Starts the game with one running tournament on the game server, its live-event config in the
    /// remote (Swrve) resources, and the LeaderboardController the main menu holds. Returns the
    /// tournament id.
    /// </summary>
    internal static int StartWithHordeTournament(string rewards = "[0,0]=100 gems;[1,9]=500 coins", string rankPoints = "", string weaponRequirement = "", string eventType = "horde", string mapConfig = "HordeLevel1")
    {
        int tid = 0;
        StartWithSwim(() => tid = AddTournament());
        SetEventResources(tid, rewards, rankPoints, weaponRequirement, eventType, mapConfig);
        new GameObject("LeaderboardController", typeof(LeaderboardController));
        return tid;
    }

    static int AddTournament() => GameServer.AddTournament(GameServer.Now - 60, 3600, new[] { 1 },
        new Dictionary<string, string> { { "group", "0" }, { "eventType", "HORDE" }, { "eventLevel", "1" } });

    /// <summary>The tournament's live-event config in the remote (Swrve) resources.</summary>
    static void SetEventResources(int tid, string rewards, string rankPoints, string weaponRequirement, string eventType, string mapConfig)
    {
        var resources = SwrveComponent.Instance.SDK.ResourceManager.UserResources;
        string prefix = "Tournament" + tid.ToString("00") + "_";
        resources["LiveEvents"] = new Swrve.SwrveResource("LiveEvents", new Dictionary<string, string> {
            { prefix + "LiveEventConfig", "HordeEvent1" }, { prefix + "Rewards", rewards }, { prefix + "RankPointsRewards", rankPoints } });
        resources["HordeEvent1"] = new Swrve.SwrveResource("HordeEvent1", new Dictionary<string, string> {
            { "EventType", eventType }, { "EventLevel", "1" }, { "MapConfig", mapConfig }, { "EventRewards", "100 coins, 5 gems" },
            { "WeaponRequirement", weaponRequirement } });
    }

    /// <summary>
    /// A new-process start on an empty (or given) game server, connected to SWIM.
    /// </summary>
    internal static void StartWithSwim(System.Action fillServer = null)
    {
        GameServer.Reset();
        fillServer?.Invoke();
        GameRun.StartNewProcess();
        Assert.True(Swim.Social.SocialSDK.Instance != null && Swim.Social.SocialSDK.Instance.IsCheckedIn);
    }

    static void FetchTournaments()
    {
        LiveEventsController.Instance.requestTournaments();
        Assert.True(EngineLoop.RunUntil(() => LiveEventsController.Instance.isRequestTournamentsCompleted(), 300));
    }

    [Fact]
    public void ServerTournamentBecomesAHordeEventThatStartsAGameSession()
    {
        int tid = StartWithHordeTournament();
        FetchTournaments();

        var events = LiveEventsController.Instance.getEvents(true);
        Assert.Single(events);
        var horde = events[0];
        Assert.Equal("HORDE", horde.eventType);
        Assert.Equal(tid, horde.tournamentId);
        Assert.Equal(0, horde.eventLevel);
        Assert.Equal(2, horde.rewards.Count);
        Assert.True(LiveEventsController.Instance.isPlayingHordeEventPossible());
        Assert.InRange(LiveEventsController.Instance.getRemainingTimeOfCurrentEvent(), 3000, 3600);

        GameRun.Type("horde"); // the console command starts it as the live-events screen does
        Assert.True(GameData.Instance.isLiveEventSession());
        Assert.True(GameData.Instance.isHordeSession());
        Assert.Single(GameData.Instance.getHordeSessionLevelConfig().waves);
        Assert.Equal(horde.endTimestamp, GameData.Instance.getLiveEventEndTimestamp());
        Assert.Equal(1, GameData.Instance.getLiveEventPlayedCount());
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 120));
    }

    [Fact]
    public void EndedEventClearsProgressAtTheNextFetch()
    {
        StartWithHordeTournament();
        GameData.Instance.setLiveEventProgress(0, 2);
        GameData.Instance.increaseLiveEventPlayedCount();
        GameData.Instance.setLiveEventEndTimestamp(Utils.getSystemTimestamp() - 5);
        int offers = GameData.Instance.GetLiveEventsOfferCounter();

        FetchTournaments();

        Assert.Equal(0, GameData.Instance.getLiveEventEndTimestamp());
        Assert.Equal(0, GameData.Instance.getLiveEventProgress(0));
        Assert.Equal(0, GameData.Instance.getLiveEventPlayedCount());
        Assert.Equal(offers + 1, GameData.Instance.GetLiveEventsOfferCounter());
    }

    [Fact]
    public void TournamentRewardsPairRankPointsByTheRangeEnd()
    {
        int tid = StartWithHordeTournament("[0,0]=100 gems;[1,9]=500 coins;[10,49]=CHEST_X", "[0,0]=30;[5,9]=10");

        var rewards = LeaderboardController.Instance.getTournamentRewards(tid);

        Assert.Equal(3, rewards.Count);
        Assert.Equal(new[] { 0, 9, 49 }, rewards.ConvertAll(r => r.lastPosition));
        Assert.Equal(new[] { 30, 10, 0 }, rewards.ConvertAll(r => r.rankPoints));
        Assert.Equal(RewardType.REWARD_GEMS, rewards[0].reward.rewardType);
        Assert.Equal(100, rewards[0].reward.amount);
        Assert.Equal(RewardType.REWARD_COINS, rewards[1].reward.rewardType);
    }

    [Fact]
    public void EndedTournamentSendsItsResultToThePlayer()
    {
        int tid = StartWithHordeTournament();
        new GameObject("Deeplink", typeof(Deeplink));
        int board = -1;
        LeaderboardController.Instance.JoinTournament(tid, 1, (ok, id) => board = id);
        Assert.True(EngineLoop.RunUntil(() => board > 0, 300));
        bool sent = false;
        LeaderboardController.Instance.setScore(board, 4200, ok => sent = ok);
        Assert.True(EngineLoop.RunUntil(() => sent, 300));

        GameServer.TimeOffsetSeconds = 3600;
        EngineLoop.RunFrames(5);
        SWIMManager.RequestGetMessages();
        Assert.True(EngineLoop.RunUntil(() => GameData.Instance.GetTournamentEndMessages().Count > 0, 2400));

        var result = Assert.Single(GameData.Instance.GetTournamentEndMessages());
        Assert.Equal(tid, result.tid);
        Assert.Equal(4200, result.sv);
        Assert.Equal(0, result.bp);
        Assert.Equal("HORDE", result.tcfg.eventType);
        Assert.Single(LeaderboardController.Instance.getTournamentRewards(result.tid).FindAll(r => result.bp <= r.lastPosition && r.lastPosition == 0));
    }

    [Fact]
    public void EventWeaponRequirementComparesTheOneBasedWeaponLevelAndTheConsoleCanLiftIt()
    {
        StartWithHordeTournament(weaponRequirement: "laser_gun 2");
        FetchTournaments();
        var horde = Assert.Single(LiveEventsController.Instance.getEvents(true));
        Assert.Equal("LASER_GUN", horde.requiredWeaponName);
        Assert.Equal(WeaponIds.WEAPON_PLAYER_LASER_GUN, horde.requiredWeaponId);

        var laser = GameData.Instance.getSkills().LaserGun;
        GameData.Instance.AddBoughtSkillId(laser.Id);
        Assert.False(LiveEventsController.Instance.isWeaponRequirementsMet(horde)); // skill level 0 is weapon level 1 of 2
        GameRun.Type("eventWepReq 0");
        Assert.True(LiveEventsController.Instance.isWeaponRequirementsMet(horde));
        GameRun.Type("eventWepReq 1");
        Assert.False(LiveEventsController.Instance.isWeaponRequirementsMet(horde));

        GameData.Instance.increaseSkillLevel(laser.Id);
        Assert.True(LiveEventsController.Instance.isWeaponRequirementsMet(horde));
    }

    [Fact]
    public void BossFightEventStartsABossSessionWithItsLevelConfig()
    {
        StartWithHordeTournament(eventType: "bossfight", mapConfig: "BossFight1");
        FetchTournaments();
        var boss = Assert.Single(LiveEventsController.Instance.getEvents(true));
        Assert.Equal("BOSSFIGHT", boss.eventType);
        Assert.False(LiveEventsController.Instance.isPlayingHordeEventPossible());

        LiveEventsController.Instance.playLiveEvent(boss);
        Assert.True(GameData.Instance.isLiveEventSession());
        Assert.False(GameData.Instance.isHordeSession());
        Assert.Equal(1000f, GameData.Instance.getSessionLiveEvent().levelConfig.bossBaseHealth);
        Assert.True(GameData.Instance.GetCurrentMission().IsBossFight());
    }

    static T Ui<T>(GameObject parent, string name, bool active = true) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(active);
        go.transform.SetParent(parent.transform);
        return typeof(T) == typeof(RectTransform) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    /// <summary>A reward bar of the HUD with two reward slots.</summary>
    static T Bar<T>(string name) where T : RewardProgressBar
    {
        var bar = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        bar.fillbar = Ui<UnityEngine.UI.Image>(bar.gameObject, "Fill");
        for (int i = 0; i < 2; i++)
        {
            var slot = Ui<RectTransform>(bar.gameObject, "Reward" + i).gameObject;
            bar.rewardContainers.Add(new RewardProgressBar.RewardContainer
            {
                rewardContainer = slot, rewardBG = Ui<UnityEngine.UI.Image>(slot, "Bg"), rewardIcon = Ui<UnityEngine.UI.Image>(slot, "Icon"),
                rewardAmount = Ui<UnityEngine.UI.Text>(slot, "Amount"), archievedParticle = new GameObject("Particle"), checkmark = new GameObject("Check"),
            });
        }
        return bar;
    }

    /// <summary>The live-event parts of the Game scene: the horde controller with its spawner prefab (or the
    /// boss-fight controller), the event timer, the HUD reward bar and the live-event results screen.</summary>
    static LiveEventResultsScreen BuildEventHud(bool horde = true)
    {
        LiveEventResultsScreen screen = null;
        EngineLoop.Batch(() =>
        {
            if (!horde)
            {
                Bar<BossFightEventRewardProgressBar>("BossRewards");
                new GameObject("BossFightEventController", typeof(BossFightEventController));
            }
            var timer = new GameObject("LiveEventTimer", typeof(RectTransform)).AddComponent<LiveEventTimer>();
            timer.timerText = Ui<UnityEngine.UI.Text>(timer.gameObject, "Text");
            if (horde) GameScene.Level.rewardProgressbar = Bar<RewardProgressBar>("HudRewards");

            // the screen's root stays active in the HUD; its panels start hidden
            var go = new GameObject("LiveEventResults", typeof(RectTransform));
            screen = go.AddComponent<LiveEventResultsScreen>();
            go.AddComponent<PlayMusic>();
            screen.liveEventTimer = timer;
            screen.victoryPanel = Ui<UnityEngine.UI.Button>(go, "VictoryPanel", false).gameObject;
            screen.victoryPanel.AddComponent<CanvasGroup>();
            Ui<ParticleSystem>(screen.victoryPanel, "Particles");
            screen.resultsPanel = Ui<RectTransform>(go, "ResultsPanel", false).gameObject;
            screen.resultsScreenRewards = Bar<RewardProgressBar>("ResultsRewards");
            screen.resultsScreenRewards.transform.SetParent(screen.resultsPanel.transform);
            var send = go.AddComponent<LiveEventSendLeaderboardScore>();
            send.liveEventTimer = timer;
            // the popup's leaderboard stays asleep until the popup opens
            send.leaderboardsResultPopup = Ui<RectTransform>(go, "LeaderboardsPopup", false).gameObject;
            send.leaderboardHandler = Ui<LeaderboardHandler>(send.leaderboardsResultPopup, "Leaderboard");
            send.leaderboardsTournamentOverInfo = new GameObject("TournamentOver");
            send.continueButton = Ui<DelayedButton>(go, "Continue");
            send.continueButtonImage = Ui<UnityEngine.UI.Image>(go, "ContinueImage");
            send.continueButtonImageTop = Ui<UnityEngine.UI.Image>(go, "ContinueImageTop");
            GameScene.Level.liveEventResultsScreen = screen;
            if (horde)
            {
                var controller = new GameObject("HordeModeController").AddComponent<HordeModeController>();
                controller.hordeSpawnerPrefab = EngineLoop.CreatePrefab("HordeSpawner").AddComponent<HordeEnemySpawner>();
            }
        });
        return screen;
    }

    /// <summary>
    /// A start with one running tournament of the event type and map, the Game scene built for the event's
    /// mission (assets made first) and the one event fetched from the server, its end time set as
    /// playLiveEvent sets it before the Game scene loads. The test sets the event's session.
    /// </summary>
    static LiveEvent BuildEventLevel(System.Func<Mission> mission, System.Action assets, string rewards, string rankPoints,
        string eventType, string mapConfig, out int tid)
    {
        GameServer.Reset();
        int id = tid = AddTournament();
        LiveEvent liveEvent = null;
        GameScene.Build(mission, landPlayer: true, assets: () =>
        {
            assets();
            SetEventResources(id, rewards, rankPoints, "", eventType, mapConfig);
            new GameObject("LeaderboardController", typeof(LeaderboardController));
            FetchTournaments();
            liveEvent = Assert.Single(LiveEventsController.Instance.getEvents(true));
        });
        GameData.Instance.setLiveEventEndTimestamp(liveEvent.endTimestamp);
        return liveEvent;
    }

    [Fact]
    public void HordeEventWavesRunAndEndWithTheEventResults()
    {
        var horde = BuildEventLevel(() => GameData.Instance.hordeMission, Job10_EnemiesTests.RegisterInfantry,
            "[0,0]=100 gems;[1,9]=500 coins", "[0,0]=30;[1,9]=10", "horde", "HordeLevel1", out int tid);
        GameData.Instance.setHordeSession(horde);
        var screen = BuildEventHud();

        // the break before the only wave (5 s + 3 s), then its 3 enemies come one by one
        EngineLoop.RunUntil(() => Object.FindObjectsOfType<SpiderAI>().Length == 3, 400);
        Assert.False(LevelController.Instance.GetComponent<EnemySpawner>().enabled); // only horde spawners spawn
        var enemies = Object.FindObjectsOfType<SpiderAI>();
        Assert.Equal(3, enemies.Length);
        Assert.False(screen.victoryPanel.activeSelf);

        foreach (var e in enemies) e.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(5);

        Assert.True(screen.victoryPanel.activeSelf);
        Assert.False(LevelController.Instance.gameRunning);
        Assert.Equal(1, screen.resultsScreenRewards.getNumberOfGainedRewards());
        Assert.Equal(100, screen.resultsScreenRewards.getCoinsReward(0)); // the event's reward for wave 1 ("100 coins, 5 gems")

        // the event time goes to the tournament's leaderboard, and the player's place comes back
        var time = screen.liveEventTimer.getTime();
        Assert.InRange(time, 1f, 30f);
        Assert.True(EngineLoop.RunUntil(() => GameData.Instance.getLastLiveEventTournamentResult(horde.eventLevel).tournamentId == tid, 120));
        var last = GameData.Instance.getLastLiveEventTournamentResult(horde.eventLevel);
        Assert.Equal((int)(time * 100f), last.playerScore);
        Assert.Equal(0, last.playerPosition);
        Assert.Empty(GameScene.Faults());
        screen.gameObject.SetActive(false); // closed while the game data still lives (the next start's reset tears all down at once)
    }

    [Fact]
    public void BossFightEventSpawnsItsBossThatAttacksThePioneerAndEndsWithTheEventResultsWhenItFalls()
    {
        var boss = BuildEventLevel(() => GameData.Instance.bossFightMission, () =>
        {
            // the charging boss with its charge arrows and its stomp's range ring
            var p = Job11_BossesTests.BossBody("Boss1");
            p.AddComponent<Rigidbody>();
            p.AddComponent<ChargeIndicatorArrows>().Arrows = new ChargeIndicatorArrow[0];
            p.AddComponent<LineRenderer>();
            Resources.Register("Prefabs/Bosses/Boss1", p);
        }, "[0,0]=100 gems", "[0,0]=30", "bossfight", "BossFight1", out _);
        GameData.Instance.setBossFightEventSession(boss);
        var screen = BuildEventHud(horde: false);
        Camera.main.tag = "MainCamera"; // the Game scene's camera, which a charge's hit shakes
        EngineLoop.RunFrames(3);

        var spawned = Object.FindObjectOfType<BossEnemyHandler>();
        Assert.NotNull(spawned);
        var health = spawned.GetComponent<HealthHandler>();
        Assert.Equal((int)(1000 * boss.difficultyHealthMultiplier), health.getMaxHealth()); // the event's boss base health
        Assert.False(LevelController.Instance.GetComponent<EnemySpawner>().enabled);

        // with its actions the boss closes in on the landed pioneer and hurts it
        var pioneer = GameScene.Player.GetComponent<HealthHandler>();
        Assert.True(EngineLoop.RunUntil(() => pioneer.getHealth() < pioneer.getMaxHealth(), 1500), "the boss hurts the pioneer");
        Assert.InRange(Vector3.Distance(spawned.transform.position, GameScene.Player.transform.position), 0f, 10f); // from 20 away
        Assert.True(LevelController.Instance.gameRunning);

        health.getHit(Vector3.zero, 5000, DamageType.TYPE_DEFAULT, GameScene.Player);
        Assert.True(EngineLoop.RunUntil(() => screen.victoryPanel.activeSelf, 200)); // after 3.5 s
        Assert.Equal(2, Object.FindObjectOfType<BossFightEventRewardProgressBar>().getNumberOfGainedRewards());
        Assert.Empty(GameScene.Faults());
        screen.gameObject.SetActive(false); // closed while the game data still lives (the next start's reset tears all down at once)
    }
}
