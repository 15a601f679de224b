/*
 * Serializable reward made of a type, a name and an amount. It can be built empty, from a currency
 * and amount, or by parsing a reward name such as "50 coins".
 */
using System;

using UnityEngine;

[Serializable]
	public class CustomReward
	{
		public RewardType rewardType;
		public string rewardName;
		public int amount;

		
		public CustomReward()
		{
			this.rewardType = RewardType.REWARD_NONE;
			this.amount = 0;
			this.rewardName = string.Empty;
		}

		
		public CustomReward(GameCurrency currency, int amount)
		{
			// Any currency other than GEMS becomes a coin reward.
			this.rewardType = currency == GameCurrency.GEMS ? RewardType.REWARD_GEMS : RewardType.REWARD_COINS;
			this.amount = amount;
			this.rewardName = string.Empty;
		}

		
		public CustomReward(string rewardName)
		{
			// The field keeps the name exactly as passed. Only the parameter is upper-cased and
			// trimmed for parsing below, so getChestFilename uses the original spelling. A null
			// name throws at ToUpper.
			this.rewardName = rewardName;
			rewardType = RewardType.REWARD_NONE;
			amount = 0;
			rewardName = rewardName.ToUpper().Trim();
			if (rewardName == string.Empty)
			{
				return;
			}
			
			amount = 1;
			int amountCoins = 1;
			// The amount comes from the first space-separated token: "50 COINS" gives 50. If the
			// token is not a number, TryParse leaves 0, so "COINS" alone gives 0.
			int.TryParse(rewardName.Split(' ')[0], out amountCoins);

			// COINS is tested before GEMS, so a name containing both counts as coins. Skill and
			// chest rewards keep an amount of 1.
			if (rewardName.Contains("COINS"))
			{
				rewardType = RewardType.REWARD_COINS;
				amount = amountCoins;
			}
			else if (rewardName.Contains("GEMS"))
			{
				rewardType = RewardType.REWARD_GEMS;
				amount = amountCoins;
			}
			else if (rewardName.StartsWith("SKILL_"))
			{
				rewardType = RewardType.REWARD_SKILL;
			}
			else
			{
				rewardType = RewardType.REWARD_CHEST;
			}
		}
		
		
		/// <summary>
		/// Only chest rewards map to a resource path; every other type returns an empty string.
		/// </summary>
		public string getChestFilename()
		{
			if (rewardType == RewardType.REWARD_CHEST)
			{
				return "Config/TokenCurrencyChests/" + rewardName;
			}
			return string.Empty;
		}
	}
