/*
 * Holds the trophy configuration as a ScriptableObject asset: single trophies and category lists
 * set in the inspector, the three tiers, and rewards per collection. On Awake and on every
 * inspector validation, reflection gathers all of those trophies into TrophiesDictionary keyed by
 * Id. The rest of the trophy code looks trophies up through that dictionary. While the asset is
 * enabled, each active-scene change refreshes the reward amounts from SWRVE resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "NewPioneerTrophies", menuName = "Config/PioneerTrophies")]
public class PioneerTrophies : ScriptableObject
{
    [Space(8)] [Header("TROPHIES")]
    
    public List<Trophy> KillEnemiesTrophies;
    public List<Trophy> KillEliteEnemiesOnChapters12AndUpTrophies;    
    public List<Trophy> KillXeldarTrophies;
    public List<Trophy> KillBossesTrophies;
    public List<Trophy> KillConcreteBossesTrophies;
    public List<Trophy> LevelUpItemsTrophies;
    public List<Trophy> CollectSomethingTrophies;
    public List<Trophy> SpendSomethingTrophies;
    public List<Trophy> ReachPlanetTrophies;
    public List<Trophy> FinishChapterTrophies;
    public List<Trophy> AdvanceInEventsTrophies;
    public List<Trophy> PerfectBossFightsTrophies;
    public List<Trophy> UpgradeBaseBuildingsTrophies;
    public List<Trophy> BeFirstInHordeTrophies;
    public List<Trophy> AllStarsInChapterTrophies;
    
    public List<Trophy> GetArtifactsTrophies;
    public List<Trophy> GetArtifactsFromPlanetTypeTrophies;
    public List<Trophy> GetArtifactFromPlanetTrophies;
    public List<Trophy> IsBossFightTropies;

    public Trophy FinishTutorial;
    public Trophy FinishEventFlawless;
    public Trophy SoManyKills;
    public Trophy DontLetRobotDie;
    public Trophy KillBossWithoutShooting;
    public Trophy ExchangeGemsForCoins;
    public Trophy ChangePlayerName;
    public Trophy FinishEveryLiveEvent;
    public Trophy ReviveTwice;
    public Trophy DontOverheat;

    [Space(8)][Header("TIERS")]
    public TrophyTier BronzeTier;
    public TrophyTier SilverTier;
    public TrophyTier GoldTier;

    [Space(8)]
    [Header("REWARDS")]
    [SerializeField]
    public CollectionsReward[] rewardsForCollection;
    /// <summary>
    /// Filled only by initialize. Unity does not serialize a Dictionary, so it is rebuilt on Awake
    /// and OnValidate instead of being saved with the asset.
    /// </summary>
    public Dictionary<string, Trophy> TrophiesDictionary = new Dictionary<string, Trophy>();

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
        // From here on, every active-scene change runs the reward refresh.
        SceneManager.activeSceneChanged += updateVariables;
    }

    private void updateVariables()
    {
        for (int i = 0; i < rewardsForCollection.Length; i++)
        {
            // Reads the "TrophyRoomRewards" resource attribute named after the reward's skill Id.
            // The current amount is passed as the default, so a missing remote value keeps the
            // asset value.
            rewardsForCollection[i].amount = SWRVE.GetResourceAttribute("TrophyRoomRewards", rewardsForCollection[i].skill.Id, rewardsForCollection[i].amount);
        }
    }
    /// <summary>
    /// This overload matches the activeSceneChanged signature and only forwards to the
    /// parameterless refresh.
    /// </summary>
    private void updateVariables(Scene a, Scene b)
    {
        updateVariables();
    }

    private void initialize()
    {
        // Picks every public instance field whose declared type is exactly Trophy and whose value
        // is not null. The second query does the same for List<Trophy>, so the dictionary field
        // and the reward array are left out by type.
        List<FieldInfo> singleTrophies = typeof(PioneerTrophies).GetFields(BindingFlags.Public | BindingFlags.Instance).Where((x) =>
        {
            return x.GetValue(this) != null && x.FieldType == typeof(Trophy);
        }).ToList();

        List<FieldInfo> trophyLists = typeof(PioneerTrophies).GetFields(BindingFlags.Public | BindingFlags.Instance).Where((x) =>
        {
            return x.GetValue(this) != null && x.FieldType == typeof(List<Trophy>);
        }).ToList();

        // Clearing first lets repeated OnValidate calls rebuild without stale entries. Add still
        // throws if two configured trophies share an Id, including one trophy referenced from two
        // fields.
        TrophiesDictionary.Clear();
        for (int i = 0; i < singleTrophies.Count; i++)
        {
            Trophy trophy = (Trophy)singleTrophies[i].GetValue(this);
            TrophiesDictionary.Add(trophy.Id, trophy);
        }

        for (int i = 0; i < trophyLists.Count; i++)
        {
            List<Trophy> trophies = (List<Trophy>)trophyLists[i].GetValue(this);
            for (int j = 0; j < trophies.Count; j++)
            {
                TrophiesDictionary.Add(trophies[j].Id, trophies[j]);
            }
        }
    }

    public CollectionsReward GetRewardInformations(Skill skill)
    {
        // Copies the array into a list so Find can be used. It returns the first reward whose
        // skill equals the argument, or the type's default when none matches.
        return new List<CollectionsReward>(rewardsForCollection).Find((x) => { return x.skill.Equals(skill); });
    }
}
