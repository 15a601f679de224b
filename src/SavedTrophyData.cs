/*
 * Serializable record of a trophy's progress, successful player count and claim readiness.
 */
using System;

[Serializable]
public class SavedTrophyData
{
	public int Progress;
	public int SuccessfulPlayersAmount;
	public bool ReadyToClaim;
}
