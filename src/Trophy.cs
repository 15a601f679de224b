/*
 * Describes one trophy as a ScriptableObject asset whose Id comes from the asset name. Its
 * progress, claim state and lock state are read live from GameData.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "NewTrophy", menuName = "Config/Trophy")]
public class Trophy : ScriptableObject
{
    public string Id;
    public string DescriptionId;
    public int TargetValueProgress;
    public Sprite Icon;
    public TrophyTier Tier;

    public int AmountOfTrophiesToUnlock;
    [Tooltip("True means that this trophy will not be shown, unless already achieved by player")]
    public bool Legacy;

    public List<TrophyCondition> Conditions;

    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }

    private void initialize()
    {
        // Splits the asset name before each capital letter except the first, joins the parts with
        // underscores and upper-cases them, so "FinishTutorial" becomes "FINISH_TUTORIAL" with
        // description key "FINISH_TUTORIAL_DESC". This runs on Awake and OnValidate, so any value
        // typed into Id is overwritten.
        Id = string.Join("_", Regex.Split(name, @"(?<!^)(?=[A-Z])")).ToUpper();
        DescriptionId = Id + "_DESC";
    }

    public bool IsProgressCompleted()
    {
        int trophyProgress = GameData.Instance.GetTrophyProgress(this);
        return trophyProgress >= TargetValueProgress;
    }

    public bool IsFinished()
    {
        // Finished means the target was reached and the reward has already been claimed.
        return IsProgressCompleted() && !IsReadyToClaim();
    }

    public bool IsLocked()
    {
        int finishedTrophiesInTier = GameData.Instance.FinishedTrophiesAmount[Tier];
        // Compares trophies claimed in this tier, counted in ClaimTrophy, against the threshold; a
        // threshold of 0 never locks.
        return finishedTrophiesInTier < AmountOfTrophiesToUnlock;
    }

    public bool IsReadyToClaim()
    {
        return GameData.Instance.GetTrophiesData()[Id].ReadyToClaim;
    } 
}
