/*
 * Plain data holders for tournament results and tournament descriptions; TournamentData can also
 * be filled from the social service's tournament record.
 */
using UnityEngine;

public class TournamentResult
{
    public int TournamentId;
    public int BoardId;
    public int PlayerScore;
    public int PlayerPosition;
}

public class TournamentData
{
    public int RoomId;
    public int BoardId;
    public int TournamentId;
    public int FirstAvailableLeagueId;
    public long StartTime;
    public long Duration;
    public int Group;

    public TournamentData()
    {

    }
    public TournamentData(Swim.Social.SCTournamentData td)
    {
        BoardId = td.BoardId;
        RoomId = td.RoomId;
        TournamentId = td.Id;
        StartTime = td.StartTime;
        Duration = td.RoomTimeSpan;
        // -1 marks a tournament that has no leagues.
        if (td.LeaguesCount > 0)
            FirstAvailableLeagueId = td.GetLeagueAtIndex(0).Id;
        else
            FirstAvailableLeagueId = -1;

        Group = 0;
        // Group ends up 0 when the "group" config value does not parse, because TryParse writes 0
        // on failure.
        int.TryParse(td.GetConfigValue("group"), out Group);
    }
}
