/*
 * Token chest asset whose reward amounts scale with progress. On enable and on every active scene
 * change, updateVariables rebuilds the RewardsScalling rows and the token frequencies from SWRVE
 * attributes under "Chest_" plus the asset name, and clears the index caches.
 * DisplayedCardsAmount, CoinsAmount and TotalTokenAmount read the row chosen by getScallingIndex.
 * That method scales by planet number while a LevelController exists and the first row has a
 * positive PlanetNumber, and by player level otherwise. It caches the chosen index for the last
 * value seen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "NewTokenCurrencyChest", menuName = "Config/TokenCurrencyChest")]
public class TokenCurrencyChest : ScriptableObject
{
    public string ChestName;
    public float CommonTokenFrequency;
    public float RareTokenFrequency;
    public float EpicTokenFrequency;
    public float GalacticTokenFrequency;
    public int GemsCost;
    public Texture RenderTexture;
    public SoundIds ChestShowSound;
    public SoundIds ChestOpenSound;
    public List<SkillCategory> BannedCategories;
    public List<ChestRewardScalling> RewardsScalling;
    public Sprite ChestIcon;

    /// <summary>
    /// The cached inputs use -1 as "not computed yet", so the next read recomputes. Each input has
    /// its own cached index.
    /// </summary>
    private int cachedPlayerLevel;
    private int cachedRewardScallingIndexForPlayerLevel;
    private int cachedPlanetNumber;
    private int cachedRewardScallingIndexForPlanetNumber;

    void OnEnable()
    {
        updateVariables();
        SceneManager.activeSceneChanged += updateVariables;
    }

    private void updateVariables()
    {
        // Resetting here makes getScallingIndex recompute after new rows are loaded.
        cachedPlayerLevel = -1;
        cachedPlanetNumber = -1;

        int[] PioneerLevels = SWRVE.GetResourceAttributeArray<int>("Chest_" + name, "PioneerLevel", new int[0]);
        int[] PlanetNumbers = SWRVE.GetResourceAttributeArray<int>("Chest_" + name, "PlanetNumber", new int[0]);
        int[] DisplayedCardsAmount = SWRVE.GetResourceAttributeArray<int>("Chest_" + name, "DisplayedCardsAmount", new int[0]);
        int[] CoinsAmount = SWRVE.GetResourceAttributeArray<int>("Chest_" + name, "CoinsAmount", new int[0]);
        int[] TotalTokenAmount = SWRVE.GetResourceAttributeArray<int>("Chest_" + name, "TotalTokenAmount", new int[0]);

        // The row count is the longer of the two threshold arrays.
        int size = PioneerLevels.Length < PlanetNumbers.Length ? PlanetNumbers.Length : PioneerLevels.Length;

        // Rows are rebuilt only when that count is non-zero and all three amount arrays match it.
        // Otherwise the serialized RewardsScalling stays as it was.
        if ((size != 0) && (DisplayedCardsAmount.Length == size) &&
            (CoinsAmount.Length == size) && (TotalTokenAmount.Length == size))
        {
            RewardsScalling = new List<ChestRewardScalling>();
            for (int i = 0; i < size; i++)
            {
                RewardsScalling.Add(new ChestRewardScalling());
                // Positions beyond a shorter threshold array get -1. An empty PlanetNumbers
                // therefore makes row 0's PlanetNumber -1, which turns planet-based scaling off.
                RewardsScalling[i].PioneerLevel = (i < PioneerLevels.Length) ? PioneerLevels[i] : -1;
                RewardsScalling[i].PlanetNumber = (i < PlanetNumbers.Length) ? PlanetNumbers[i] : -1;
                RewardsScalling[i].DisplayedCardsAmount = DisplayedCardsAmount[i];
                RewardsScalling[i].CoinsAmount = CoinsAmount[i];
                RewardsScalling[i].TotalTokenAmount = TotalTokenAmount[i];
            }
        }

        // Each frequency passes its serialized value as the fallback argument.
        CommonTokenFrequency = SWRVE.GetResourceAttribute<float>("Chest_" + name, "CommonTokenFrequency", CommonTokenFrequency);
        RareTokenFrequency = SWRVE.GetResourceAttribute<float>("Chest_" + name, "RareTokenFrequency", RareTokenFrequency);
        EpicTokenFrequency = SWRVE.GetResourceAttribute<float>("Chest_" + name, "EpicTokenFrequency", EpicTokenFrequency);
        GalacticTokenFrequency = SWRVE.GetResourceAttribute<float>("Chest_" + name, "GalacticTokenFrequency", GalacticTokenFrequency);
        // The gem cost comes from the platform-specific "ShopItems" resource under "GemsCost" plus
        // the asset name.
        GemsCost = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "GemsCost" + name, GemsCost);
    }

    void updateVariables(Scene a, Scene b)
    {
        updateVariables();
    }

    /// <summary>
    /// Every read picks its row through getScallingIndex, which returns 0 for an empty list or a
    /// value below the first threshold; an empty list reads as 0.
    /// </summary>
    public int DisplayedCardsAmount { get { return RewardsScalling.Count > 0 ? RewardsScalling[getScallingIndex()].DisplayedCardsAmount : 0; } }
    public int CoinsAmount { get { return RewardsScalling.Count > 0 ? RewardsScalling[getScallingIndex()].CoinsAmount : 0; } }
    public int TotalTokenAmount { get { return RewardsScalling.Count > 0 ? RewardsScalling[getScallingIndex()].TotalTokenAmount : 0; } }

    /// <summary>
    /// Rows must ascend by threshold; the result is the last row at or below the current value, or row 0 when none is.
    /// With PioneerLevel {1,5,10} and level 7, counter reaches 2, giving index 1.
    /// </summary>
    private int getScallingIndex()
    {
        // Planet scaling needs a live LevelController and a positive first PlanetNumber. Otherwise
        // the code falls through to player-level scaling.
        if (LevelController.Instance && (RewardsScalling.Count > 0) && (RewardsScalling[0].PlanetNumber > 0)) //scalling using planet number
        {
            // The planet number is the session level plus one. Example: PlanetNumber {1,3,6} with
            // session level 3 gives planet 4, counter 2 and index 1.
            int currpanetNumber = GameData.Instance.getSessionLevel() + 1; ;
            if (currpanetNumber == cachedPlanetNumber)
            {
                return cachedRewardScallingIndexForPlanetNumber;
            }
            else
            {
                int counter = 0;
                for (int i = 0; (i < RewardsScalling.Count) && (RewardsScalling[i].PlanetNumber <= currpanetNumber); i++)
                {
                    counter++;
                }
                cachedPlanetNumber = currpanetNumber;
                // Mathf.Max maps a zero count, where the current value is below the first
                // threshold, to row 0.
                cachedRewardScallingIndexForPlanetNumber = Mathf.Max(counter - 1, 0);
                return cachedRewardScallingIndexForPlanetNumber;
            }
        }

        //other cases scalling using player level
        int currLevel = GameData.Instance.getPlayerLevel();
        // Reuses the index while the player level is unchanged since the last lookup.
        if (currLevel == cachedPlayerLevel)
        {
            return cachedRewardScallingIndexForPlayerLevel;
        }
        else
        {
            int counter = 0;
            for (int i = 0; (i < RewardsScalling.Count) && (RewardsScalling[i].PioneerLevel <= currLevel); i++)
            {
                counter++;
            }
            cachedPlayerLevel = currLevel;
            cachedRewardScallingIndexForPlayerLevel = Mathf.Max(counter - 1, 0);
            return cachedRewardScallingIndexForPlayerLevel;
        }
    }
}
