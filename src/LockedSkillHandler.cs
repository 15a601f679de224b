/*
 * Fills the lock info box for a skill. It shows a localized unlock condition for the level, trophy
 * or other rule, and the buy price with an HC or SC icon. The unlock button runs an action
 * supplied from outside. The box height starts from the size captured in Awake and changes when
 * the skill costs nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LockedSkillHandler : MonoBehaviour
{
    public Sprite HCSprite;
    public Sprite SCSprite;

    public Text AmountText;
    public Image Icon;
    public Button UnlockButton;
    public Text LockedSkillInfo;

    private RectTransform rectTransform;
    private Vector2 startSize;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        startSize = rectTransform.sizeDelta;
    }

    public void SetActionOnClick(Action action)
    {
        // Clearing first keeps only the latest action bound, so repeated calls do not stack
        // handlers.
        UnlockButton.onClick.RemoveAllListeners();
        UnlockButton.onClick.AddListener(() =>
        {
            action();
        });
    }

    public void SetLockedSkill(Skill selectedSkill)
    {
        // Unlocked skills leave the button, text and size exactly as they were.
        if (selectedSkill.IsLocked())
        {
            UnlockButton.gameObject.SetActive(true);
            if (selectedSkill.IsUnlockedByLevel)
            {
                LockedSkillInfo.text = String.Format(Localizer.text("UNLOCK_SKILL_AT_LEVEL"), selectedSkill.LevelRequirement);
                // Only the level branch restores the original size; the other branches keep any
                // height set earlier for a free skill.
                rectTransform.sizeDelta = startSize;
            }
            else if (selectedSkill.IsUnlockedByTrophies)
            {
                CollectionsReward reward = GameData.Instance.getTrophies().GetRewardInformations(selectedSkill);
                string tierName = Localizer.text(reward.tier.NameId);
                // Wraps the tier name in a rich-text color tag, using the tier's RGBA color as
                // hex.
                string coloredTierName = @"<color=#" + ColorUtility.ToHtmlStringRGBA(reward.tier.TextColor) + @">" + tierName + @"</color>";
                LockedSkillInfo.text = String.Format(Localizer.text("LOCKEDBY_TROPHY"), coloredTierName, reward.amount);
            }
            else
            {
                LockedSkillInfo.text = Localizer.text(selectedSkill.UnlockConditionStringId + "_LONG");
            }
            // A zero cost hides the button and fits the box height to the info text plus 30.
            if (selectedSkill.BuyCost == 0)
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, LockedSkillInfo.GetComponent<RectTransform>().sizeDelta.y + 30);
                UnlockButton.gameObject.SetActive(false);
            }
            SetDisplayedCurrency(selectedSkill.BuyCurrency, selectedSkill.BuyCost);
        }
    }

    void SetDisplayedCurrency(string currencyID, int currencyAmount)
    {
        // Any currency ID other than "HC" gets the SC sprite.
        if (currencyID.Equals("HC"))
        {
            Icon.sprite = HCSprite;
        }
        else
        {
            Icon.sprite = SCSprite;
        }
        AmountText.text = currencyAmount.ToString();
    }
}
