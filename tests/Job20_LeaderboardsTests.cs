/*
 * Tests the leaderboards against LeaderboardController and a UI assembled in code: a row prefab, a
 * tournament board prefab with its reward group, and the panel that holds both boards. Controller
 * calls report through callbacks, so Wait turns each into a plain return by running engine frames
 * until the callback fires. Tournaments come from Job21_LiveEventsTests.StartWithHordeTournament,
 * and the console words lbfake and lbreal switch the static UseFakeData flag. Two tests need no UI
 * at all: player name generation and ghost skill picks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job20_LeaderboardsTests
{
    /// <summary>
    /// Parents without keeping world position, so the child takes local coordinates under its
    /// parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static Text Label(GameObject parent, string name) { return Child(parent, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>(); }

    /// <summary>A leaderboard row as the menu's row prefab holds it.</summary>
    static GameObject RowPrefab()
    {
        // A 600 by 100 row with name, time and rank labels, up and down icons, and an Image
        // background, all wired to LeaderboardPlayerHandler.
        var row = EngineLoop.CreatePrefab("LeaderboardPlayer");
        row.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        var h = row.AddComponent<LeaderboardPlayerHandler>();
        h.Name = Label(row, "Name"); h.Time = Label(row, "Time"); h.Rank = Label(row, "Rank");
        h.DecreaseIcon = Child(row, "Down"); h.IncreaseIcon = Child(row, "Up");
        h.Background = row.AddComponent<Image>();
        return row;
    }

    /// <summary>The leaderboards panel of the menu: tabs, the tournament board (built from its prefab) and the global board.</summary>
    static LeaderboardHandler Panel(int tournamentId, int boardId)
    {
        var row = RowPrefab();
        var group = EngineLoop.CreatePrefab("LocalGroup");
        group.AddComponent<RectTransform>(); group.AddComponent<Image>();
        var tg = group.AddComponent<TrophyGroup>();
        // The reward group shows an icon and two values, and each value label carries its own
        // child icon image.
        tg.rewardIcon = Child(group, "Icon", typeof(Image)).GetComponent<Image>();
        var slot1 = Child(group, "Slot1"); var slot2 = Child(group, "Slot2");
        tg.firstRewardValue = Label(slot1, "Value1"); Child(tg.firstRewardValue.gameObject, "Icon", typeof(Image));
        tg.secondRewardValue = Label(slot2, "Value2"); Child(tg.secondRewardValue.gameObject, "Icon", typeof(Image));

        var localPrefab = EngineLoop.CreatePrefab("LocalLeaderboard");
        localPrefab.AddComponent<RectTransform>();
        localPrefab.AddComponent<ScrollRectExtended>();
        var local = localPrefab.AddComponent<LocalLeaderboardHandler>();
        local.contentPanel = Child(localPrefab, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
        local.playersContainer = Child(local.contentPanel.gameObject, "Players", typeof(RectTransform)).GetComponent<RectTransform>();
        local.PlayerPrefab = row; local.trophyGroup = group;
        // A single icon entry starting at 0; coin and hc hold separate lists that share that
        // entry.
        var icons = new List<LocalLeaderboardHandler.rewardCurrencyIcon> { new LocalLeaderboardHandler.rewardCurrencyIcon { startValue = 0, icon = new Sprite() } };
        local.coin = icons; local.hc = new List<LocalLeaderboardHandler.rewardCurrencyIcon>(icons);
        local.LeaderboardAnimation = localPrefab.AddComponent<LeaderboardAnimation>();
        local.LeaderboardAnimation.ScrollRect = localPrefab.GetComponent<ScrollRectExtended>();
        local.LeaderboardAnimation.ScrollContent = local.contentPanel;

        var panel = new GameObject("LeaderboardsPanel");
        // The panel stays inactive while its fields and ids are set and is switched on only at the
        // end, so its enable logic sees a complete setup.
        panel.SetActive(false);
        var handler = panel.AddComponent<LeaderboardHandler>();
        handler.LocalLeaderboardPrefab = localPrefab;
        handler.LocalLeaderboardParent = Child(panel, "LocalParent");
        handler.Global = Child(panel, "Global");
        handler.GlobalPlayerPanel = Child(handler.Global, "GlobalPlayers");
        handler.PlayerPrefab = row;
        handler.Throbber = Child(panel, "Throbber");
        // The player's own global row, instantiated from the same row prefab and hidden until the
        // global tab shows it.
        handler.GlobalPlayingPlayer = UnityEngine.Object.Instantiate(row, handler.Global.transform).GetComponent<LeaderboardPlayerHandler>();
        handler.GlobalPlayingPlayer.gameObject.SetActive(false);
        handler.SetTournamentId(tournamentId);
        handler.SetLocalLeaderboardId(boardId);
        panel.SetActive(true);
        return handler;
    }

    /// <summary>
    /// Hands the call a completion that stores the result, then runs up to 300 frames until it
    /// fires, and fails the test if it never does.
    /// </summary>
    static T Wait<T>(System.Action<System.Action<T>> call)
    {
        T result = default(T); bool done = false;
        call(r => { result = r; done = true; });
        Assert.True(EngineLoop.RunUntil(() => done, 300));
        return result;
    }

    [Fact]
    public void TournamentScoreGoesToTheServerAndShowsOnTheTournamentBoard()
    {
        int tid = Job21_LiveEventsTests.StartWithHordeTournament("[1,1]=100 gems;[2,10]=500 coins", "[1,1]=30");
        var controller = LeaderboardController.Instance;

        // Joining returns the tournament's board id, which GetLeaderboardId must then report
        // again.
        int board = Wait<int>(done => controller.JoinTournament(tid, 1, (ok, id) => { Assert.True(ok); done(id); }));
        Assert.True(board > 0);
        Assert.Equal(board, Wait<int>(done => controller.GetLeaderboardId(tid, (ok, id) => done(id))));
        Assert.True(Wait<bool>(done => controller.setScore(board, 6543, ok => done(ok))));
        var me = Wait<PlayerRecord>(done => controller.getPlayerScore(board, (ok, rec) => done(rec)));
        Assert.Equal(6543, me.Score);
        Assert.True(me.IsPlayer);

        var handler = Panel(tid, board);
        EngineLoop.RunFrames(60);

        var rows = handler.local.playersContainer.GetComponentsInChildren<LeaderboardPlayerHandler>();
        var row = Assert.Single(rows);
        Assert.Equal("1", row.Rank.text);
        // The score is shown as a time in hundredths of a second: 6543 is 65.43 seconds, shown as
        // 01:05.43.
        Assert.Equal("01:05.43", row.Time.text);
        Assert.Equal(GameData.Instance.getPlayerName(), row.Name.text);
        var group = Assert.Single(handler.local.contentPanel.GetComponentsInChildren<TrophyGroup>());
        // The rank-1 entries of the two reward strings, 100 and 30, fill the group's two values.
        Assert.Equal("100", group.firstRewardValue.text);
        Assert.Equal("30", group.secondRewardValue.text);
        Assert.False(handler.Throbber.activeSelf);
    }

    [Fact]
    public void RowsShowWhoMovedSinceTheLastVisit()
    {
        int tid = Job21_LiveEventsTests.StartWithHordeTournament();
        var handler = Panel(tid, 0);
        handler.SetLocalLeaderboardId(77);
        EngineLoop.RunFrames(2);
        // Builds a record whose score is 100 times its position.
        System.Func<uint, int, PlayerRecord> rec = (id, pos) => new PlayerRecord { AccountId = id, Position = pos, Name = "P" + id, Score = 100 * pos };

        handler.OverridePlayers(new List<PlayerRecord> { rec(1, 0), rec(2, 1), rec(3, 2) });
        handler.ClearLocalResultsContent();
        // The second listing changes the order: P3 moves from position 2 to 0, P1 from 0 to 1, and
        // P2 from 1 to 2.
        handler.OverridePlayers(new List<PlayerRecord> { rec(3, 0), rec(1, 1), rec(2, 2) });
        EngineLoop.RunFrames(2);

        // The first three rows in the container belong to the first listing; the next three belong
        // to the second.
        var rows = handler.local.playersContainer.GetComponentsInChildren<LeaderboardPlayerHandler>().Skip(3).ToList();
        Assert.Equal(new[] { "P3", "P1", "P2" }, rows.Select(r => r.Name.text));
        // Only P3 rose, so only its row shows the increase icon; the two rows that dropped show
        // the decrease icon.
        Assert.Equal(new[] { true, false, false }, rows.Select(r => r.IncreaseIcon.activeSelf));
        Assert.Equal(new[] { false, true, true }, rows.Select(r => r.DecreaseIcon.activeSelf));
    }

    [Fact]
    public void GeneratedNamesHaveTwoOrThreeDistinctSyllables()
    {
        for (int i = 0; i < 50; i++)
        {
            string name = PlayerNameGenerator.GenerateNewPlayerName();
            Assert.InRange(name.Length, 4, 6);
            // Names are read as two-letter syllables; with name.Length / 2, a five-letter name
            // yields two syllables and its last letter is left out.
            var syllables = Enumerable.Range(0, name.Length / 2).Select(k => name.Substring(2 * k, 2)).ToList();
            Assert.Equal(syllables.Count, syllables.Distinct().Count());
        }
    }

    [Fact]
    public void GhostSkillsAreDistinctAndWithinTheGhostLevel()
    {
        EngineLoop.Reset();
        var ghosts = new GameObject("GhostController").AddComponent<GhostController>();
        ghosts.skills = new List<GhostController.GhostSkillConfig> {
            new GhostController.GhostSkillConfig { skillId = SkillIds.PLAYER_SKILL_GRENADE, levelRequired = 1, weight = 1 },
            new GhostController.GhostSkillConfig { skillId = SkillIds.PLAYER_SKILL_TURRET_BASIC, levelRequired = 1, weight = 3 },
            new GhostController.GhostSkillConfig { skillId = SkillIds.PLAYER_SKILL_AIR_STRIKE, levelRequired = 5, weight = 100 } };

        for (int i = 0; i < 20; i++)
        {
            // With 2 as the level argument, the air strike, which needs level 5, is never picked
            // despite its weight of 100; only two skills qualify, so asking for three yields
            // exactly those two.
            var picked = ghosts.pickRandomSkills(2, 3);
            Assert.Equal(new[] { SkillIds.PLAYER_SKILL_TURRET_BASIC, SkillIds.PLAYER_SKILL_GRENADE }.OrderBy(x => x), picked.OrderBy(x => x));
        }
        // With 9 as the level argument all three skills qualify, yet a request for one returns
        // one.
        Assert.Single(ghosts.pickRandomSkills(9, 1));
    }

    [Fact]
    public void FakeDataTypedAtTheConsoleServesAGeneratedBoardThatReordersOnAScore()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        new GameObject("LeaderboardController", typeof(LeaderboardController));
        EngineLoop.RunFrames(1);
        try
        {
            // Typing lbfake turns on UseFakeData and leaves no controller instance, so a new one
            // is created right after.
            GameRun.Type("lbfake");
            Assert.True(LeaderboardController.UseFakeData);
            Assert.Null(LeaderboardController.Instance);
            new GameObject("LeaderboardController", typeof(LeaderboardController)); // as the menu loads it
            var controller = LeaderboardController.Instance;

            var tournaments = Wait<List<TournamentData>>(done => controller.GetTournaments((ok, list) => done(list)));
            // The single fake tournament lasts 24 * 60 * 60 = 86400 seconds.
            Assert.Equal(24 * 60 * 60, Assert.Single(tournaments).Duration);
            var board = Wait<List<PlayerRecord>>(done => controller.getScores(1, 0, 100, (ok, list) => done(list)));
            Assert.Equal(20, board.Count);
            Assert.Equal(GameData.Instance.getPlayerName(), Assert.Single(board, r => r.IsPlayer).Name);
            // Scores never decrease from one row to the next.
            Assert.True(board.Zip(board.Skip(1), (a, b) => a.Score <= b.Score).All(x => x));

            Assert.True(Wait<bool>(done => controller.setScore(1, 100000, ok => done(ok))));
            // A score of 100000 moves the player to position 19, the last of the 20 rows counting
            // from zero, since scores rise down the board.
            Assert.Equal(19, Wait<PlayerRecord>(done => controller.getPlayerScore(1, (ok, rec) => done(rec))).Position);
        }
        finally
        {
            // lbreal in finally turns fake data off even when an assertion fails.
            GameRun.Type("lbreal");
        }
        Assert.False(LeaderboardController.UseFakeData);
    }

    [Fact]
    public void GlobalTabListsTheTopScoresAndThePlayersOwnRow()
    {
        int tid = Job21_LiveEventsTests.StartWithHordeTournament();
        const int globalBoard = 7;
        // 9000 on global board 7 reads as 01:30.00, that is 90.00 seconds, in the global row
        // checked below.
        Assert.True(Wait<bool>(done => LeaderboardController.Instance.setScore(globalBoard, 9000, ok => done(ok))));
        var handler = Panel(tid, 0);
        handler.SetGlobalLeaderboardId(globalBoard);
        EngineLoop.RunFrames(2);

        // false selects the global tab; the throbber shows one frame later while scores load and
        // is gone after 60 more frames.
        handler.ChangeHeaderToLocal(false);
        EngineLoop.RunFrames(1);
        Assert.True(handler.Throbber.activeSelf);
        EngineLoop.RunFrames(60);

        Assert.False(handler.local.gameObject.activeSelf);
        Assert.True(handler.Global.activeSelf);
        var row = Assert.Single(handler.GlobalPlayerPanel.GetComponentsInChildren<LeaderboardPlayerHandler>());
        Assert.Equal("01:30.00", row.Time.text);
        Assert.True(handler.GlobalPlayingPlayer.gameObject.activeSelf);
        Assert.Equal("1", handler.GlobalPlayingPlayer.Rank.text);
        Assert.False(handler.Throbber.activeSelf);
    }
}
