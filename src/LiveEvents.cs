/*
 * Serializable data for live events: a reward that is either a currency amount or a single chest,
 * and an event's timing, ids, requirements, entry fee, difficulty and per-tier rewards.
 */
using System.Collections.Generic;

[System.Serializable]
public class LiveEventReward {
	public RewardType rewardType;
	public string chestName;
	public int amount;

	/// <summary>
	/// Any currency other than GEMS becomes a coins reward; the empty chestName is what the tile
	/// handlers test to tell chests apart.
	/// </summary>
	public LiveEventReward(int amount, GameCurrency currency) {
		this.rewardType = currency == GameCurrency.GEMS ? RewardType.REWARD_GEMS : RewardType.REWARD_COINS;
		this.amount = amount;
		this.chestName = string.Empty;
	}

	/// <summary>
	/// A chest reward is always a single chest.
	/// </summary>
	public LiveEventReward(string chestName) {
		this.rewardType = RewardType.REWARD_CHEST;
		this.chestName = chestName;
		this.amount = 1;
	}
}

[System.Serializable]
public class LiveEvent {   
    public string resourceName;

	public string eventType;

	public int eventLevel;
	public long startTimestamp;
	public long endTimestamp;

	public int tournamentId;
	public int globalLeaderboardId;
	public int leagueId;

	public int requiredPlayerLevel;

	public GameCurrency entranceFeeCurrency;
	public int entranceFeeCost;
	public bool firstEntryForFree;

	public float difficultyDamageMultiplier;
	public float difficultyHealthMultiplier;
	public float xpMultiplierForEnemies;

	public string requiredWeaponName;
	public WeaponIds requiredWeaponId;
	public int requiredWeaponLevel;
	public string mapConfig;
	public LiveEventLevelConfig levelConfig;
	public string hordeSWRVEConfig;

	/// <summary>
	/// Read by index together with rankPointsRewards, so that list needs an entry for every reward.
	/// </summary>
	public List<LiveEventReward> rewards = new List<LiveEventReward>();
	public List<int> rankPointsRewards = new List<int> ();

	/// <summary>
	/// "50 GEMS" gives a fee of 50 gems, and a failed parse leaves 0. When the first entry is free
	/// and no live event has been played, the cost is 0, but the currency is still read from the
	/// string.
	/// </summary>
	public void setEntranceFeeFromString(string entranceFeeString) {

		if (firstEntryForFree && GameData.Instance.getLiveEventPlayedCount() == 0) {
			entranceFeeCost = 0;
		} else {
			int.TryParse(entranceFeeString.Split(' ')[0], out entranceFeeCost);
		}

		entranceFeeCurrency = entranceFeeString.ToUpper().Contains("GEMS") ? GameCurrency.GEMS : GameCurrency.COINS;
	}
}
