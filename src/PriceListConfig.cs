/*
 * Card rarity economics. PriceListSpecs turns a card level into an upgrade price, a required token
 * count and an XP gain, and gives the localized rarity name. PriceListConfig overwrites the three
 * level arrays from SWRVE resource attributes named "CardsRarity_" plus each entry's name. It does
 * this in Start and again on every active scene change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class PriceListSpecs : IListItem<PriceListIds>
{
    [Tooltip("List size should be at least the size of available upgrades. If lesser than, the last price will be used multiple times.")]
    public int[] upgradePrices;
    public int[] requiredTokens;
    public AnimationCurve minNumberOfTokensFromChest;
    public AnimationCurve maxNumberOfTokensFromChest;
    [Tooltip("XP% gain configuration")]
    public int[] xpGainPercentage;

    public Color darkColor;
    public Color mediumColor;
    public Color lightColor;

    public SoundIds ShowSoundId;
    public float DelayOfTheSound;
    public SoundIds AdditionalSoundId = SoundIds.SOUND_NONE;
    public SoundIds AdditionalDelayedSoundId = SoundIds.SOUND_NONE;

    public int getPriceAtLevel(int level)
    {
        if (upgradePrices.Length == 0)
            return 0;

        // Levels past the end reuse the last price. Example: prices {10,20,40} at level 5 give 40.
        if (level > upgradePrices.Length - 1)
        {
            return Mathf.CeilToInt(upgradePrices[upgradePrices.Length - 1]);
        }

        return Mathf.CeilToInt(upgradePrices[level]);
    }

    public int getXpGainAtLevel(int cardLevel)
    {
        if (xpGainPercentage.Length < 1)
            return 0;

        // Clamps into the array bounds, so out-of-range card levels use the first or last
        // percentage.
        cardLevel = Mathf.Clamp(cardLevel, 0, xpGainPercentage.Length - 1);
        int xpForNextLevel = GameData.Instance.GetExperienceToLevel(GameData.Instance.getPlayerLevel() + 1, true, -1);
        // Integer math truncates. Example: 999 XP to the next level at 15% gives 14985 / 100 =
        // 149.
        return xpForNextLevel * xpGainPercentage[cardLevel] / 100;
    }

    public int getXpGain(int cardLevel)
    {
        return getXpGainAtLevel(cardLevel);
    }

    public int getRequiredTokensAtLevel(int level)
    {
        if (requiredTokens.Length == 0)
            return 0;

        // Levels above the end clamp to the last entry, while negative levels fall through to 0.
        // Example: {2,4,10} gives 10 at level 7 and 0 at level -1.
        if (level > requiredTokens.Length - 1)
            level = requiredTokens.Length - 1;

        int returnValue = 0;

        if (level >= 0)
            returnValue = requiredTokens[level];

        return returnValue;
    }

    public string getRarityString()
    {
        // Ids other than these four rarities yield string.Empty.
        if (id == PriceListIds.LIST_PRICE_COMMON)
        {
            return Localizer.Instance.getLocalizedText("RARITY_COMMON");
        }
        else if (id == PriceListIds.LIST_PRICE_RARE)
        {
            return Localizer.Instance.getLocalizedText("RARITY_RARE");
        }
        else if (id == PriceListIds.LIST_PRICE_EPIC)
        {
            return Localizer.Instance.getLocalizedText("RARITY_EPIC");
        }
        else if (id == PriceListIds.LIST_PRICE_GALACTIC)
        {
            return Localizer.Instance.getLocalizedText("RARITY_GALACTIC");
        }
        return string.Empty;
    }
}

public class PriceListConfig : ListConfig<PriceListSpecs, PriceListIds>
{
    void Start()
    {
        updateVariables();
        // Reapplies the values after each active scene change.
        SceneManager.activeSceneChanged += updateVariables;
    }

    private void updateVariables()
    {
        foreach (PriceListSpecs priceSpecs in specs)
        {
            // The current array is passed as the fallback argument of each SWRVE read.
            priceSpecs.upgradePrices = SWRVE.GetResourceAttributeArray<int>("CardsRarity_" + priceSpecs.name, "UpgradePrices", priceSpecs.upgradePrices);
            priceSpecs.requiredTokens = SWRVE.GetResourceAttributeArray<int>("CardsRarity_" + priceSpecs.name, "RequiredTokens", priceSpecs.requiredTokens);
            priceSpecs.xpGainPercentage = SWRVE.GetResourceAttributeArray<int>("CardsRarity_" + priceSpecs.name, "XpGainPercentage", priceSpecs.xpGainPercentage);
        }
    }

    void updateVariables(Scene a, Scene b)
    {
        updateVariables();
    }
}
