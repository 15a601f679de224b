/*
 * Tile for boss-fight events. It takes the boss-fight background set from the panel, titles the
 * tile with the level plus one, and skips chest setup. When requirements are unmet it greys out
 * and disables the play button. It lays out each reward with its rank points and progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsBossFightTileHandler : LiveEventsTileHandler
{
	protected override void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false) {
		LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.BossFightsBackgroundsHandler;

		base.SetUpTileComponents(false);

		// Level 0 gives the key "BOSSFIGHT_TITLE_LEVEL_1".
		TypeTitleText.text = Localizer.text("BOSSFIGHT_TITLE_LEVEL_" + (_liveEvent.eventLevel + 1));
	}

	protected override void SetupChest() {
		//Nothing particular about chest in bossfight!
	}

	protected override void SetUpUnlockRequirements() {
		base.SetUpUnlockRequirements();
	}

	protected override void UpdatePlayButtonActivityAndTexts(bool isActive) {
		//Update Play Button base on ReqWasMet and Button Type
		if (!RequirementsWasMet) {

			// Text 1 is shown when there is an entry fee and text 0 when entry is free; both keep
			// the disabled colors.
			if (_liveEvent.entranceFeeCost > 0) {
				PlayButtonTexts[0].gameObject.SetActive(false);
				PlayButtonTexts[1].gameObject.SetActive(true);
			} else {
				PlayButtonTexts[0].gameObject.SetActive(true);
				PlayButtonTexts[1].gameObject.SetActive(false);
			}

			PlayButtonBackgroundColorImage.color = DisabledButtonBackgroundColor;
			PlayButtonTopColorImage.color = DisabledButtonForegroundColor;

			PlayButtonHandler.interactable = false;
			DisablealbeButtonHandler.SetState(false);

		} else {
			base.UpdatePlayButtonActivityAndTexts(isActive);
		}


	}

	/// <summary>
	/// Completed count over the number of rewards: 2 completed of 4 gives 0.5.
	/// </summary>
	public virtual float GetProgress() {
		return (float) GameData.Instance.getLiveEventProgress(_liveEvent.eventLevel) / (float) _liveEvent.rewards.Count;
	}

	protected override void ShowRewards() {
		RewardProgressBarHandler.gameObject.SetActive(true);

		//We are setting up the progress bar here.
		RewardProgressBarHandler.clearRewards ();

		int i = 0;
		foreach (LiveEventReward r in _liveEvent.rewards) {
			RewardProgressBarHandler.addReward(r.rewardType, r.amount, r.chestName != string.Empty ? RewardChest : null);

			// Rank point labels are matched to rewards by index, for example "+50".
			RewardRankPoints[i].text = "+" + _liveEvent.rankPointsRewards[i];
			i++;
		}

		RewardProgressBarHandler.setProgress(GetProgress());


	}
}
