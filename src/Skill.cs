/*
 * Configures one skill: its Id, shop data, unlock rules and per-level values for each upgrade
 * type. initialize derives the Id from the asset name, pads or trims every upgrade's value list to
 * the level count of the first list, and rebuilds the lookup by upgrade type. On each active scene
 * change, updateVariables overwrites values, price and level requirement with remote resource
 * attributes found under the category prefix plus the asset name. The remaining methods combine
 * these values with GameData's saved skill level and token counts and the upgrade price list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

[CreateAssetMenu(fileName = "NewSkill", menuName = "Config/Skill")]
public class Skill : ScriptableObject
{
    public string Id;
    public string AssociatedSpecsId;
    public Sprite Icon;
    public PriceListIds UpgradePrices;
    public int LevelRequirement = 0;
    public bool IsUnlockedByLevel = true;
    public bool IsUnlockedByTrophies;
    public string UnlockConditionStringId;
    public SkillCategory Category;
    public int BuyCost;
    public string BuyCurrency = "SC";

    /// <summary>
    /// Serialized source of the upgrades. SkillUpgrades is rebuilt from it.
    /// </summary>
    [SerializeField]
    private List<SkillUpgrade> skillUpgrades = new List<SkillUpgrade>();

    /// <summary>
    /// Keyed by upgrade type. Entries whose type is null are left out.
    /// </summary>
    public Dictionary<SkillUpgradeType, SkillUpgrade> SkillUpgrades = new Dictionary<SkillUpgradeType, SkillUpgrade>();

    #region properties
    public int Levels
    {
        get
        {
            // The level count is taken from the first upgrade's values, so an empty upgrade list
            // makes this throw.
            return skillUpgrades[0].Values.Count;
        }
    }
    #endregion

    #region init

    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }

    private void OnEnable()
    {
        // Values are refreshed from remote attributes on every active scene change.
        SceneManager.activeSceneChanged += updateVariables;
    }

    private void updateVariables()
    {
        var basePath = Category.ResourcePrefix + name;
        for (int i = 0; i < skillUpgrades.Count; ++i)
        {
            string attributeName = skillUpgrades[i].UpgradeType.name;
            // Current values are passed as defaults to the remote lookup.
            skillUpgrades[i].Values = SWRVE.GetResourceAttributeArray(basePath, attributeName, skillUpgrades[i].Values.ToArray()).ToList();
        }

        BuyCost = SWRVE.GetResourceAttribute(basePath, "BuyCost", BuyCost);
        BuyCurrency = SWRVE.GetResourceAttribute(basePath, "BuyCurrency", BuyCurrency);
        LevelRequirement = SWRVE.GetResourceAttribute(basePath, "LevelRequirement", LevelRequirement);
        refreshUpgradesDictionary();
    }

    private void updateVariables(Scene a, Scene b)
    {
        updateVariables();
    }

    /// <summary>
    /// The Id splits the asset name before each capital letter except the first, joins the parts
    /// with underscores and upper-cases them. OrbitalStrike becomes ORBITAL_STRIKE.
    /// </summary>
    private void initialize()
    {
        //set proper id
        Id = string.Join("_", Regex.Split(name, @"(?<!^)(?=[A-Z])")).ToUpper();

        //ensure every skill upgrade value list has the right amount of entries
        for (int i = 0; i < skillUpgrades.Count; ++i)
        {
            int n = skillUpgrades[i].Values.Count;
            // With Levels 5, a list of 7 loses its last 2 entries, and a list of 3 gains two
            // zeros.
            if (n > Levels)
            {
                skillUpgrades[i].Values.RemoveRange(Levels, n - Levels);
            }
            else if (n < Levels)
            {
                for (int j = 0, n1 = Levels - n; j < n1; ++j)
                {
                    skillUpgrades[i].Values.Add(0);
                }
            }
        }
        refreshUpgradesDictionary();
    }

    private void refreshUpgradesDictionary()
    {
        SkillUpgrades.Clear();
        for (int i = 0; i < skillUpgrades.Count; ++i)
        {
            if (skillUpgrades[i].UpgradeType != null)
            {
                // Two upgrades of the same type make Add throw.
                SkillUpgrades.Add(skillUpgrades[i].UpgradeType, skillUpgrades[i]);
            }
        }
    }
    #endregion

    public float GetSkillValue(SkillUpgradeType upgradeType, int level)
    {
        // Throws when the type has no entry. HasUpgradeType checks for one first.
        return SkillUpgrades[upgradeType].GetUpgradeValue(level);
    }

    public float GetSkillValue(SkillUpgradeType upgradeType)
    {
        int level = GameData.Instance.getSkillLevel(Id);
        return GetSkillValue(upgradeType, level);
    }

    public bool HasUpgradeType(SkillUpgradeType upgradeType)
    {
        return SkillUpgrades.ContainsKey(upgradeType);
    }

    public bool AreAllTokensFound()
    {
        int tokensRequiredToMax = GetAmountOfTokensNeededToMax();
        int aggregatedAmountOfTokens = GetAggregatedAmountOfTokens();

        return aggregatedAmountOfTokens >= tokensRequiredToMax;
    }

    /// <summary>
    /// Sums the price of every level-up step, from level 0 to Levels − 2. Four levels sum three
    /// steps.
    /// </summary>
    public int GetAmountOfTokensNeededToMax()
    {
        PriceListSpecs upgradePrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(UpgradePrices);
        int tokensCount = 0;
        for (int i = 0; i < Levels - 1; ++i)
        {
            int requiredTokensForLevelUp = upgradePrices.getRequiredTokensAtLevel(i);
            tokensCount += requiredTokensForLevelUp;
        }
        return tokensCount;
    }

    /// <summary>
    /// Counts tokens already spent on reached levels plus tokens held. At level 2 with step prices
    /// 10, 20 and 30, it is 30 plus the tokens held.
    /// </summary>
    public int GetAggregatedAmountOfTokens()
    {
        PriceListSpecs upgradePrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(UpgradePrices);

        int level = GameData.Instance.getSkillLevel(Id);
        int tokensCount = 0;
        for (int i = 0; i < Levels - 1; ++i)
        {
            int requiredTokensForLevelUp = upgradePrices.getRequiredTokensAtLevel(i);
            if (level > i)
            {
                tokensCount += requiredTokensForLevelUp;
            }
        }
        tokensCount += GameData.Instance.getTokenCount(Id);
        return tokensCount;
    }

    public bool IsMaxLevel()
    {
        int level = GameData.Instance.getSkillLevel(Id);
        int maxLevel = Levels - 1;
        // Levels are counted from zero, so the top level is Levels − 1.
        return level == maxLevel;
    }

    public string GetName()
    {
        return Localizer.text("SKILL_" + Id);
    }

    public string GetRarity()
    {
        PriceListSpecs upgradePrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(UpgradePrices);
        return upgradePrices.getRarityString();
    }

    public string GetDescription()
    {
        return Localizer.Instance.getLocalizedText("SKILL_" + Id + "_DESC");
    }

    public List<SkillUpgrade> GetSkillUpgrades()
    {
        return skillUpgrades;
    }

    public bool IsLocked()
    {
        bool isUnlockedBySkillChest = GameData.Instance.GetBoughtSkillsIds().Contains(Id);
        bool isUnlockedByLevel = IsUnlockedByLevel && GameData.Instance.getPlayerLevel() >= LevelRequirement;
        // A skill is open if it was bought, or if it unlocks by level and the player's level is
        // high enough. IsUnlockedByTrophies is not checked here.
        return !isUnlockedBySkillChest && !isUnlockedByLevel;
    }

    public bool CanSkillBeUpgraded()
    {
        int level = GameData.Instance.getSkillLevel(Id);
        int maxLevel = Levels - 1;
        int tokensCount = GameData.Instance.getTokenCount(Id);
        
        PriceListSpecs upgradePrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(UpgradePrices);
        int requiredTokensForLevelUp = upgradePrices.getRequiredTokensAtLevel(level);
        
        // Needs enough tokens for the current level's step and a level below the top.
        return tokensCount >= requiredTokensForLevelUp && level < maxLevel;
    }
}
