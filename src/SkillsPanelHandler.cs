/*
 * Builds a horizontal list of skill buttons and shows the selected skill's stats, description, 3D
 * preview, upgrade state and unlock requirements. Awake clones one button per skill and sizes the
 * scroll content. delayedInit then turns scrolling off and centers the row when it fits. refresh
 * redraws everything for selectedSkill; it runs after a selection, an unlock, or an upgrade made
 * through SkillUpgradePopup. Subclasses can override isSkillEquipped and the lifecycle methods.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillsPanelHandler : MonoBehaviour
{
	public SkillsDescriptionHandler SkillsDescriptionHandler;
	public SkillButtonHandler ButtonTemplate;

	public List<Skill> DisplayedSkills;
	public List<SkillUpgradeStatsHandler> SkillUpgradeStats;
	public List<DisableableButton> DisableableButtons;
	public SkillUpgradePopup SkillUpgradePopup;
	public Skills3DPreviewManager Skills3dManager;
	public ObjectInputRotator ObjectInputRotator;
	public Text UpgradeButtonText;
	public GameObject UpgradeNotification;

	public GameObject LockedSkillPanel;
	public Text LockedSkillInfo;

	public CurrencyDisplay UnlockCost;
	public GameObject UnlockButton;

	protected List<SkillButtonHandler> skillButtonHandlers;
	protected RectTransform scrollContent;
	protected Skill selectedSkill;

	protected bool isInitialized;
	private bool isScrollDisabled = false;

	protected virtual void Awake()
	{
		// Skills are ordered by their level requirement, so buttons appear from earliest to latest
		// unlock.
		this.DisplayedSkills = this.DisplayedSkills.OrderBy(x => x.LevelRequirement).ToList();
		this.skillButtonHandlers = new List<SkillButtonHandler>();
		this.scrollContent = this.ButtonTemplate.transform.parent.GetComponent<RectTransform>();

		for (int i = 0; i < this.DisplayedSkills.Count; i++)
		{
			// The template itself becomes the first button, and only later skills get clones. An
			// empty list leaves the template unbound.
			SkillButtonHandler skillButtonHandler = this.ButtonTemplate;

			if (i > 0)
			{
				skillButtonHandler = Instantiate(this.ButtonTemplate, this.scrollContent).GetComponent<SkillButtonHandler>();
			}

			skillButtonHandler.SetSkill(this.DisplayedSkills[i]);
			skillButtonHandler.gameObject.name = this.DisplayedSkills[i].Id;
			skillButtonHandler.SkillSelected += this.onSkillSelected;
			this.skillButtonHandlers.Add(skillButtonHandler);
		}

		// Binds every stat row to the first skill's first upgrade as a starting state, which
		// requires at least one skill with an upgrade. refresh rebinds them to the selected skill.
		for (int i = 0; i < this.SkillUpgradeStats.Count; i++)
		{
			this.SkillUpgradeStats[i].SetSkillUpgrade(
				DisplayedSkills[0],
				DisplayedSkills[0].SkillUpgrades.First().Key
				);
		}
		
		RectTransform skillButtons = ButtonTemplate.GetComponent<RectTransform>();
		HorizontalLayoutGroup skillParams = (HorizontalLayoutGroup)ButtonTemplate.transform.parent.GetComponent<HorizontalLayoutGroup>();
		// The content width is the horizontal padding, plus every button's width, plus the spacing
		// between them. For example, padding 20+20, three 200-wide buttons and spacing 10 give 40
		// + 600 + 20 = 660.
		float responLenght = skillParams.padding.left + skillParams.padding.right;
		responLenght += DisplayedSkills.Count * skillButtons.sizeDelta.x;
		responLenght += (DisplayedSkills.Count - 1) * skillParams.spacing;
		scrollContent.sizeDelta = new Vector2(responLenght, scrollContent.sizeDelta.y);

		StartCoroutine(delayedInit());
	}

	protected virtual IEnumerator delayedInit()
	{
		// Waits one frame so the layout has computed the rect widths used below.
		yield return new WaitForEndOfFrame();

		RectTransform scrollContainerRec = GetComponent<RectTransform>();
		float maxWidth = this.scrollContent.parent.GetComponent<RectTransform>().rect.width;

		// When the content fits inside its parent, scrolling is switched off. The row is then
		// centered using half the width left over in this panel's rect; for example, (1000 - 660)
		// * 0.5 = 170.
		if (this.scrollContent.rect.width <= maxWidth)
		{
			isScrollDisabled = true;
			this.GetComponentInChildren<ScrollRect>().enabled = false;
			float xCenterOffset = (scrollContainerRec.rect.width - this.scrollContent.rect.width) * 0.5f;
			this.scrollContent.anchoredPosition = new Vector3(xCenterOffset, 0f, 0f);
		}
	}

	protected virtual void Start()
	{
		this.selectDefaultSkill();

		// Set after the first selection and refresh. OnEnable, which Unity runs before Start, then
		// skips selecting until setup is done.
		this.isInitialized = true;
		this.refresh();
	}

	protected virtual void onSkillSelected(Skill skill)
	{
		this.selectedSkill = skill;
		this.refresh();
	}

	protected virtual void OnEnable()
	{
		if (this.isInitialized)
		{
			this.selectDefaultSkill();
		}
		//Makes sure skills start at the left-most position each time a panel is opened, unless the skills list is not a scrolling list
		if (!isScrollDisabled)
		{
			scrollContent.anchoredPosition = new Vector3(0f,0f,0f);
		}
	}

	protected virtual void OnDisable()
	{
		if (GameData.Instance)
		{
			// Closes an open upgrade popup with the panel, which also clears the popup's top bar
			// and back-button state.
			if (this.SkillUpgradePopup.gameObject.activeSelf == true)
			{
				this.SkillUpgradePopup.ClosePopup();
			}
		}
	}

	protected virtual void selectDefaultSkill()
	{
		this.skillButtonHandlers[0].ForceSelect();
	}

	/// <summary>
	/// Redraws the buttons, stat rows, description, upgrade button, 3D preview and lock panel for
	/// selectedSkill. selectedSkill must be set.
	/// </summary>
	public virtual void refresh()
	{
		for (int i = 0; i < this.skillButtonHandlers.Count; i++)
		{
			var buttonHandler = this.skillButtonHandlers[i];
			bool isEquipped = this.isSkillEquipped(buttonHandler.GetSkill());

			buttonHandler.Refresh();
			buttonHandler.SetEquipped(isEquipped);
		}

		// Rows are refreshed with their previous binding first, then rebound and shown or hidden
		// for the selected skill below.
		for (int i = 0; i < this.SkillUpgradeStats.Count; i++)
		{
			this.SkillUpgradeStats[i].Refresh();
		}

		this.SkillsDescriptionHandler.SetSkill(this.selectedSkill);

		var upgrades = this.selectedSkill.GetSkillUpgrades();

		for (int i = 0; i < this.SkillUpgradeStats.Count; i++)
		{
			this.SkillUpgradeStats[i].gameObject.SetActive(upgrades.Count > i);

			if (upgrades.Count > i) 
			{
				this.SkillUpgradeStats[i].SetSkillUpgrade(
					this.selectedSkill,
					upgrades[i].UpgradeType
					);
			}
		}

		// Deselects every button except the one holding the selected skill.
		for (int i = 0; i < this.skillButtonHandlers.Count; i++)
		{
			if (skillButtonHandlers[i].GetSkill() != this.selectedSkill)
			{
				this.skillButtonHandlers[i].Deselect();
			}
		}

		bool isLocked = this.selectedSkill.IsLocked();
		for (int i = 0; i < this.DisableableButtons.Count; i++)
		{
			this.DisableableButtons[i].SetState(!isLocked);
		}

		PriceListSpecs purchaseSpecs = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.selectedSkill.UpgradePrices);
		int skillLevel = GameData.Instance.getSkillLevel(this.selectedSkill.Id);
		// Levels are counted from 0, so a skill with 5 levels tops out at level 4 and can't be
		// upgraded there.
		int maxSkillLevel = this.selectedSkill.Levels - 1;

		int tokens = GameData.Instance.getTokenCount(this.selectedSkill.Id);
		int requiredTokens = purchaseSpecs.getRequiredTokensAtLevel(skillLevel);
		bool canUpgrade = tokens >= requiredTokens && skillLevel < maxSkillLevel;

		// The button says upgrade only for an unlocked skill with enough tokens. The notification
		// below depends only on tokens and level, not on the lock.
		if (!isLocked && canUpgrade)
		{
			UpgradeButtonText.text = Localizer.text("BUTTON_UPGRADE");
		}
		else
		{
			UpgradeButtonText.text = Localizer.text("INFO");
		}
		UpgradeNotification.SetActive(canUpgrade);

		Skills3dManager.Skills3DPreview.SetInputRotator(this.ObjectInputRotator);
		Skills3dManager.Skills3DPreview.SetSkill(this.selectedSkill, false);

		this.LockedSkillPanel.SetActive(isLocked);

		if (isLocked)
		{
			if (this.selectedSkill.IsUnlockedByLevel)
			{
				this.LockedSkillInfo.text = string.Format(Localizer.text("UNLOCK_SKILL_AT_LEVEL"), this.selectedSkill.LevelRequirement);
			}
			else if (this.selectedSkill.IsUnlockedByTrophies)
			{
				var rewardInfo = GameData.Instance.getTrophies().GetRewardInformations(this.selectedSkill);
				// The localization key is built from the trophy tier's name id with its "TROPHY_"
				// prefix removed. It is formatted with the tier color as an RGBA hex string and
				// the required amount.
				var stringID = "WEAPON_TROPHY_REQUIRED_" + rewardInfo.tier.NameId.Replace("TROPHY_", string.Empty);
				this.LockedSkillInfo.text = string.Format(Localizer.text(stringID),
					 ColorUtility.ToHtmlStringRGBA(rewardInfo.tier.TextColor),
					 rewardInfo.amount
				);
			}
			else
			{
				this.LockedSkillInfo.text = Localizer.text(this.selectedSkill.UnlockConditionStringId + "_LONG");
			}

			// The unlock button shows only for skills with a nonzero buy cost.
			this.UnlockButton.SetActive(this.selectedSkill.BuyCost != 0);
			this.UnlockCost.SetDisplayedCurrency(this.selectedSkill.BuyCurrency, this.selectedSkill.BuyCost);
		}
	}

	/// <summary>
	/// The base panel shows no equipped marks; subclasses override this.
	/// </summary>
	protected virtual bool isSkillEquipped(Skill skill)
	{
		return false;
	}

	public void UpgradeButtonClicked()
	{
		// Activating first runs the popup's OnEnable, which refreshes any skill it held before.
		// SetSkill then redraws only if the skill differs.
		SkillUpgradePopup.gameObject.SetActive(true);
		SkillUpgradePopup.SetSkill(this.selectedSkill);
		SkillUpgradePopup.SetPanelToRefresh(this);
	}

	/// <summary>
	/// Finds the button by skill reference, or returns null if the skill isn't in this panel.
	/// </summary>
	public GameObject GetSkillButton(Skill skill)
	{
		for (int i = 0; i < this.skillButtonHandlers.Count; i++)
		{
			if (this.skillButtonHandlers[i].GetSkill() == skill)
			{
				return this.skillButtonHandlers[i].gameObject;
			}
		}
		return null;
	}

	public void UnlockSkillClicked()
	{
		GameData game = GameData.Instance;

		// "HC" picks gems, any other currency coins. The balance, spend action, analytics currency
		// and shortfall message all follow that one choice.
		bool gold = this.selectedSkill.BuyCurrency.Equals("HC");

		int coins = gold ? game.getGems() : game.getCoins();
		System.Action<int> spend = gold ? (System.Action<int>)game.spendGems : (System.Action<int>)game.spendCoins;
		string currency = gold ? "HC" : "SC";
		System.Action<int> message = gold ? (System.Action<int>)game.notEnoughGemsForPurchase : (System.Action<int>)game.notEnoughCoinsForPurchase;

		if (coins >= this.selectedSkill.BuyCost)
		{
			spend(this.selectedSkill.BuyCost);

			// The skill is recorded as bought and data is saved before the panel redraws, so
			// refresh sees it as unlocked.
			game.AddBoughtSkillId(this.selectedSkill.Id);

			game.savePlayerData();

			this.refresh();
			this.onSkillSelected(this.selectedSkill);
            SWRVE.SendPurchase(this.selectedSkill.Category.ResourcePrefix + this.selectedSkill.Id + "_" + "Unlock", currency, this.selectedSkill.BuyCost, 1);
		}
		else
		{
			// Reports how much is missing, i.e. the cost minus the current balance.
			message(this.selectedSkill.BuyCost - coins);
		}
	}
}
