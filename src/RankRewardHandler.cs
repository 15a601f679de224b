/*
 * Shows a rank reward as a 3D preview with a name label, switching the shared Groups3D currency,
 * skill and chest groups so the one matching the reward type is active. On enable it previews the
 * player's next rank reward, or the current rank's reward once the maximum is reached.
 * RankPanelHandler also calls SelectRankReward when a flag is picked.
 * ShowDetailedInformationsAboutChest opens the chest details with the shop view and the matching
 * horde chest.
 */
using UnityEngine.UI;
using UnityEngine;

public class RankRewardHandler : MonoBehaviour
{
	public Groups3DObjects Groups3D;
	public ChestDetailsPanelHandler ChestDetailHandler;

	public Text nextRankReward;
	public Text nextLevelText;
	public RawImage image;
	public RenderTexture renderTexture;
	public GameObject rewardGlow;

	void OnEnable()
	{
		int currentRankLevel = GameData.Instance.getPlayerRankLevel();
		int nextRankLevel = currentRankLevel + 1;
		// At or above the max level there is no next rank, so the current rank is shown as already
		// received.
		if (currentRankLevel >= GameData.Instance.getPlayerMaxRankLevel())
		{
			nextRankLevel = currentRankLevel;
			nextLevelText.text = Localizer.text("HORDE_REWARD_RECEIVED");
		}
		else
		{
			nextLevelText.text = Localizer.text("NEXT_RANK_REWARD");
		}

		CustomReward reward = GameData.Instance.getPlayerRankReward(nextRankLevel, true);
		SelectRankReward(reward); 
	}

	private void OnDisable()
	{
		// Unity's implicit bool check skips this cleanup when Groups3D is unassigned or destroyed.
		if (Groups3D)
		{
			Groups3D.Currencies.gameObject.SetActive(false);
			Groups3D.Skills.gameObject.SetActive(false);
			Groups3D.HordeChests.HideAllChests();
			Groups3D.Chests.gameObject.SetActive(false);
		}
	}

	public void SelectRankReward(CustomReward reward)
	{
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
			case RewardType.REWARD_NONE:
				setRewardName(string.Empty);
				break;
		}
		// For REWARD_NONE the name is cleared and the image and glow are hidden, while the 3D
		// groups keep their last state.
		image.gameObject.SetActive(reward.rewardType != RewardType.REWARD_NONE);
		rewardGlow.SetActive(reward.rewardType != RewardType.REWARD_NONE);
	}

	void showChestReward(CustomReward reward)
	{
		// Each show method turns off the other two groups before activating its own, so one model
		// group is visible at a time.
		Groups3D.Currencies.gameObject.SetActive(false);
		Groups3D.Skills.gameObject.SetActive(false);
		Groups3D.Chests.Show(reward.rewardName);
		Groups3D.Chests.gameObject.SetActive(true);
		setRewardName(Localizer.text(ChestsConfig.Instance.GetChest(reward.rewardName).ChestName));
	}

	void showGemsReward(CustomReward reward)
	{
		Groups3D.Chests.gameObject.SetActive(false);
		Groups3D.Skills.gameObject.SetActive(false);
		Groups3D.Currencies.ShowCurrencyModel(GameCurrency.GEMS);
		Groups3D.Currencies.gameObject.SetActive(true);
		setRewardName(string.Format("{0}: {1}", Localizer.text("GEMS"), reward.amount));
	}

	void showCoinsReward(CustomReward reward)
	{
		Groups3D.Chests.gameObject.SetActive(false);
		Groups3D.Skills.gameObject.SetActive(false);
		Groups3D.Currencies.ShowCurrencyModel(GameCurrency.COINS);
		Groups3D.Currencies.gameObject.SetActive(true);
		setRewardName(string.Format("{0}: {1}", Localizer.text("COINS"), reward.amount));
	}

	void showSkillReward(CustomReward reward)
	{
		Groups3D.Chests.gameObject.SetActive(false);
		Groups3D.Currencies.gameObject.SetActive(false);
		Groups3D.Skills.gameObject.SetActive(true);
		SkillIds skillId = ListConfig<SkillSpecs, SkillIds>.getIdByName(reward.rewardName);
		SkillSpecs skillSpecs = ListConfig<SkillSpecs, SkillIds>.getSpecs(skillId);
		setRewardName(skillSpecs.skill.GetName());
		Groups3D.Skills.Skills3DPreview.SetSkill(skillSpecs.skill, true);
	}

	void setRewardName(string rewardName)
	{
		nextRankReward.text = rewardName;
	}

	public void ShowDetailedInformationsAboutChest(CustomReward reward)
	{
		// Rewards that are not chests, and chest names the config does not return, do nothing.
		if (reward.rewardType.Equals(RewardType.REWARD_CHEST))
		{
			TokenCurrencyChest chest = ChestsConfig.Instance.GetChest(reward.rewardName);
			if (chest != null)
			{
				ChestDetailHandler.ChestConfig = chest;
				ChestDetailHandler.IsBuyButtonVisible = false;
				ChestDetailHandler.gameObject.SetActive(true);
				Groups3D.Shop.SetActive(true);
				// All horde chests are hidden first, so only the first one whose id contains the
				// chest's name is switched on.
				Groups3D.HordeChests.HideAllChests();
				Groups3D.HordeChests.SetChestByName(chest.name, true);
			}
		}
	}
}
