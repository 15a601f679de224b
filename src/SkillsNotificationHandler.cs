/*
 * Counts the skills in the listed categories that are below max level and hold enough tokens to
 * upgrade. The count is displayed, capped as "9+", and the badge is hidden when it is zero. The
 * count runs on Start and on every OnEnable, so the first activation counts twice.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class SkillsNotificationHandler : MonoBehaviour 
{ 
	public Text SkillsCountText;
	public GameObject NotificationObject;
	public List<SkillCategory> skillCategory;

    public void Start()
    {
		UpdateNotificationStatus();
	}

	public void OnEnable()
	{
		UpdateNotificationStatus();
	}

	public void UpdateNotificationStatus()
	{
		Dictionary<string, Skill> skillsDict = GameData.Instance.getSkills().SkillsDictionary;
		int skillsCount = 0;
		foreach(var skillItem in skillsDict)
		{
			if(skillCategory.Contains(skillItem.Value.Category) && isAvailableForUpgrade(skillItem.Value))
			{
				skillsCount++;
			}
		}
		// A count of 10 or more shows "9+", and the exact value is dropped.
		if(skillsCount > 9)
		{
			SkillsCountText.text = "9+";
		} else {
			SkillsCountText.text = skillsCount.ToString();
		}
		
		NotificationObject.SetActive(skillsCount != 0);
	}

	private bool isAvailableForUpgrade(Skill skill)
	{
		int level=GameData.Instance.getSkillLevel(skill.Id);
		int maxLevel=skill.Levels-1;
		int amount=GameData.Instance.getTokenCount(skill.Id);
		// Required tokens come from the skill's own UpgradePrices list, matching the buttons.
		int requiredAmount= ListConfig<PriceListSpecs, PriceListIds>.getSpecs(skill.UpgradePrices).getRequiredTokensAtLevel(level);
		// The second part equals amount >= requiredAmount, the same test as the buttons'
		// hasUpdate. For example, level 4 with 5 Levels returns false whatever the token count.
		return level<maxLevel&&!(requiredAmount>amount);
	}
}
