/*
 * Fills one row of a skill-upgrade display with an icon, a short description and the skill's value
 * for one upgrade type, plus, when a bonus label exists, the change one more skill level would
 * bring. SetSkillUpgrade stores the skill and type and must run before Refresh, which reads both
 * and can be called again to redraw.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillUpgradeStatsHandler : MonoBehaviour {
	public Image SkillIcon;
	public Text DescriptionText;
	public Text ValueText;
	public Text UpgradeBonusText;
	private Skill skill;
	private SkillUpgradeType upgradeType;

	public void SetSkillUpgrade(Skill skill, SkillUpgradeType upgradeType)
	{
		this.upgradeType = upgradeType;
		this.skill = skill;
		Refresh();
	}

	public void Refresh()
	{
		SkillIcon.sprite = upgradeType.Icon;
		DescriptionText.text = upgradeType.GetShortDescription();

		float SkillValue = skill.GetSkillValue(upgradeType);
		// "###0.##" keeps at most two decimals and drops trailing zeros, so 12.5 shows as "12.5"
		// and 3.456 as "3.46".
		string SkillValueStr = SkillValue.ToString("###0.##");
		if (upgradeType.ValueDisplayFormat != string.Empty)
			SkillValueStr = string.Format(upgradeType.GetValueDisplayFormat(), SkillValueStr);

		ValueText.text = SkillValueStr;

		if (UpgradeBonusText)
		{
			int CurrentSkillLevel = GameData.Instance.getSkillLevel(skill.Id);
			float NextSkillValue = skill.GetSkillValue(upgradeType, CurrentSkillLevel + 1);
			// Example: a current value of 10 and a next-level value of 12.5 give 2.5, shown as
			// "+2.5" before the display format; a difference of zero leaves the bonus text blank.
			float DiffSkillValue = NextSkillValue - SkillValue;

			string NextDiffSkillValueStr = DiffSkillValue.ToString("###0.##");
			
			if (DiffSkillValue == 0.0f)
			{
				NextDiffSkillValueStr = string.Empty;
			} 
			else
			{
				// Only positive differences get an explicit plus; negative ones already carry
				// their minus from ToString.
				if (DiffSkillValue > 0.0f)
					NextDiffSkillValueStr = "+" + NextDiffSkillValueStr;

				if(upgradeType.ValueDisplayFormat != string.Empty)
					NextDiffSkillValueStr = string.Format(upgradeType.GetValueDisplayFormat(), NextDiffSkillValueStr);
			}

			UpgradeBonusText.text = NextDiffSkillValueStr;
		}
	}
}
