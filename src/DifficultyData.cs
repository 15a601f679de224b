using System;
using System.Runtime.Serialization;

/// <summary>
/// The player's performance record, kept in the profile. Within the chapter being judged each
/// finished mission adds its performance (the lowest health ratio of the run) to an average; when
/// the chapter's last mission is finished, an average above the target band makes later missions
/// harder and one below it easier (DifficultyManager's target band and step sizes), and the next
/// chapter is judged. The resulting modifier applies to missions from the judged chapter on, so
/// replays of earlier chapters keep their difficulty.
/// </summary>
[Serializable]
[DataContract]
public class DifficultyData
{
    [DataMember]
    public int CurrentChapterNumber = 1;

    [DataMember]
    public float CurrentChapterAveragePerformance;

    [DataMember]
    public int CurrentChapterMissionAttempts;

    [DataMember]
    public float PerformanceDifficultyModifier;

    public void RegisterPlayerPerformance(float performance)
    {
        CurrentChapterAveragePerformance = (CurrentChapterAveragePerformance * CurrentChapterMissionAttempts + performance) / (CurrentChapterMissionAttempts + 1);
        CurrentChapterMissionAttempts++;
    }

    public void RegisterChapterFinished()
    {
        DifficultyManager manager = GameData.Instance != null ? GameData.Instance.GetDifficultyManager() : null;
        if (manager != null && CurrentChapterMissionAttempts > 0)
        {
            if (CurrentChapterAveragePerformance > manager.PlayerTargetPerformanceMax)
            {
                PerformanceDifficultyModifier += manager.GoodSectorPerformanceMultiplier;
            }
            else if (CurrentChapterAveragePerformance < manager.PlayerTargetPerformanceMin)
            {
                PerformanceDifficultyModifier -= manager.BadSectorPerformanceMultiplier;
            }
        }
        CurrentChapterNumber++;
        CurrentChapterAveragePerformance = 0f;
        CurrentChapterMissionAttempts = 0;
    }

    /// <summary>
    /// The modifier added to the difficulty curve for a mission (1-based number).
    /// </summary>
    public float GetPerformanceDifficultyModifier(int missionNumber)
    {
        GalaxyCampaign campaign = GameData.Instance != null ? GameData.Instance.getCampaign() : null;
        if (campaign != null && campaign.GetMissionChapterNumber(missionNumber) < CurrentChapterNumber)
        {
            return 0f;
        }
        return PerformanceDifficultyModifier;
    }
}
