/*
 * Renders a skill card in one of three modes. Refresh shows full progress from GameData and the
 * price list: rarity colors, level, token progress, upgrade arrow, glow for epic and galactic
 * tiers, a galactic border material and an optional copy count. SetSkillNoStats shows the name,
 * icon and rarity, with all progress widgets hidden. SetSkillOnlyRarity shows just a
 * rarity-colored frame. Refresh runs on enable and whenever setSkill receives a different skill.
 * SetMultipleAmount only stores the count, so the count appears at the next Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillCardHandler : MonoBehaviour
{
	public Text NameText;
	public Text RarityText;
	public Text LevelText;
	public Text ProgressText;
	public Text AmountText;

	public Image Icon;
	public Image ProgressFill;
	public Image Glow;

	public Image Border;
	public Image BorderHighlight1;
	public Image BorderHighlight2;

	public GameObject UpgradeProgress;
	public GameObject UpgradeArrow;

	public Material GalacticMaterialShader;

	public Skill Skill;

	private int multipleAmount; // Used to multiplay copies of the card to generate a packing Effect

	protected virtual void OnEnable()
	{
		Refresh();
	}

	public void setSkill(Skill skill)
	{
		if(this.Skill!=skill) {
			this.Skill=skill;
			Refresh();
		}
	}

	public void Refresh()
	{
		// A Unity object tests false when it is unassigned or destroyed, so a card enabled before
		// any skill is set draws nothing.
		if(!Skill) {
			return;
		}

		PriceListSpecs priceList=ListConfig<PriceListSpecs, PriceListIds>.getSpecs(Skill.UpgradePrices);
		int level=GameData.Instance.getSkillLevel(Skill.Id);
		int maxLevel=Skill.Levels-1;
		int amount=GameData.Instance.getTokenCount(Skill.Id);
		int requiredAmount=priceList.getRequiredTokensAtLevel(level);
		int progressCount=amount;
		int progressMax=requiredAmount;
		bool hasUpdate=amount>=requiredAmount&&level<maxLevel;

		// This is the token ratio, for example 3/6 gives 0.5. The max-level branch below
		// overwrites it.
		ProgressFill.fillAmount=(float)progressCount/progressMax;

		NameText.text=Skill.GetName();
		RarityText.text=Skill.GetRarity();
		LevelText.text=Localizer.text("LEVEL_PREFIX")+" "+(level+1);
		ProgressText.text=progressCount+" / "+progressMax;
		RarityText.color=priceList.mediumColor;
		Icon.sprite=Skill.Icon;

		// This runs after the normal values have been set, so at max level it replaces both the
		// fill and the "x / y" text.
		if(level==maxLevel) {
			ProgressFill.fillAmount=1;
			ProgressText.text=Localizer.text("VALUE_MAX");
		}

		UpgradeArrow.gameObject.SetActive(hasUpdate);
		ProgressFill.color=!hasUpdate?new Color(0.1f, 0.5f, 0.8f):new Color(0.20f, 0.67f, 0.06f);
		Glow.gameObject.SetActive(priceList.id==PriceListIds.LIST_PRICE_EPIC||priceList.id==PriceListIds.LIST_PRICE_GALACTIC);
		Glow.color=priceList.lightColor;

		bool useMultiple=multipleAmount>0;
		AmountText.gameObject.SetActive(useMultiple);

		if(useMultiple) {
			// The rich-text size tag enlarges only the number, for example 3 becomes "x
			// <size=50>3</size>".
			AmountText.text="x <size=50>"+multipleAmount+"</size>";
		}

		Border.material=priceList.id==PriceListIds.LIST_PRICE_GALACTIC?GalacticMaterialShader:null;
		Border.color=priceList.darkColor;
		BorderHighlight1.color=priceList.mediumColor;
		BorderHighlight2.color=priceList.lightColor;
	}

	public void SetMultipleAmount(int amount)
	{
		multipleAmount=amount;
	}

	/// <summary>
	/// Sets Skill without calling Refresh. The border never gets the galactic material here, and
	/// the level, progress, count and upgrade widgets are hidden.
	/// </summary>
	public void SetSkillNoStats(Skill skill)
	{
		this.Skill=skill;
		PriceListSpecs priceList=ListConfig<PriceListSpecs, PriceListIds>.getSpecs(Skill.UpgradePrices);

		NameText.text=Skill.GetName();
		RarityText.text=Skill.GetRarity();
		RarityText.color=priceList.mediumColor;
		Icon.sprite=Skill.Icon;
		Glow.gameObject.SetActive(priceList.id==PriceListIds.LIST_PRICE_EPIC||priceList.id==PriceListIds.LIST_PRICE_GALACTIC);
		Glow.color=priceList.lightColor;

		Border.material=null;
		Border.color=priceList.darkColor;
		BorderHighlight1.color=priceList.mediumColor;
		BorderHighlight2.color=priceList.lightColor;

		LevelText.gameObject.SetActive(false);
		ProgressText.gameObject.SetActive(false);
		AmountText.gameObject.SetActive(false);
		ProgressFill.gameObject.SetActive(false);
		UpgradeArrow.SetActive(false);
		UpgradeProgress.SetActive(false);
	}

	/// <summary>
	/// Leaves Skill untouched and colors only the three border images from the given rarity. Every
	/// other element is hidden.
	/// </summary>
	public void SetSkillOnlyRarity(PriceListSpecs rarity)
	{
		Border.color=rarity.darkColor;
		BorderHighlight1.color=rarity.mediumColor;
		BorderHighlight2.color=rarity.lightColor;

		Icon.gameObject.SetActive(false);
		NameText.gameObject.SetActive(false);
		RarityText.gameObject.SetActive(false);
		LevelText.gameObject.SetActive(false);
		ProgressText.gameObject.SetActive(false);
		AmountText.gameObject.SetActive(false);
		ProgressFill.gameObject.SetActive(false);
		Glow.gameObject.SetActive(false);
		UpgradeArrow.SetActive(false);
		UpgradeProgress.SetActive(false);
	}
}
