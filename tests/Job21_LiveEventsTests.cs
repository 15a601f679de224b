/*
 * These tests drive the live-events flow from end to end. Tournaments are added to the test game
 * server and their config is written to the remote resources. After a fetch, LiveEventsController
 * turns each tournament into a LiveEvent, and those events drive sessions, the in-game HUD and
 * results, leaderboard scores, tournament-end messages, the main-menu events panel and the
 * season-end popup. The helpers keep a fixed order: reset and fill the server, start the process,
 * write the resources, create a LeaderboardController, then fetch. Scene helpers wire each UI
 * field by hand, and tests that open a screen deactivate it before returning.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Swim.Social.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Every test starts again from a server reset, either directly or through StartWithSwim, so no
/// test depends on another's server state.
/// </summary>
public class Job21_LiveEventsTests
{
    /// <summary>
    /// Starts the game with one running tournament on the game server, its live-event config in the
    /// remote (Swrve) resources, and the LeaderboardController the main menu holds. Returns the
    /// tournament id.
    /// </summary>
    internal static int StartWithHordeTournament(string rewards = "[0,0]=100 gems;[1,9]=500 coins", string rankPoints = "", string weaponRequirement = "", string eventType = "horde", string mapConfig = "HordeMapConfig01")
    {
        // The lambda captures tid, so tid holds the server's id only once StartWithSwim has run
        // the fill callback between the reset and the process start.
        int tid = 0;
        StartWithSwim(() => tid = AddTournament());
        // The resources are written after the process start, so they land on the SDK instance that
        // this start created.
        SetEventResources(tid, rewards, rankPoints, weaponRequirement, eventType, mapConfig);
        // The controller is created after the tournament and its resources exist. The rewards test
        // reads rewards from it without any fetch.
        new GameObject("LeaderboardController", typeof(LeaderboardController));
        return tid;
    }

    /// <summary>A tournament of the group; the groups take turns, one running while the next waits.</summary>
    static int AddTournament(string group = "0") => GameServer.AddTournament(GameServer.Now - 60, 3600, new[] { 1 },
        new Dictionary<string, string> { { "group", group }, { "eventType", "HORDE" }, { "eventLevel", "1" } });

    /// <summary>The tournament's live-event config in the remote (Swrve) resources, beside the other tournaments' ones.</summary>
    static void SetEventResources(int tid, string rewards, string rankPoints, string weaponRequirement, string eventType, string mapConfig,
        string hordeConfig = "")
    {
        // These are the user resources of the running SDK. Tests read and write this same
        // dictionary to add extra configs, such as the horde waves.
        var resources = SwrveComponent.Instance.SDK.ResourceManager.UserResources;
        // Keys are built per tournament. For tid 3 the prefix is "Tournament03_" and the config
        // resource is "Event3". The "00" format only pads to two digits, so tid 123 gives
        // "Tournament123_".
        string prefix = "Tournament" + tid.ToString("00") + "_", eventConfig = "Event" + tid;
        // The shared LiveEvents resource is created only when it is missing. Several calls
        // therefore add their tournaments' keys side by side instead of replacing one another.
        if (!resources.ContainsKey("LiveEvents")) resources["LiveEvents"] = new Swrve.SwrveResource("LiveEvents", null);
        var tournaments = resources["LiveEvents"].Attributes;
        // The LiveEventConfig key holds the name of the per-event resource written below. That
        // resource holds the event type, map, wave rewards and weapon requirement.
        tournaments[prefix + "LiveEventConfig"] = eventConfig;
        tournaments[prefix + "Rewards"] = rewards;
        tournaments[prefix + "RankPointsRewards"] = rankPoints;
        // Assigning by key replaces any earlier config for the same tournament. EventRewards is
        // the wave reward that the horde test expects to show as 100 coins.
        resources[eventConfig] = new Swrve.SwrveResource(eventConfig, new Dictionary<string, string> {
            { "EventType", eventType }, { "EventLevel", "1" }, { "MapConfig", mapConfig }, { "EventRewards", "100 coins, 5 gems" },
            { "WeaponRequirement", weaponRequirement }, { "HordeConfig", hordeConfig } });
    }

    /// <summary>
    /// A new-process start on an empty (or given) game server, connected to SWIM.
    /// </summary>
    internal static void StartWithSwim(System.Action fillServer = null)
    {
        // The reset comes first so the server holds only what fillServer adds. The process start
        // then sees exactly that state.
        GameServer.Reset();
        fillServer?.Invoke();
        GameRun.StartNewProcess();
        // Every test that starts this way relies on a checked-in social SDK, so a failed check-in
        // stops the test here, before its own steps.
        Assert.True(Swim.Social.SocialSDK.Instance != null && Swim.Social.SocialSDK.Instance.IsCheckedIn);
    }

    /// <summary>
    /// Requests the tournaments and waits, for a bounded number of loop runs, until the request
    /// completes. Callers write the resources and create the LeaderboardController first so the
    /// fetch can find them.
    /// </summary>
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
        // One tournament with one config gives exactly one event.
        Assert.Single(events);
        var horde = events[0];
        // The event type comes from the resource's EventType. The boss-fight test gets BOSSFIGHT
        // even though the tournament's own custom eventType is HORDE.
        Assert.Equal("HORDE", horde.eventType);
        Assert.Equal(tid, horde.tournamentId);
        // The tournament and its resource both give level "1", yet the test expects the event's
        // level to be 0.
        Assert.Equal(0, horde.eventLevel);
        // The rewards string "[0,0]=100 gems;[1,9]=500 coins" holds two ranges, so it gives two
        // rewards.
        Assert.Equal(2, horde.rewards.Count);
        Assert.True(LiveEventsController.Instance.isPlayingHordeEventPossible());
        // The tournament began 60 s before now and lasts 3600 s, so about 3540 s remain; the lower
        // bound leaves room for the time spent starting.
        Assert.InRange(LiveEventsController.Instance.getRemainingTimeOfCurrentEvent(), 3000, 3600);

        GameRun.Type("horde"); // the console command starts it as the live-events screen does
        Assert.True(GameData.Instance.isLiveEventSession());
        Assert.True(GameData.Instance.isHordeSession());
        // HordeMapConfig01's level config holds a single wave. The wave tests rely on this when
        // they expect the first kills to end the event.
        Assert.Single(GameData.Instance.getHordeSessionLevelConfig().waves);
        // The session copies the event's end time and counts the start as one play.
        Assert.Equal(horde.endTimestamp, GameData.Instance.getLiveEventEndTimestamp());
        Assert.Equal(1, GameData.Instance.getLiveEventPlayedCount());
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 120));
    }

    [Fact]
    public void EndedEventClearsProgressAtTheNextFetch()
    {
        StartWithHordeTournament();
        // Stored progress, one play and an end time 5 s in the past make the stored event look
        // finished before the fetch runs.
        GameData.Instance.setLiveEventProgress(0, 2);
        GameData.Instance.increaseLiveEventPlayedCount();
        GameData.Instance.setLiveEventEndTimestamp(Utils.getSystemTimestamp() - 5);
        // The offer counter is read before the fetch so that the single increase the fetch makes
        // can be checked.
        int offers = GameData.Instance.GetLiveEventsOfferCounter();

        FetchTournaments();

        // Because the fetch finds the stored end time already past, it resets the end time, the
        // progress and the play count to 0.
        Assert.Equal(0, GameData.Instance.getLiveEventEndTimestamp());
        Assert.Equal(0, GameData.Instance.getLiveEventProgress(0));
        Assert.Equal(0, GameData.Instance.getLiveEventPlayedCount());
        Assert.Equal(offers + 1, GameData.Instance.GetLiveEventsOfferCounter());
    }

    [Fact]
    public void TournamentRewardsPairRankPointsByTheRangeEnd()
    {
        // The reward ranges end at 0, 9 and 49, while the rank-point ranges end at 0 and 9.
        int tid = StartWithHordeTournament("[0,0]=100 gems;[1,9]=500 coins;[10,49]=CHEST_X", "[0,0]=30;[5,9]=10");

        var rewards = LeaderboardController.Instance.getTournamentRewards(tid);

        Assert.Equal(3, rewards.Count);
        Assert.Equal(new[] { 0, 9, 49 }, rewards.ConvertAll(r => r.lastPosition));
        // Rank points pair with rewards by range end only. "[5,9]=10" pairs with the reward range
        // [1,9] although their starts differ, and the range ending at 49 has no rank entry, so it
        // gets 0.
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
        // board stays -1 until the join callback reports the leaderboard id, and waiting for board
        // > 0 yields the id used for the score.
        LeaderboardController.Instance.JoinTournament(tid, 1, (ok, id) => board = id);
        Assert.True(EngineLoop.RunUntil(() => board > 0, 300));
        bool sent = false;
        // The callback's flag turns true only on success, so the wait below also checks that the
        // score was accepted.
        LeaderboardController.Instance.setScore(board, 4200, ok => sent = ok);
        Assert.True(EngineLoop.RunUntil(() => sent, 300));

        // Moving the server clock 3600 s ahead puts it 60 s past the tournament's end, since the
        // tournament started 60 s ago and lasts 3600 s.
        GameServer.TimeOffsetSeconds = 3600;
        EngineLoop.RunFrames(5);
        // Messages are requested explicitly after the clock moves. The wait is long because the
        // end message has to arrive through that request.
        SWIMManager.RequestGetMessages();
        Assert.True(EngineLoop.RunUntil(() => GameData.Instance.GetTournamentEndMessages().Count > 0, 2400));

        var result = Assert.Single(GameData.Instance.GetTournamentEndMessages());
        Assert.Equal(tid, result.tid);
        // sv carries the submitted score and bp the player's position; the only player is at
        // position 0.
        Assert.Equal(4200, result.sv);
        Assert.Equal(0, result.bp);
        Assert.Equal("HORDE", result.tcfg.eventType);
        // With bp 0, exactly one reward range, [0,0], both covers that position and ends at 0.
        Assert.Single(LeaderboardController.Instance.getTournamentRewards(result.tid).FindAll(r => result.bp <= r.lastPosition && r.lastPosition == 0));
    }

    [Fact]
    public void EventWeaponRequirementComparesTheOneBasedWeaponLevelAndTheConsoleCanLiftIt()
    {
        // The requirement names the weapon and the level it needs, here level 2.
        StartWithHordeTournament(weaponRequirement: "laser_gun 2");
        FetchTournaments();
        var horde = Assert.Single(LiveEventsController.Instance.getEvents(true));
        // The lower-case weapon name becomes the upper-case name and its weapon id.
        Assert.Equal("LASER_GUN", horde.requiredWeaponName);
        Assert.Equal(WeaponIds.WEAPON_PLAYER_LASER_GUN, horde.requiredWeaponId);

        var laser = GameData.Instance.getSkills().LaserGun;
        // Buying the skill alone leaves it at skill level 0, which counts as weapon level 1 and is
        // below the required 2.
        GameData.Instance.AddBoughtSkillId(laser.Id);
        Assert.False(LiveEventsController.Instance.isWeaponRequirementsMet(horde)); // skill level 0 is weapon level 1 of 2
        // "eventWepReq 0" lifts the requirement so the check passes, and "eventWepReq 1" brings it
        // back.
        GameRun.Type("eventWepReq 0");
        Assert.True(LiveEventsController.Instance.isWeaponRequirementsMet(horde));
        GameRun.Type("eventWepReq 1");
        Assert.False(LiveEventsController.Instance.isWeaponRequirementsMet(horde));

        // Skill level 1 counts as weapon level 2, which meets the requirement.
        GameData.Instance.increaseSkillLevel(laser.Id);
        Assert.True(LiveEventsController.Instance.isWeaponRequirementsMet(horde));
    }

    [Fact]
    public void BossFightEventStartsABossSessionWithItsLevelConfig()
    {
        StartWithHordeTournament(eventType: "bossfight", mapConfig: "BossFightEventMapConfig01");
        FetchTournaments();
        var boss = Assert.Single(LiveEventsController.Instance.getEvents(true));
        Assert.Equal("BOSSFIGHT", boss.eventType);
        // Horde play is ruled out when the only running event is a boss fight.
        Assert.False(LiveEventsController.Instance.isPlayingHordeEventPossible());

        // The session is started through the controller, without the console command the horde
        // test uses.
        LiveEventsController.Instance.playLiveEvent(boss);
        Assert.True(GameData.Instance.isLiveEventSession());
        Assert.False(GameData.Instance.isHordeSession());
        // The boss base health of 1000 comes from BossFightEventMapConfig01's level config.
        Assert.Equal(1000f, GameData.Instance.getSessionLiveEvent().levelConfig.bossBaseHealth);
        Assert.True(GameData.Instance.GetCurrentMission().IsBossFight());
    }

    /// <summary>
    /// Makes a child UI object and attaches T to it. Passing active false lets panels start hidden.
    /// The object is created with a RectTransform, and since a GameObject can hold only one
    /// transform, the RectTransform case returns the existing one instead of adding another.
    /// </summary>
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
        // The fill image and the slot parts are the fields the bar sets when it shows rewards.
        bar.fillbar = Ui<UnityEngine.UI.Image>(bar.gameObject, "Fill");
        // Two slots are enough for the most rewards any test here counts, which is 2 in the boss
        // fight.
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
        // screen is assigned inside the Batch callback, so it is valid only once Batch has run
        // that callback.
        LiveEventResultsScreen screen = null;
        EngineLoop.Batch(() =>
        {
            if (!horde)
            {
                // For boss fights the reward bar is a separate object, the one the boss test later
                // finds by type, and the boss-fight controller is created after it.
                Bar<BossFightEventRewardProgressBar>("BossRewards");
                new GameObject("BossFightEventController", typeof(BossFightEventController));
            }
            // One timer is shared by the results screen and the score sender, so the time shown
            // and the time sent come from the same value.
            var timer = new GameObject("LiveEventTimer", typeof(RectTransform)).AddComponent<LiveEventTimer>();
            timer.timerText = Ui<UnityEngine.UI.Text>(timer.gameObject, "Text");
            // Only horde HUDs register a bar on the level.
            if (horde) GameScene.Level.rewardProgressbar = Bar<RewardProgressBar>("HudRewards");

            // the screen's root stays active in the HUD; its panels start hidden
            var go = new GameObject("LiveEventResults", typeof(RectTransform));
            screen = go.AddComponent<LiveEventResultsScreen>();
            go.AddComponent<PlayMusic>();
            screen.liveEventTimer = timer;
            // Tests check the victory panel's activeSelf to see that the event has ended; the
            // panel also gets a CanvasGroup and a particle child.
            screen.victoryPanel = Ui<UnityEngine.UI.Button>(go, "VictoryPanel", false).gameObject;
            screen.victoryPanel.AddComponent<CanvasGroup>();
            Ui<ParticleSystem>(screen.victoryPanel, "Particles");
            screen.resultsPanel = Ui<RectTransform>(go, "ResultsPanel", false).gameObject;
            // The results reward bar sits under the results panel, so it is hidden with that
            // panel.
            screen.resultsScreenRewards = Bar<RewardProgressBar>("ResultsRewards");
            screen.resultsScreenRewards.transform.SetParent(screen.resultsPanel.transform);
            // The score sender lives on the screen's object. It reads the shared timer, and the
            // horde test expects the leaderboard result to come back from it.
            var send = go.AddComponent<LiveEventSendLeaderboardScore>();
            send.liveEventTimer = timer;
            // the popup's leaderboard stays asleep until the popup opens
            send.leaderboardsResultPopup = Ui<RectTransform>(go, "LeaderboardsPopup", false).gameObject;
            send.leaderboardHandler = Ui<LeaderboardHandler>(send.leaderboardsResultPopup, "Leaderboard");
            send.leaderboardsTournamentOverInfo = new GameObject("TournamentOver");
            send.continueButton = Ui<DelayedButton>(go, "Continue");
            send.continueButtonImage = Ui<UnityEngine.UI.Image>(go, "ContinueImage");
            send.continueButtonImageTop = Ui<UnityEngine.UI.Image>(go, "ContinueImageTop");
            // The level holds the screen, through which the horde and boss controllers reach it.
            GameScene.Level.liveEventResultsScreen = screen;
            if (horde)
            {
                var controller = new GameObject("HordeModeController").AddComponent<HordeModeController>();
                // The spawner is a prefab, so a test can change its spawn distances after the HUD
                // is built and before any spawn happens.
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
        string eventType, string mapConfig, out int tid, string hordeConfig = "")
    {
        // Only the server is reset here; the process start is left to GameScene.Build.
        GameServer.Reset();
        // An out parameter cannot be captured by a lambda, so the closure uses the local copy id.
        int id = tid = AddTournament();
        LiveEvent liveEvent = null;
        // The fetch runs inside the assets step, after the test's own assets are registered, so
        // the one event is known while the scene is built.
        GameScene.Build(mission, landPlayer: true, assets: () =>
        {
            assets();
            SetEventResources(id, rewards, rankPoints, "", eventType, mapConfig, hordeConfig);
            new GameObject("LeaderboardController", typeof(LeaderboardController));
            FetchTournaments();
            liveEvent = Assert.Single(LiveEventsController.Instance.getEvents(true));
        });
        // The assets callback must have filled liveEvent by now. The end time is copied into the
        // game data here, as playLiveEvent would copy it before the Game scene loads.
        GameData.Instance.setLiveEventEndTimestamp(liveEvent.endTimestamp);
        return liveEvent;
    }

    [Fact]
    public void HordeEventWavesRunAndEndWithTheEventResults()
    {
        // RegisterInfantry supplies the enemy that the event's only wave spawns.
        var horde = BuildEventLevel(() => GameData.Instance.hordeMission, Job10_EnemiesTests.RegisterInfantry,
            "[0,0]=100 gems;[1,9]=500 coins", "[0,0]=30;[1,9]=10", "horde", "HordeMapConfig01", out int tid);
        // The session is set after the scene is built, as BuildEventLevel leaves this step to the
        // test.
        GameData.Instance.setHordeSession(horde);
        var screen = BuildEventHud();

        // the break before the only wave (5 s + 3 s), then its 3 enemies come one by one
        EngineLoop.RunUntil(() => Object.FindObjectsOfType<SpiderAI>().Length == 3, 400);
        Assert.False(LevelController.Instance.GetComponent<EnemySpawner>().enabled); // only horde spawners spawn
        var enemies = Object.FindObjectsOfType<SpiderAI>();
        Assert.Equal(3, enemies.Length);
        Assert.False(screen.victoryPanel.activeSelf);

        // A hit of 1000 is dealt to each of the three enemies, and the test expects this to end
        // the wave.
        foreach (var e in enemies) e.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(5);

        Assert.True(screen.victoryPanel.activeSelf);
        Assert.False(LevelController.Instance.gameRunning);
        // Clearing the one wave gains one reward on the results bar.
        Assert.Equal(1, screen.resultsScreenRewards.getNumberOfGainedRewards());
        Assert.Equal(100, screen.resultsScreenRewards.getCoinsReward(0)); // the event's reward for wave 1 ("100 coins, 5 gems")

        // the event time goes to the tournament's leaderboard, and the player's place comes back
        var time = screen.liveEventTimer.getTime();
        Assert.InRange(time, 1f, 30f);
        // The result is stored under the event's level and waited for until it carries this
        // tournament's id.
        Assert.True(EngineLoop.RunUntil(() => GameData.Instance.getLastLiveEventTournamentResult(horde.eventLevel).tournamentId == tid, 120));
        var last = GameData.Instance.getLastLiveEventTournamentResult(horde.eventLevel);
        // The score is the time in hundredths, truncated: 12.345 s gives 1234.
        Assert.Equal((int)(time * 100f), last.playerScore);
        // The player is alone on the leaderboard, so the position is 0.
        Assert.Equal(0, last.playerPosition);
        Assert.Empty(GameScene.Faults());
        screen.gameObject.SetActive(false); // closed while the game data still lives (the next start's reset tears all down at once)
    }

    [Fact]
    public void HordeWaveWithRoomForFewerEnemiesThanItHoldsStillEnds()
    {
        // The tournament id is discarded here, since this test never reads it.
        var horde = BuildEventLevel(() => GameData.Instance.hordeMission, Job10_EnemiesTests.RegisterInfantry,
            "[0,0]=100 gems", "[0,0]=30", "horde", "HordeMapConfig01", out _);
        GameData.Instance.setHordeSession(horde);
        var screen = BuildEventHud();
        // a ring nearer the spawner than the widest enemy's radius (1.1) has room for one of the wave's 3 enemies
        Object.FindObjectOfType<HordeModeController>().hordeSpawnerPrefab.spawnMinDistance = 1f;

        // After the first enemy appears, 60 more frames pass to show that no second enemy is
        // placed.
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<SpiderAI>().Length == 1, 400));
        EngineLoop.RunFrames(60);
        var enemy = Assert.Single(Object.FindObjectsOfType<SpiderAI>());
        enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        // Killing that single enemy is enough for the wave, and so the event, to end, although two
        // of its enemies never spawned.
        EngineLoop.RunFrames(5);

        Assert.True(screen.victoryPanel.activeSelf);
        screen.gameObject.SetActive(false); // closed while the game data still lives (the next start's reset tears all down at once)
    }

    [Fact]
    public void HordeEventEliteFromTheRemoteConfigShootsThePioneerUnderItsCooldownAndDistances()
    {
        var horde = BuildEventLevel(() => GameData.Instance.hordeMission, () =>
        {
            Job10_EnemiesTests.RegisterDesertElite(13); // it keeps 13 away, out of its claws' reach
            // The hostile bullet prefab is what the elite's spread-shoot action fires.
            Job08_WeaponsTests.Bullet("BossDesertBullet", HealthType.TYPE_HOSTILE);
            // one spawner 10 ahead, one wave of one enemy: the elite with its action, cooldown and distances
            SwrveComponent.Instance.SDK.ResourceManager.UserResources["HordeWaves"] = new Swrve.SwrveResource("HordeWaves", new Dictionary<string, string> {
                { "SpawnersPositions", "0,10" }, { "NumberOfWaves", "1" }, { "WavesBreakTimes", "1" }, { "WavesNumberOfSubwaves", "1" },
                { "WavesNumberOfEnemiesPerSubwaves", "1" }, { "WavesEnemiesLimitPerSpawners", "1" }, { "Wave1Elites", "DESERT_ELITE,BulletSpreadShoot,5,12,15" } });
        }, "[0,0]=100 gems", "[0,0]=30", "horde", "HordeMapConfig01", out _, hordeConfig: "HordeWaves");
        GameData.Instance.setHordeSession(horde);
        var screen = BuildEventHud();

        BossBehaviour elite = null;
        // The assignment inside the wait keeps the first BossBehaviour found.
        Assert.True(EngineLoop.RunUntil(() => (elite = Object.FindObjectOfType<BossBehaviour>()) != null, 400));
        Assert.Equal(EnemyIds.ENEMY_DESERT_ELITE, elite.GetComponent<SpiderAI>().enemyId);
        var action = Assert.Single(elite.BossFightConfig.ActionContainers);
        Assert.IsType<BulletSpreadShootAction>(action.BossAction);
        // The conditions are rendered in their stored order, so both the values and their order
        // are checked.
        Assert.Equal("cooldown 5, Greater 12, Less 15", string.Join(", ", action.ActionConditions.ConvertAll(c =>
            c is DistanceToPlayerCondition d ? d.ComparisonOperator + " " + d.TargetDistance : "cooldown " + ((CooldownCondition)c).CooldownSeconds)));

        var pioneer = GameScene.Player.GetComponent<HealthHandler>();
        Assert.True(EngineLoop.RunUntil(() => pioneer.getHealth() < pioneer.getMaxHealth(), 300), "the elite's bullets hurt the pioneer");
        // Once it has hurt the pioneer, the elite stands between its two distance bounds.
        Assert.InRange(Vector3.Distance(elite.transform.position, GameScene.Player.transform.position), 12f, 15f);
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
            // The Rigidbody, charge arrows and LineRenderer are the parts named in the comment
            // above, which a charging boss with a stomp range ring uses.
            p.AddComponent<Rigidbody>();
            p.AddComponent<ChargeIndicatorArrows>().Arrows = new ChargeIndicatorArrow[0];
            p.AddComponent<LineRenderer>();
            Resources.Register("Prefabs/Bosses/Boss1", p);
        }, "[0,0]=100 gems", "[0,0]=30", "bossfight", "BossFightEventMapConfig01", out _);
        // A boss-fight session is set instead of a horde session, so BuildEventHud is called with
        // horde false.
        GameData.Instance.setBossFightEventSession(boss);
        var screen = BuildEventHud(horde: false);
        Camera.main.tag = "MainCamera"; // the Game scene's camera, which a charge's hit shakes
        // A few frames let the boss spawn before the checks.
        EngineLoop.RunFrames(3);

        var spawned = Object.FindObjectOfType<BossEnemyHandler>();
        Assert.NotNull(spawned);
        var health = spawned.GetComponent<HealthHandler>();
        // Max health is the base 1000 times the event's multiplier; a multiplier of 1.5 would give
        // 1500.
        Assert.Equal((int)(1000 * boss.difficultyHealthMultiplier), health.getMaxHealth()); // the event's boss base health
        // Boss fights also turn off the level's usual spawner.
        Assert.False(LevelController.Instance.GetComponent<EnemySpawner>().enabled);

        // with its actions the boss closes in on the landed pioneer and hurts it
        var pioneer = GameScene.Player.GetComponent<HealthHandler>();
        Assert.True(EngineLoop.RunUntil(() => pioneer.getHealth() < pioneer.getMaxHealth(), 1500), "the boss hurts the pioneer");
        Assert.InRange(Vector3.Distance(spawned.transform.position, GameScene.Player.transform.position), 0f, 10f); // from 20 away
        Assert.True(LevelController.Instance.gameRunning);

        // The hit's damage of 5000 is five times the base health.
        health.getHit(Vector3.zero, 5000, DamageType.TYPE_DEFAULT, GameScene.Player);
        Assert.True(EngineLoop.RunUntil(() => screen.victoryPanel.activeSelf, 200)); // after 3.5 s
        // The boss bar counts two gained rewards for the defeated boss.
        Assert.Equal(2, Object.FindObjectOfType<BossFightEventRewardProgressBar>().getNumberOfGainedRewards());
        Assert.Empty(GameScene.Faults());
        screen.gameObject.SetActive(false); // closed while the game data still lives (the next start's reset tears all down at once)
    }

    /// <summary>An event type's background scenes of the main menu: each with its render camera and the root its environment goes under.</summary>
    static LiveEventsAllBackgroundsHandler Backgrounds(string name, int count)
    {
        // Each background gets a render camera and an environment root as its children. The panel
        // test then checks that the camera is active and what lies under the root.
        var all = new GameObject(name).AddComponent<LiveEventsAllBackgroundsHandler>();
        all.Backgrounds = new LiveEventsBackgroundHandler[count];
        for (int i = 0; i < count; i++)
        {
            var scene = all.Backgrounds[i] = new GameObject(name + i).AddComponent<LiveEventsBackgroundHandler>();
            scene.transform.SetParent(all.transform);
            scene.NoLeaderboardsCameraObject = new GameObject("Camera", typeof(Camera));
            scene.EnvironmentSceneRoot = new GameObject("Environment");
            scene.NoLeaderboardsCameraObject.transform.SetParent(scene.transform);
            scene.EnvironmentSceneRoot.transform.SetParent(scene.transform);
        }
        return all;
    }

    /// <summary>A tile prefab of the live events panel: title, play texts, requirements and the raw image its background renders to.</summary>
    static T Tile<T>(string name) where T : LiveEventsTileHandler
    {
        var prefab = EngineLoop.CreatePrefab(name);
        prefab.AddComponent<RectTransform>();
        var tile = prefab.AddComponent<T>();
        tile.TypeTitleText = Ui<UnityEngine.UI.Text>(prefab, "Title");
        // The three play texts are set in this order; each tile type uses them as it needs.
        tile.PlayButtonTexts = new[] { Ui<UnityEngine.UI.Text>(prefab, "Play"), Ui<UnityEngine.UI.Text>(prefab, "PlayWithFee"), Ui<UnityEngine.UI.Text>(prefab, "StartsIn") };
        tile.RequirementIconRootRef = Ui<RectTransform>(prefab, "RequirementIcon").gameObject;
        tile.RequirementsPanelRoot = Ui<RectTransform>(prefab, "Requirements").gameObject;
        tile.BackgroundRawImageTextureRef = Ui<UnityEngine.UI.RawImage>(prefab, "Background");
        return tile;
    }

    /// <summary>The live events panel of the main menu as the engine loads it, closed: its tile prefabs, the background
    /// scenes of each event type (one a level, the boss fights' second for the next event) and the environments by planet.</summary>
    static LiveEventsPanelHandler BuildEventsPanel()
    {
        var go = new GameObject("LiveEventsPanel", typeof(RectTransform));
        // The panel starts inactive, so activating it later runs its opening path after the
        // background scenes exist.
        go.SetActive(false);
        var panel = go.AddComponent<LiveEventsPanelHandler>();
        panel.tileContainer = Ui<RectTransform>(go, "Tiles").gameObject;
        panel.LoadingImage = Ui<UnityEngine.UI.Image>(go, "Loading").gameObject;
        panel.WaitingForRewardsPanel = Ui<RectTransform>(go, "WaitingForRewards", false).gameObject;
        panel.EntranceFeePopup = Ui<LiveEventsEntrancePopupHandler>(go, "EntranceFee", false);
        panel.hordeTilePrefab = Tile<LiveEventsHordeTileHandler>("HordeTile");
        panel.bossFightTilePrefab = Tile<LiveEventsBossFightTileHandler>("BossFightTile");
        var next = Tile<LiveEventsNextEventTileHandler>("NextEventTile");
        next.StartsInText = Ui<UnityEngine.UI.Text>(next.gameObject, "NextStartsIn");
        next.InfoText = Ui<UnityEngine.UI.Text>(next.gameObject, "Info");
        panel.nextEventTilePrefab = next;
        // Horde has one background scene and boss fights have two, the second serving the
        // next-event tile.
        panel.HordeBackgroundsHandler = Backgrounds("HordeBackground", 1);
        panel.BossFightsBackgroundsHandler = Backgrounds("BossFightBackground", 2);
        // The path ends in the planet enum's name, so the desert environment's instance is named
        // "Environment_PLANET_DESERT(Clone)".
        LiveEventHordeEnvironmentPrefabConfig[] Environments(string type) => new[] { PlanetIds.PLANET_ICE, PlanetIds.PLANET_DESERT }
            .Select(planet => new LiveEventHordeEnvironmentPrefabConfig { PlanetId = planet, EnvironmentPrefabPath = "Prefabs/LiveEvents/" + type + "/Environment_" + planet }).ToArray();
        panel.LiveEventHordeEnvironments = Environments("Horde");
        panel.LiveEventBossFightEnvironments = Environments("BossFight");
        // The enemy prefab paths are listed per level. Boss fights have two, matching the
        // "EnemiesLevel2" the panel test expects in the second boss background.
        panel.LiveEventHordeEnemiesForLevelPrefabPath = new[] { "Prefabs/LiveEvents/Horde/EnemiesLevel1" };
        panel.LiveEventBossFightEnemiesForLevelPrefabPath = new[] { "Prefabs/LiveEvents/BossFight/EnemiesLevel1", "Prefabs/LiveEvents/BossFight/EnemiesLevel2" };
        return panel;
    }

    [Fact]
    public void EventsPanelShowsTheRunningHordeAndBossFightAndTheNextEventEachOnItsPlanetsEnvironment()
    {
        int horde = 0, boss = 0, next = 0;
        // The two group "0" tournaments run together, while the group "1" tournament waits as the
        // next event.
        StartWithSwim(() => { horde = AddTournament(); boss = AddTournament(); next = AddTournament("1"); });
        SetEventResources(horde, "", "", "", "horde", "HordeMapConfig01");
        SetEventResources(boss, "", "", "", "bossfight", "BossFightEventMapConfig01");
        // The next event uses the second boss map config, and its background shows the level 2
        // enemies.
        SetEventResources(next, "", "", "", "bossfight", "BossFightEventMapConfig02");
        new GameObject("LeaderboardController", typeof(LeaderboardController));
        FetchTournaments();
        var panel = BuildEventsPanel();
        EngineLoop.RunFrames(2); // the menu's background scenes are up before the panel opens

        // Opening the panel fills the tiles and background scenes from the fetched events.
        panel.gameObject.SetActive(true);
        EngineLoop.RunFrames(5);

        Assert.False(panel.LoadingImage.activeSelf);
        var tiles = panel.tileContainer.GetComponentsInChildren<LiveEventsTileHandler>();
        // Tiles are expected in this order: horde, then boss fight, then next event.
        Assert.Equal(new[] { typeof(LiveEventsHordeTileHandler), typeof(LiveEventsBossFightTileHandler), typeof(LiveEventsNextEventTileHandler) },
            tiles.Select(t => t.GetType()));
        // each tile's scene holds its level's enemies and its planet's environment: all three levels are on the desert
        foreach (var (scene, enemies) in new[] { (panel.HordeBackgroundsHandler.Backgrounds[0], "EnemiesLevel1"),
            (panel.BossFightsBackgroundsHandler.Backgrounds[0], "EnemiesLevel1"), (panel.BossFightsBackgroundsHandler.Backgrounds[1], "EnemiesLevel2") })
        {
            Assert.True(scene.NoLeaderboardsCameraObject.activeSelf);
            // GetComponentsInChildren includes the root itself, so "Environment" comes first,
            // followed by the instantiated environment and enemies.
            var shown = scene.EnvironmentSceneRoot.GetComponentsInChildren<Transform>().Select(t => t.name);
            Assert.Equal(new[] { "Environment", "Environment_PLANET_DESERT(Clone)", enemies + "(Clone)" }, shown);
        }
        panel.gameObject.SetActive(false); // closed while the game data still lives (the next start's reset tears all down at once)
    }

    [Fact]
    public void SeasonEndPopupGrantsFirstPlaceItsTierAndAPlaceOutsideTheTiersTheDefault()
    {
        // The tiers start at place 1. The test expects bp 0 to receive the [1,1] tier, meaning
        // +100 gems and +30 points.
        int tid = StartWithHordeTournament("[1,1]=100 gems;[2,10]=500 coins", "[1,1]=30;[2,10]=10");
        // Two end messages are queued: place 0 at level 0, then place 20 at level 1.
        foreach (var (bp, level) in new[] { (0, 0), (20, 1) })
            GameData.Instance.AddTournamentEndMessage(new SWIMManager.TournamentEndMessage { tid = tid, bp = bp, sv = 4200,
                tcfg = new SWIMManager.TournamentCustomConfig { eventType = "HORDE", eventLevel = level } });
        var go = new GameObject("SeasonEndPopup", typeof(RectTransform));
        go.SetActive(false);
        var popup = go.AddComponent<LiveEventHordeSeasonEndPopupHandler>();
        popup.LiveEventTitleTextRef = Ui<UnityEngine.UI.Text>(go, "Title");
        popup.RankPointsPanelHandler = Ui<RankPointsHandler>(go, "RankPoints");
        popup.ContinueButtonRef = Ui<DelayedButton>(go, "Continue").gameObject;
        // The popup uses the events panel, whose rank-points handler is set to the popup's own.
        popup.LiveEventsPanelHandlerRef = BuildEventsPanel();
        popup.LiveEventsPanelHandlerRef.rankPointsHandler = popup.RankPointsPanelHandler;
        popup.PlayerBestTimeTextRef = Ui<UnityEngine.UI.Text>(go, "Time");
        popup.PlayerPointsTextRef = Ui<UnityEngine.UI.Text>(go, "Points");
        popup.PlayerPositionTextRef = Ui<UnityEngine.UI.Text>(go, "Position");
        popup.ChestRewardImageRef = Ui<UnityEngine.UI.Image>(go, "Chest");
        popup.CurrencyRewardImageRef = Ui<UnityEngine.UI.Image>(go, "Currency");
        popup.CurrencyRewardAmountTextRef = Ui<UnityEngine.UI.Text>(go, "Amount");
        popup.PopAndHideElements = new GameObject[0];
        // Balances are read before the popup opens, so only what it grants is compared afterwards.
        int gems = GameData.Instance.getGems(), coins = GameData.Instance.getCoins();

        // Activating the popup shows the first queued message.
        go.SetActive(true);
        EngineLoop.RunFrames(5);
        Assert.Equal("+100", popup.CurrencyRewardAmountTextRef.text);
        Assert.Equal("+30", popup.PlayerPointsTextRef.text);
        // Continue moves the popup on to the next message.
        popup.ContinueClicked();
        // Positions are shown one-based, so bp 20 is shown as "21".
        Assert.True(EngineLoop.RunUntil(() => popup.PlayerPositionTextRef.text == "21", 120));
        // Place 20 lies outside both tiers, and the test expects the default of 333 coins.
        Assert.Equal("+333", popup.CurrencyRewardAmountTextRef.text);
        popup.ContinueClicked();

        // Each message's reward is credited exactly once: 100 gems and 333 coins.
        Assert.Equal(gems + 100, GameData.Instance.getGems());
        Assert.Equal(coins + 333, GameData.Instance.getCoins());
    }

    [Fact]
    public void EventsPanelWithNoNextEventShowsTheRunningOneAndStopsLoading()
    {
        int horde = 0;
        // Only one group "0" tournament exists, so no next event is found.
        StartWithSwim(() => horde = AddTournament());
        SetEventResources(horde, "", "", "", "horde", "HordeMapConfig01");
        new GameObject("LeaderboardController", typeof(LeaderboardController));
        FetchTournaments();
        var panel = BuildEventsPanel();
        EngineLoop.RunFrames(2);

        panel.gameObject.SetActive(true);
        EngineLoop.RunFrames(5);

        // The loading image goes away even though no next-event tile comes.
        Assert.False(panel.LoadingImage.activeSelf);
        // The panel shows a single tile, the running horde event.
        Assert.IsType<LiveEventsHordeTileHandler>(Assert.Single(panel.tileContainer.GetComponentsInChildren<LiveEventsTileHandler>()));
        panel.gameObject.SetActive(false); // closed while the game data still lives
    }
}
