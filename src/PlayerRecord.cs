/*
 * Plain data holder for one leaderboard row, filled by the leaderboard data sources.
 */
using UnityEngine;

public class PlayerRecord
{
    public string Name;
    public int Position;
    public int Score;
    public bool IsPlayer;

    public uint AccountId;
}
