/*
 * Builds one rank flag per configured rank under a layout parent and drives the detail view from
 * the selected flag. Selecting a flag deselects the previous one, refreshes the preview, and sets
 * the header and reward text by reward type. It then passes the reward to the 3D reward handler.
 * Enabling or disabling the panel selects the flag for the player's next rank.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class RankPanelHandler : MonoBehaviour
{
	/// <summary>
	/// The flags list is built in this order, so a flag's position in flags equals the rank level
	/// it was given.
	/// </summary>
	GameData.PlayerRankConfig[] ranks;
	public GameObject RanksFlowParent;
	public GameObject RankFlagPrefab;

	public GameObject RewardPanel;
	public GameObject info;

	public Text RewardName;
	public Text RewardDescription;
	public Text RewardHeader;
	public RankFlagPreviewHandler previewHandler;
	public RankRewardHandler RewardHandler;


	List<RankFlagHandler> flags = new List<RankFlagHandler>();
	RankFlagHandler selectedRank;

	public Sprite hc;
	public Sprite coin;

	void Awake()
	{
		initRanks();
	}

	private void OnDisable()
	{
		// Clamping keeps the index inside flags: a player on level 9 with 10 flags selects flag 9
		// rather than a missing flag 10.
		int nextRankLevel = Mathf.Clamp(GameData.Instance.getPlayerRankLevel() + 1, 0, flags.Count - 1);
		flags[nextRankLevel].Select();
	}

	private void OnEnable()
	{
		int nextRankLevel = Mathf.Clamp(GameData.Instance.getPlayerRankLevel()+1,0, flags.Count-1);
		flags[nextRankLevel].Select();
	}

	void initRanks()
	{
		ranks = GameData.Instance.GetAllRanks();
		for (int i = 0; i < ranks.Length; i++)
		{
			GameObject rankFlagGO = Instantiate(RankFlagPrefab, RanksFlowParent.transform,false);
			RankFlagHandler rfhandler = rankFlagGO.GetComponent<RankFlagHandler>();
			flags.Add(rfhandler);
			rfhandler.SetRankInformation(ranks[i], i, this);
			if (i == 0)
			{
				// Rank 0 is selected while building. OnEnable, which follows Awake on an active
				// object, then moves the selection to the next rank.
				rfhandler.Select();
			}
		}
	}

	public void SelectRank(RankFlagHandler rankFlagHandler)
	{
		int rankLevel = rankFlagHandler.rankLevel;
		if (selectedRank != null) selectedRank.Deselect();
		selectedRank = rankFlagHandler;

		CustomReward reward = GameData.Instance.getPlayerRankReward(rankLevel, true);
		previewHandler.SetRankPreview(GameData.Instance.GetAllRanks()[rankLevel], rankLevel);
		// Ranks above the current level get the upcoming-reward header, while the current and
		// earlier ranks get the received header.
		RewardHeader.text = rankLevel > GameData.Instance.getPlayerRankLevel() ? Localizer.text("NEXT_RANK_REWARD") : Localizer.text("HORDE_REWARD_RECEIVED");
		// The reward panel is hidden for rank 0.
		RewardPanel.SetActive(rankLevel > 0);
		selectRankReward(reward);
	}

	void selectRankReward(CustomReward reward)
	{
		// This is hidden first because only the skill case fills and shows a description.
		RewardDescription.gameObject.SetActive(false);
		switch (reward.rewardType)
		{
			case RewardType.REWARD_SKILL:
				showSkillReward(reward);
				break;
			case RewardType.REWARD_COINS:
				showCoinsReward(reward);
				break;
			case RewardType.REWARD_GEMS:
				showGemsReward(reward);
				break;
			case RewardType.REWARD_CHEST:
				showChestReward(reward);
				break;
		}
		// This runs for every reward type, including types the switch above skips.
		RewardHandler.SelectRankReward(reward);
	}

	void showChestReward(CustomReward reward)
	{
		info.SetActive(true);
		// Chest rewards turn info on, while the coin, gem and skill cases turn it off.
		RewardName.text = Localizer.text(ChestsConfig.Instance.GetChest(reward.rewardName).ChestName);
	}

	void showGemsReward(CustomReward reward)
	{
		info.SetActive(false);
		RewardName.text = string.Format("{0}: {1}", Localizer.text("GEMS"), reward.amount);
	}

	void showCoinsReward(CustomReward reward)
	{
		info.SetActive(false);
		RewardName.text = string.Format("{0}: {1}", Localizer.text("COINS"), reward.amount);
	}

	void showSkillReward(CustomReward reward)
	{
		info.SetActive(false);
		SkillIds skillId = ListConfig<SkillSpecs, SkillIds>.getIdByName(reward.rewardName);
		SkillSpecs skillSpecs = ListConfig<SkillSpecs, SkillIds>.getSpecs(skillId);
		RewardName.text = skillSpecs.skill.GetName();
		RewardDescription.text = skillSpecs.skill.GetDescription();
		RewardDescription.gameObject.SetActive(true);
	}

	public void ShowDetailedInformationsAboutChest()
	{
		// The reward is read again for the selected flag's level instead of reusing the one shown
		// earlier.
		RewardHandler.ShowDetailedInformationsAboutChest(GameData.Instance.getPlayerRankReward(selectedRank.rankLevel, true));
	}
}
