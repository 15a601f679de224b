using System;
using System.Collections.Generic;

/// <summary>
/// Source of tournaments and leaderboard scores (the game server, or a local fake). Each call
/// answers through its callback with a success flag and the result.
/// </summary>
public interface ILeaderboardData
{
    void GetTournaments(Action<bool, List<TournamentData>> response);
    void GetLeaderboardId(int tournamentId, Action<bool, int> response);
    void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response);
    void SetScore(int leaderboardId, int score, Action<bool> response);
    void GetScores(int leaderboardId, int firstPosition, int lastPosition, Action<bool, List<PlayerRecord>> response);
    void GetPlayerScore(int leaderboardId, Action<bool, PlayerRecord> response);
}
