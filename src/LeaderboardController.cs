/*
 * Routes leaderboard and tournament requests to a data source chosen when the singleton wakes: the
 * fake source when the static flag is set, otherwise the SWIM-backed one. Most public methods log
 * a Crashlytics breadcrumb and forward their arguments and callback to that source, so their
 * results arrive only through the callback. Console commands parse text arguments into the same
 * public calls. Two of them flip the static flag, tear down the instance and reload the main menu
 * so that a fresh instance picks the other source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class LeaderboardController : MonoBehaviour
{
    public delegate void GeneralResponseDelegate(bool success);
    public delegate void PlayerRecordDelegate(bool success, PlayerRecord playerRecord);
    public delegate void RecordListDelegate(bool success, List<PlayerRecord> recordList);

	/// <summary>
	/// Set once in Awake and never replaced on this instance. Every forwarding method dereferences
	/// it, so none may run before Awake.
	/// </summary>
	private ILeaderboardData Data { get; set; }

	public static bool UseFakeData
	{
		get { return useFakeData; }
	}

    private static LeaderboardController _instance;
	/// <summary>
	/// Static so it outlives a destroyed instance. It is read only in Awake, so a change takes
	/// effect only when a new controller wakes.
	/// </summary>
	private static bool useFakeData = false;

    public static LeaderboardController Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Keeps one controller alive across scene loads. A later copy destroys its own GameObject and
    /// returns before choosing a data source or registering console commands.
    /// </summary>
    void Awake()
    {
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);

        if(useFakeData)
            Data = new FakeLeaderboardData();
        else
            Data = new SWIMLeaderboardData();


        ConsoleCommandManager.RegisterConsoleCommand("lbgetid", consoleGetLeaderboardId, "Get leaderboard id");
        ConsoleCommandManager.RegisterConsoleCommand("lblist", consoleGetTournaments, "Lists all tournaments");
        ConsoleCommandManager.RegisterConsoleCommand("lbget", consoleGetLeaderboardRecords, "Get leaderboard records (id, from, to)");
        ConsoleCommandManager.RegisterConsoleCommand("lbset", consoleSetLeaderboardScore, "lbset [gametype] [score] - Sets given score for player in SWIM leaderboards for given game type");
        ConsoleCommandManager.RegisterConsoleCommand("lbme", consoleGetPlayerScore, "Get your score for game type");
        ConsoleCommandManager.RegisterConsoleCommand("lbgetres", consoleGetMessages, "Get messages/results about tournament end");
        ConsoleCommandManager.RegisterConsoleCommand("lbclres", consoleClearMessages, "Clear messages/results about tournament end for given tournament id");
        ConsoleCommandManager.RegisterConsoleCommand("lbfake", consoleLeaderboardFake, "Switch to use fake leaderboard data");
        ConsoleCommandManager.RegisterConsoleCommand("lbreal", consoleLeaderboardReal, "Switch to use real/swim leaderboard data");
    }

    /// <summary>
    /// Clearing _instance at once matters because Unity's Destroy is deferred, so the object would
    /// otherwise still test true and the next controller's Awake would destroy itself instead of
    /// building the fake source.
    /// </summary>
    void consoleLeaderboardFake(string obj)
	{
		useFakeData = true;
		Destroy(gameObject);
		_instance = null;
		TransitionManager.Instance.transitionTo("MainMenu");
	}

    void consoleLeaderboardReal(string obj)
	{
		useFakeData = false;
		Destroy(gameObject);
		_instance = null;
		TransitionManager.Instance.transitionTo("MainMenu");
	}

    /// <summary>
    /// The whole argument must be one integer; int.Parse throws on anything else.
    /// </summary>
    void consoleClearMessages(string str)
    {
        int tourId = int.Parse(str);
        GameData.Instance.RemoveTournamentMessages(tourId);
    }

    void consoleGetMessages(string obj)
    {
        var messages = GameData.Instance.GetTournamentEndMessages();
        foreach (var message in messages)
        {
        }
    }

    void consoleGetPlayerScore(string str)
    {
        int gameType = int.Parse(str);
        int leaderboardId =
            gameType;
        getPlayerScore(leaderboardId, (success, playerRecord) =>
        {
        });
    }

    void consoleSetLeaderboardScore(string str)
    {
        var split = str.Split(' ');
        // Expects two space-separated integers, e.g. "3 1500" gives game type 3 and score 1500.
        // Fewer than two values makes the indexing throw, and a doubled space yields an empty part
        // that int.Parse rejects.
        var ints = split.Select(int.Parse).ToArray();
        int gameType = ints[0];
        int score = ints[1];
        //We use gameType as leaderboardId
        int leaderboardId = gameType;
        setScore(leaderboardId, score, (success) =>
        {
        });
    }

    void consoleGetLeaderboardRecords(string args)
    {
        var split = args.Split(' ');
        // Needs three integers in order: leaderboard id, first position and last position, e.g. "7
        // 1 10".
        var ints = split.Select(int.Parse).ToArray();

        int leaderboardId = ints[0];
        int first = ints[1];
        int last = ints[2];

        getScores(leaderboardId, first, last, (success, recordList) =>
        {
            for (int i = 0; i < recordList.Count; i++)
            {
            }
        });
    }

    void consoleGetLeaderboardId(string str)
    {
        // If parsing fails, TryParse overwrites id with 0, so the -1 set above is never what gets
        // sent.
        int id = -1;
		int.TryParse(str, out id);

        GetLeaderboardId(id, (success, leaderboardId) =>
        {
        });
    }

    void consoleGetTournaments(string str)
    {
        GetTournaments((success, tournaments) =>
        {
            for (int i = 0; i < tournaments.Count; i++)
            {
            }
        });
    }


    public void GetTournaments(Action<bool, List<TournamentData>> response)
    {
        CrashlyticsHelper.Log("LeaderboardController::GetTournaments()");
        Data.GetTournaments(response);
    }

    public void GetLeaderboardId(int tournamentId, Action<bool, int> response)
    {
        CrashlyticsHelper.Log("LeaderboardController::GetLeaderboardId()");
        Data.GetLeaderboardId(tournamentId, response);
    }

    public void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response)
    {
        CrashlyticsHelper.SetKeyValue("PlayerJoinedTournament", true);
        CrashlyticsHelper.Log("LeaderboardController::JoinTournament()");
        Data.JoinTournament(tournamentId, leagueId, response);
    }

    public void setScore(int leaderboardId, int score, GeneralResponseDelegate response)
    {
        CrashlyticsHelper.SetKeyValue("PlayerScoreSent", true);
        CrashlyticsHelper.Log("LeaderboardController::setScore()");
        // The data source takes Action<bool>, so the named delegate is wrapped in a lambda rather
        // than passed directly.
        Data.SetScore(leaderboardId, score, (s) => { response(s); });
    }

    public void getScores(int leaderboardId, int firstPosition, int lastPosition, RecordListDelegate response)
    {
        CrashlyticsHelper.Log("LeaderboardController::getScores()");
        Data.GetScores(leaderboardId, firstPosition, lastPosition, (s, list) => { response(s, list); });
    }

    public void getPlayerScore(int leaderboardId, PlayerRecordDelegate response)
    {
        CrashlyticsHelper.Log("LeaderboardController::getPlayerScore()");
        Data.GetPlayerScore(leaderboardId, (s, pos) => { response(s, pos); });
    }

    /// <summary>
    /// Unlike the other queries this is synchronous and does not go through Data, so the fake/real
    /// switch does not affect it.
    /// </summary>
    public List<TournamentReward> getTournamentRewards(int tournamentId)
    {
        return LiveEventsController.getTournamentRewards(tournamentId);
    }
}
