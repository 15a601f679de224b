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
        StartWithSwim(() => tid = GameServer.AddTournament(GameServer.Now - 60, 3600, new[] { 1 },
            new Dictionary<string, string> { { "group", "0" }, { "eventType", "HORDE" }, { "eventLevel", "1" } }));
        var resources = SwrveComponent.Instance.SDK.ResourceManager.UserResources;
        string prefix = "Tournament" + tid.ToString("00") + "_";
        resources["LiveEvents"] = new Swrve.SwrveResource("LiveEvents", new Dictionary<string, string> {
            { prefix + "LiveEventConfig", "HordeEvent1" }, { prefix + "Rewards", rewards }, { prefix + "RankPointsRewards", rankPoints } });
        resources["HordeEvent1"] = new Swrve.SwrveResource("HordeEvent1", new Dictionary<string, string> {
            { "EventType", eventType }, { "EventLevel", "1" }, { "MapConfig", mapConfig }, { "EventRewards", "100 coins, 5 gems" },
            { "WeaponRequirement", weaponRequirement } });
        new GameObject("LeaderboardController", typeof(LeaderboardController));
        return tid;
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

        LiveEventsController.Instance.playLiveEvent(horde);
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
}
