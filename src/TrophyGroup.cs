/*
 * Fills a tournament reward row using the sprite tiers and icons held by the given leaderboard
 * handler. Coins and gems show the amount with a currency icon, plus rank points in a second slot.
 * Chests show only rank points and take their icon from the chest config.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrophyGroup : MonoBehaviour
{

	[Header("Reward objects")]
	public Text firstRewardValue;
	public Text secondRewardValue;
	public Image rewardIcon;

	LocalLeaderboardHandler leaderBoard;

	public void SetPlayersAndReward(TournamentReward reward, LocalLeaderboardHandler leaderBoard){
		// The leaderboard is stored before createReward, which reads its sprites.
		this.leaderBoard = leaderBoard;
		createReward(reward);
	}

	void createReward(TournamentReward rewardInfo){
		switch(rewardInfo.reward.rewardType){
			case RewardType.REWARD_COINS:				
				// FindLast takes the last tier whose startValue is below the amount. With tiers 0,
				// 100 and 500, an amount of 300 uses tier 100, and 100 itself uses tier 0 because
				// the comparison is strict.
				rewardIcon.sprite = leaderBoard.coin.FindLast(x => rewardInfo.reward.amount > x.startValue).icon;
				firstRewardValue.text = rewardInfo.reward.amount.ToString();
				firstRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.coinIcon;
				secondRewardValue.text = rewardInfo.rankPoints.ToString();
				secondRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.rpIcon;
				secondRewardValue.transform.parent.gameObject.SetActive(true);
				break;

			case RewardType.REWARD_GEMS:
				rewardIcon.sprite = leaderBoard.hc.FindLast(x => rewardInfo.reward.amount > x.startValue).icon;
				firstRewardValue.text = rewardInfo.reward.amount.ToString();
				firstRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.hcIcon;
				secondRewardValue.text = rewardInfo.rankPoints.ToString();
				secondRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.rpIcon;
				secondRewardValue.transform.parent.gameObject.SetActive(true);
				break;

			case RewardType.REWARD_CHEST:
				// For chests the first slot holds rank points and the second slot is hidden.
				firstRewardValue.text = rewardInfo.rankPoints.ToString();
				firstRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.rpIcon;
				secondRewardValue.transform.parent.gameObject.SetActive(false);
				TokenCurrencyChest chestInfo =  ChestsConfig.Instance.GetChest(rewardInfo.reward.rewardName);
				rewardIcon.sprite = chestInfo.ChestIcon;
				break;
		}
	}
}
