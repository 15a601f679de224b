using System;

/// <summary>
/// A row of a leaderboard as shown: the player's name, 1-based rank, time, whether it is the local
/// player, and how the rank moved since the last visit. A value type: callers edit a copy and write
/// it back into their list.
/// </summary>
public struct LeaderboardPlayer
{
    public string name;
    public int localPosition;
    public TimeSpan time;
    public bool isLocalPlayer;
    public LeaderboardStatus status;
}
