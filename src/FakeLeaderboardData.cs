/*
 * Implements the leaderboard data interface in memory with randomly generated boards and answers
 * every request through a callback. Tournament and id queries answer immediately. Score reads and
 * writes run as coroutines on a LeaderboardController found in the scene, each after a random
 * real-time delay of 0.1 to 0.5 seconds. A board is generated the first time any score request
 * uses its id, and the player's entry is located by its IsPlayer flag. When the bad-connection
 * option is on, each delayed request fails about one time in three.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FakeLeaderboardData : ILeaderboardData
{
    Dictionary<int, List<PlayerRecord>> leaderboards = new Dictionary<int, List<PlayerRecord>>();
    /// <summary>
    /// End times per board; the routines test this dictionary, not leaderboards, to decide whether
    /// a board still has to be generated.
    /// </summary>
    Dictionary<int, long> leaderboardEndTimes = new Dictionary<int, long>();
    LeaderboardController controller;
    bool fakeBadConnection = false;

    public FakeLeaderboardData()
    {
        // The coroutines below run on this controller, so one must exist in the scene when this
        // object is built; it is looked up only here.
        controller = UnityEngine.Object.FindObjectOfType<LeaderboardController>();
    }

    public FakeLeaderboardData(bool fakeBadConnection)
        : this()
    {
        this.fakeBadConnection = fakeBadConnection;
    }

    public void GetTournaments(Action<bool, List<TournamentData>> response)
    {
        List<TournamentData> fakeData = new List<TournamentData>();

        TournamentData timed = new TournamentData();
        timed.TournamentId = 1;
        timed.BoardId = 1;
        // One 24-hour tournament (86400 seconds) starting now, with tournament id and board id
        // both 1.
        timed.Duration = 24 * 60 * 60;
        timed.StartTime = Utils.getSystemTimestamp();
        timed.Group = 0;

        fakeData.Add(timed);

        response(true, fakeData);
    }

    public void GetLeaderboardId(int tournamentId, Action<bool, int> response)
    {
        // The tournament id is returned unchanged as the leaderboard id.
        response(true, tournamentId);
    }

    public void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response)
    {
        response(true, 1);
    }

    void CreateLeaderboard(int leaderboardId)
    {
        // Board 1 gets 20 entries; any other id gets 1000.
        int playerCount = leaderboardId == 1 ? 20 : 1000;

        List<PlayerRecord> list = new List<PlayerRecord>();

        int playerPosition = UnityEngine.Random.Range(0, playerCount);

        for (int i = 0; i < playerCount; i++)
        {
            PlayerRecord player = new PlayerRecord();
            player.Score = UnityEngine.Random.Range(0, 100000);
            list.Add(player);
        }

        // Sorted by ascending score, so Position 0 holds the lowest score; OrderBy is stable, so
        // tied scores keep their generation order.
        list = list.OrderBy(x => x.Score).ToList();

        for (int i = 0; i < list.Count; i++)
        {
            list[i].Position = i;
            // The random index is applied after sorting, so the player gets a random rank and
            // whatever generated score landed there.
            list[i].IsPlayer = (i == playerPosition) ? true : false;
            list[i].Name = (i != playerPosition) ? PlayerNameGenerator.GenerateNewPlayerName() : GameData.Instance.getPlayerName();
        }

        leaderboards.Add(leaderboardId, list);

        // Rounds the current timestamp up to the next multiple of 100000, e.g. 1234567 gives
        // 1300000, and an exact 1200000 also moves on to 1300000.
        leaderboardEndTimes.Add(leaderboardId, ((Utils.getSystemTimestamp() / 100000) + 1) * 100000);
    }

    public void GetPlayerScore(int leaderboardId, Action<bool, PlayerRecord> response)
    {
        controller.StartCoroutine(ReturnPlayerScoreRoutine(leaderboardId, response));
    }

    IEnumerator ReturnPlayerScoreRoutine(int leaderboardId, Action<bool, PlayerRecord> response)
    {
        yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0.1f, 0.5f));
        // The integer Range(0, 3) yields 0, 1 or 2, so the failure branch runs with a probability
        // of one third.
        if (fakeBadConnection && UnityEngine.Random.Range(0, 3) == 0)
        {
            response(false, null);
        }
        else
        {
            if (!leaderboardEndTimes.ContainsKey(leaderboardId))
                CreateLeaderboard(leaderboardId);

            response(true, leaderboards[leaderboardId].FirstOrDefault(x => x.IsPlayer));
        }
    }

    public void GetScores(int leaderboardId, int firstPosition, int lastPosition, Action<bool, List<PlayerRecord>> response)
    {
        controller.StartCoroutine(ReturnScoresRoutine(leaderboardId, firstPosition, lastPosition, response));
    }

    IEnumerator ReturnScoresRoutine(int leaderboardId, int firstPosition, int lastPosition, Action<bool, List<PlayerRecord>> response)
    {
        yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0.1f, 0.5f));
        if (fakeBadConnection && UnityEngine.Random.Range(0, 3) == 0)
        {
            response(false, null);
        }
        else
        {
            if (!leaderboardEndTimes.ContainsKey(leaderboardId))
                CreateLeaderboard(leaderboardId);

            // Both bounds are inclusive; a range that reaches past the board simply returns fewer
            // entries or none.
            var list = leaderboards[leaderboardId].Where(x => x.Position >= firstPosition && x.Position <= lastPosition).ToList();
            response(true, list);
        }
    }

    public void SetScore(int leaderboardId, int score, Action<bool> response)
    {
        controller.StartCoroutine(SetScoreRoutine(leaderboardId, score, response));
    }

    IEnumerator SetScoreRoutine(int leaderboardId, int score, Action<bool> response)
    {
        yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0.1f, 0.5f));
        if (fakeBadConnection && UnityEngine.Random.Range(0, 3) == 0)
        {
            response(false);
        }
        else
        {

            if (!leaderboardEndTimes.ContainsKey(leaderboardId))
                CreateLeaderboard(leaderboardId);

            var player = leaderboards[leaderboardId].FirstOrDefault(x => x.IsPlayer);
            // Only the player's score changes, but the whole list is re-sorted and renumbered so
            // later GetScores ranges show the new rank.
            player.Score = score;

            //refresh leaderboard ordering
            leaderboards[leaderboardId] = leaderboards[leaderboardId].OrderBy(x => x.Score).ToList();

            for (int i = 0; i < leaderboards[leaderboardId].Count; i++)
                leaderboards[leaderboardId][i].Position = i;

            response(true);
        }
    }
}
