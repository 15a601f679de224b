/*
 * Shows the player's progress toward the next campaign star chest and lets them claim it once
 * their star count meets the requirement. UpdateReward reads the claimed-chest count and the star
 * count from GameData, and picks the chest config through getRewardedChestIndex. It then fills in
 * the texts, the claim notification and the matching chest preview. A successful claim hands the
 * chest's reward to the opening panel, raises the claimed count and sets the panel's continue
 * action to refresh this display. Without enough stars, the contents hint is shown and its timed
 * destroy is restarted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChapterChestRewardUIHandler : MonoBehaviour
{
	public Text StarsAmountText;

	public GameObject ChestContentsHint;

	public WaitAndDestroy ChestWaitAndDestroy;

	public ChestOpeningPanelHandler ChestOpeningPanelHandler;

	public GameObject ClaimNotification;

	public Text CoinsAmountText;

	public Text CardsAmountText;

	public Text StarsMissingText;

	public List<GameObject> ChestsPreviews;

	private void OnEnable()
	{
		UpdateReward();
	}

	public void UpdateReward()
	{
		bool canClaim = canChestBeClaimed();
		StarsRewardChest chestToClaim = getChestToClaim();
		int claimedCampaignChestsAmount = GameData.Instance.GetClaimedCampaignChestsAmount();
		// Only the first scaling entry feeds the coin and card amounts shown here.
		ChestRewardScalling chestRewardScalling = chestToClaim.ChestReward.RewardsScalling[0];
		StarsAmountText.text = GameData.Instance.getStarsCount() + "/" + getAmountOfStarsRequired(claimedCampaignChestsAmount);
		CoinsAmountText.text = chestRewardScalling.CoinsAmount.ToString();
		CardsAmountText.text = chestRewardScalling.TotalTokenAmount.ToString();
		StarsMissingText.text = Localizer.text("YOU_NEED") + (getAmountOfStarsRequired(claimedCampaignChestsAmount) - GameData.Instance.getStarsCount());
		ClaimNotification.SetActive(canClaim);
		StarsAmountText.gameObject.SetActive(!canClaim);
		for (int i = 0; i < ChestsPreviews.Count; i++)
		{
			// A preview shows only when its GameObject name equals the chest reward asset's name,
			// so preview objects must be named after the chest configs.
			ChestsPreviews[i].SetActive(chestToClaim.ChestReward.name.Equals(ChestsPreviews[i].name));
		}
	}

	private StarsRewardChest getChestToClaim()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		int rewardedChestIndex = getRewardedChestIndex();
		return campaign.ChestRewards[rewardedChestIndex];
	}

	/// <summary>
	/// Past the configured list, the requirement keeps rising linearly by the step between the last
	/// two entries. For example, with five entries ending 40 and 50 and chestIndex 6,
	/// chestsPastLast is 2 and the step is 10, giving 2 * 10 + 50 = 70.
	/// </summary>
	private int getAmountOfStarsRequired(int chestIndex)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		if (chestIndex < campaign.ChestRewards.Count)
		{
			return campaign.ChestRewards[chestIndex].StarsAmount;
		}
		int chestsPastLast = chestIndex - campaign.ChestRewards.Count + 1;
		int lastStarsAmount = campaign.ChestRewards[campaign.ChestRewards.Count - 1].StarsAmount;
		int secondLastStarsAmount = campaign.ChestRewards[campaign.ChestRewards.Count - 2].StarsAmount;
		int starsStep = lastStarsAmount - secondLastStarsAmount;
		return chestsPastLast * starsStep + lastStarsAmount;
	}

	private int getRewardedChestIndex()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		// The index is clamped, so once every configured chest is claimed, the last chest's
		// rewards and preview are reused while the star requirement keeps growing from the
		// unclamped count.
		return Mathf.Min(GameData.Instance.GetClaimedCampaignChestsAmount(), campaign.ChestRewards.Count - 1);
	}

	private bool canChestBeClaimed()
	{
		StarsRewardChest chestToClaim = getChestToClaim();
		int starsCount = GameData.Instance.getStarsCount();
		int claimedCampaignChestsAmount = GameData.Instance.GetClaimedCampaignChestsAmount();
		int amountOfStarsRequired = getAmountOfStarsRequired(claimedCampaignChestsAmount);
		return amountOfStarsRequired <= starsCount;
	}

	protected virtual void OnDisable()
	{
		// Hides the hint so it is not already open the next time the panel is enabled.
		ChestContentsHint.SetActive(false);
	}

	public void ClaimButtonClicked()
	{
		if (canChestBeClaimed())
		{
			Debug.Log("devlog--ChapeterChestRewardUIHandler--可以领取");
			StarsRewardChest chestToClaim = getChestToClaim();
			ChestOpeningPanelHandler.ChestsConfigs = new List<TokenCurrencyChest>
			{
				chestToClaim.ChestReward
			};
			ChestOpeningPanelHandler.gameObject.SetActive(true);
			// The count rises right after the panel opens, so the next requirement check targets
			// the following chest; the texts only refresh when the panel's continue action runs
			// UpdateReward.
			GameData.Instance.SetClaimedCampaignChestsAmount(GameData.Instance.GetClaimedCampaignChestsAmount() + 1);
			ChestOpeningPanelHandler.ContinueButtonAction = delegate
			{
                Debug.Log("devlog--ChapeterChestRewardUIHandler--点击领取按钮");
				UpdateReward();
			};
		}
		else
		{
            Debug.Log("devlog--ChapeterChestRewardUIHandler--星星数量不足");
            ChestContentsHint.SetActive(true);
			ChestWaitAndDestroy.Restart();
		}
	}

	public void ChestContentsHintClicked()
	{
		ChestContentsHint.SetActive(false);
	}
}
