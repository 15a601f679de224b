/*
 * Drives one skill entry in a skill list. SetSkill stores a skill, overrides its buy cost for
 * three names, and redraws through Refresh. Refresh reads the level and token count from GameData
 * and the required tokens from the skill's upgrade price list, then sets the texts, the progress
 * fill, the lock overlay, the icon tint and the upgrade badge. Selection is tracked locally, so
 * Select raises SkillSelected once until Deselect runs, while ForceSelect raises it every time.
 * The grayscale material is static, so it is loaded on the first Awake and shared by every
 * instance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SkillButtonHandler : MonoBehaviour
{
    public Text NameText;
    public Text ProgressText;
    public Text EquippedText;
    public Text LevelText;
    public Text LockedText;

    public Image IconImage;
    public Image ProgressBarFill;
    public Image BackgroundImage;

    public GameObject UpgradeNotification;
    public GameObject ProgressBar;
    public GameObject LockParent;

    public SelectionCircle EquippedCircle;
    public SelectionCircle SelectionCircle;

    public event Action<Skill> SkillSelected;

    private Skill skill;
    private bool isSelected;
    private ContentSizeFitter lockedTextContentSizeFitter;
    private int maxLockedTextDEltaSizeY = 160; // Max amount the locked text can grow before we allow a line break

    private static Material grayedOutMaterial;

    protected virtual void Awake()
    {
        if (grayedOutMaterial == null)
        {
            grayedOutMaterial = Resources.Load("Materials/UI/UIBlackAndWhiteMaterial") as Material;
        }

        // This assumes LockedText carries a ContentSizeFitter. ChangeLockedText uses the cached
        // fitter later to stop the label from growing.
        lockedTextContentSizeFitter = LockedText.GetComponent<ContentSizeFitter>();
    }

    public void Select()
    {
        // Repeated Select calls do nothing until Deselect clears the flag, so the circle and
        // SkillSelected fire once per selection.
        if (!isSelected)
        {
            ForceSelect();
        }
    }

    /// <summary>
    /// The event passes the current skill, which is still null if SetSkill has not run yet.
    /// </summary>
    public void ForceSelect()
    {
        SelectionCircle.Select();
        isSelected = true;

        if (SkillSelected != null)
        {
            SkillSelected(skill);
        }
    }

    public void Deselect()
    {
        if (isSelected)
        {
            SelectionCircle.Deselect();
            isSelected = false;
        }
    }

    public void SetSkill(Skill skill)
    {
        // Passing the same skill again skips both the cost override and the redraw. After game
        // data changes, call Refresh directly.
        if (this.skill != skill)
        {
            this.skill = skill;
            this.setGemsCostNumByName();
            Refresh();
        }
    }

    public Skill GetSkill()
    {
        return skill;
    }

    public void Refresh()
    {
        NameText.text = skill.GetName();
        IconImage.sprite = skill.Icon;

        PriceListSpecs priceList = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(skill.UpgradePrices);
        int level = GameData.Instance.getSkillLevel(skill.Id);
        // Levels are zero-based: a skill with 5 Levels has maxLevel 4, which is displayed as level
        // 5 because of the +1 below.
        int maxLevel = skill.Levels - 1;
        int amount = GameData.Instance.getTokenCount(skill.Id);
        int requiredAmount = priceList.getRequiredTokensAtLevel(level);

        int progressCount = amount;
        int progressMax = requiredAmount;

        // For example, 12 tokens against 10 required at level 2 of max 4 gives true. At max level
        // it is false whatever the token count.
        bool hasUpdate = amount >= requiredAmount && level < maxLevel;

        GameData.Instance.getSkills();

        // Texts and progress bar
        if (level == maxLevel)
        {
            ProgressText.text = Localizer.text("VALUE_MAX");
            ProgressBarFill.fillAmount = 1;
        }
        else
        {
            ProgressText.text = progressCount + " / " + progressMax;
            // The fill is the token ratio. For example, 5/10 gives 0.5, and 12/10 gives 1.2, which
            // Image.fillAmount clamps to 1.
            ProgressBarFill.fillAmount = (float)progressCount / progressMax;
        }


        // Locked
        bool isLocked = skill.IsLocked();

        LockParent.SetActive(isLocked);
        ProgressText.gameObject.SetActive(!isLocked);

        if (isLocked)
        {
            if (skill.IsUnlockedByLevel)
            {
                // A level-gated skill shows the localized level prefix and the required level. Any
                // other locked skill shows its localized unlock-condition text.
                LockedText.text = string.Format(("{0} {1}"), Localizer.text("LEVEL_PREFIX"), skill.LevelRequirement);
            }
            else
            {
                LockedText.text = string.Format(Localizer.text(skill.UnlockConditionStringId));
            }


            // The coroutine starts on each locked Refresh, so the width check runs after this
            // frame's layout has sized the label.
            StartCoroutine(ChangeLockedText());
        }

        Color lockedColor = new Color(0.70f, 0.70f, 0.70f);

        // Icon
        IconImage.material = isLocked ? grayedOutMaterial : null;
        // A locked icon gets the grayscale material plus a light grey tint. An unlocked icon goes
        // back to the default material and white.
        IconImage.color = isLocked ? lockedColor : Color.white;

        // Level
        if (!isLocked)
        {
            // The level is shown one-based after a fixed prefix.
            LevelText.text = string.Format("{0} {1}", "等级", level + 1);
        }
        LevelText.enabled = !isLocked;

        // Upgrade notification
        UpgradeNotification.SetActive(hasUpdate);

        // Color
        ProgressBarFill.color = !hasUpdate ? new Color(0.1f, 0.5f, 0.8f) : new Color(0.20f, 0.67f, 0.06f);
        ProgressText.color = isLocked ? lockedColor : Color.white;
        ProgressBar.SetActive(!isLocked);
    }

    private IEnumerator ChangeLockedText()
    {
        yield return new WaitForEndOfFrame();

        // If the fitter has widened the label past 150, the fitter is turned off and the width is
        // fixed at maxLockedTextDEltaSizeY (160) so the text wraps. The height is kept. The fitter
        // stays off for later refreshes.
        if (LockedText.rectTransform.sizeDelta.x > 150f)
        {
            lockedTextContentSizeFitter.enabled = false;
            LockedText.rectTransform.sizeDelta = new Vector2(maxLockedTextDEltaSizeY, LockedText.rectTransform.sizeDelta.y);
        }
    }

    public void SetEquipped(bool equipped)
    {
        if (equipped)
        {
            EquippedCircle.Select();
        }
        else
        {
            EquippedCircle.Deselect();
        }
    }

    /// <summary>
    /// This writes BuyCost on the Skill object itself, so every reference to that skill sees the
    /// new value. It matches only these three object names; all other skills keep their cost.
    /// </summary>
    private void setGemsCostNumByName()
    {
        if (this.skill.name.Equals("AssistantDrone"))
        {
            this.skill.BuyCost = 1000;
            return;
        }

        if (this.skill.name.Equals("RobotDecoy"))
        {
            this.skill.BuyCost = 3000;
            return;
        }

        if (this.skill.name.Equals("HomingNeedle"))
        {
            this.skill.BuyCost = 5000;
            return;
        }
    }
}
