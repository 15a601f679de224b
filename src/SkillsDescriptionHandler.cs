/*
 * Shows a skill's name and description plus a rarity line whose rarity word is colored with its
 * price list's medium color. Redrawing happens only when a different skill is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillsDescriptionHandler : MonoBehaviour
{
	public Text HeaderText;
	public Text DescriptionText;
	public Text StatsText;

	private Skill skill;

	public void SetSkill(Skill skill)
	{
		if(this.skill!=skill) {
			this.skill=skill;
			refresh();
		}
	}

	private void refresh()
	{
		HeaderText.text = skill.GetName();
		DescriptionText.text = skill.GetDescription();

		string template="{0} <color=#{1}>{2}</color>";
		PriceListSpecs listSpecs = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(skill.UpgradePrices);
		Color mediumColor = listSpecs.mediumColor;
		// This produces an RGBA hex string for the rich-text tag, for example opaque pure red
		// gives FF0000FF, which becomes <color=#FF0000FF>.
		string mediumColorValue = ColorUtility.ToHtmlStringRGBA(mediumColor).ToUpper();
		string rarityLocalised = Localizer.text("RARITY_TITLE");

		string rankAndRarityString = string.Format(template, rarityLocalised, mediumColorValue, skill.GetRarity());
        StatsText.text = rankAndRarityString;
	}
}
