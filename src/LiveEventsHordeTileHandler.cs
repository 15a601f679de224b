/*
 * Horde variant of a live event tile. It uses horde backgrounds and a per-level title and has no
 * chest. It greys out the play button when requirements aren't met and shows rewards with progress
 * taken from the saved per-level progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsHordeTileHandler : LiveEventsTileHandler
{
    protected override void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false)
    {
        // Assigned before base setup runs; the base is called with false whatever the argument.
        LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.HordeBackgroundsHandler;
        base.SetUpTileComponents(false);

        // The title key is 1-based, so eventLevel 0 reads HORDE_TITLE_LEVEL_1.
        TypeTitleText.text = Localizer.text("HORDE_TITLE_LEVEL_" + (_liveEvent.eventLevel + 1));
    }

    protected override void SetupChest()
    {
        //no chest in the horde event
    }

    protected override void SetUpUnlockRequirements()
    {
        base.SetUpUnlockRequirements();
    }

    protected override void UpdatePlayButtonActivityAndTexts(bool isActive)
    {
        // When requirements are unmet, text 1 shows if there is an entrance fee and text 0
        // otherwise, with disabled colours and no interaction.
        if (!RequirementsWasMet)
        {
            if (_liveEvent.entranceFeeCost > 0)
            {
                PlayButtonTexts[0].gameObject.SetActive(false);
                PlayButtonTexts[1].gameObject.SetActive(true);
            }
            else
            {
                PlayButtonTexts[0].gameObject.SetActive(true);
                PlayButtonTexts[1].gameObject.SetActive(false);
            }

            PlayButtonBackgroundColorImage.color = DisabledButtonBackgroundColor;
            PlayButtonTopColorImage.color = DisabledButtonForegroundColor;
            PlayButtonHandler.interactable = false;

            DisablealbeButtonHandler.SetState(false);
        }
        else
        {
            base.UpdatePlayButtonActivityAndTexts(isActive);
        }
    }

    public virtual float GetProgress()
    {
        // Fraction of rewards reached: saved progress 3 with 5 rewards gives 0.6.
        return (float)GameData.Instance.getLiveEventProgress(_liveEvent.eventLevel) / _liveEvent.rewards.Count;
    }
    protected override void ShowRewards()
    {
        RewardProgressBarHandler.gameObject.SetActive(true);

        //clear current rewards
        RewardProgressBarHandler.clearRewards();

        int liveEventRewardCounter = 0;

        //add each reward
        foreach (LiveEventReward reward in _liveEvent.rewards)
        {
            // Rank points go to separate labels, so -1 is passed to the bar; RewardRankPoints
            // needs one label per reward.
            RewardProgressBarHandler.addReward(reward.rewardType, reward.amount, reward.chestName != string.Empty ? RewardChest : null, -1);
            RewardRankPoints[liveEventRewardCounter].text = "+" + _liveEvent.rankPointsRewards[liveEventRewardCounter];
            liveEventRewardCounter++;
        }

        RewardProgressBarHandler.setProgress(GetProgress());
    }
}
