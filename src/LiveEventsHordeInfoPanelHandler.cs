/*
 * Adds a horde reward progress bar to the shared live event info panel. The bar is filled from the
 * event's rewards and rank points and from the horde tile's progress, and gained rewards are then
 * checkmarked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsHordeInfoPanelHandler : LiveEventsInfoPanelHandler
{
    [Header("Horde Info Panel Specifics")]
    public RewardProgressBar RewardProgressBarHandler;

    //Members
    protected LiveEventsHordeTileHandler LiveEventsHordeTileHandlerReference;

    protected override void SetUpInfo()
    {
        base.SetUpInfo();

        // The tile passed to SetEvent must be a LiveEventsHordeTileHandler, or this cast throws.
        LiveEventsHordeTileHandlerReference = (LiveEventsHordeTileHandler)LiveEventsTileHandlerReference;

        //clear current rewards
        RewardProgressBarHandler.clearRewards();

        int liveEventRewardCounter = 0;

        //add each reward
        foreach (LiveEventReward reward in _liveEvent.rewards)
        {
            // rankPointsRewards is indexed in step with rewards, so it needs at least as many
            // entries as there are rewards.
            RewardProgressBarHandler.addReward(reward.rewardType, reward.amount, reward.chestName != string.Empty ? RewardChest : null, _liveEvent.rankPointsRewards[liveEventRewardCounter]);
            liveEventRewardCounter++;
        }

        //Progress
        float Progress = LiveEventsHordeTileHandlerReference.GetProgress();
        // Checkmarks go on rewards from the first one onwards, using the count the bar reports
        // after setProgress.
        RewardProgressBarHandler.setProgress(Progress);

        //checkmark gained rewards
        for (int i = 0; i < RewardProgressBarHandler.getNumberOfGainedRewards(); i++)
        {
            RewardProgressBarHandler.checkmarkReward(i);
        }
    }
}
