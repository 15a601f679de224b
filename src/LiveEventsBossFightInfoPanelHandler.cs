/*
 * Info panel for a boss-fight event. After the base setup, it refills the reward bar with each
 * reward and its rank points, sets the progress from the tile, and checks off gained rewards.
 */
using UnityEngine;

public class LiveEventsBossFightInfoPanelHandler : LiveEventsInfoPanelHandler
{
	[Header("Horde Info Panel Specifics")]
	public RewardProgressBar RewardProgressBarHandler;

	protected LiveEventsBossFightTileHandler LiveEventsHordeTileHandlerReference;

	protected override void SetUpInfo() {
		base.SetUpInfo();

		LiveEventsHordeTileHandlerReference = (LiveEventsBossFightTileHandler)LiveEventsTileHandlerReference;

		RewardProgressBarHandler.clearRewards ();

		int i = 0;
		foreach (LiveEventReward r in _liveEvent.rewards) {
			// rankPointsRewards is indexed in step with rewards; the chest sprite is passed only
			// when chestName is non-empty.
			RewardProgressBarHandler.addReward(r.rewardType, r.amount, r.chestName != string.Empty ? RewardChest : null, _liveEvent.rankPointsRewards[i]);
			i++;
		}

		float progress = LiveEventsHordeTileHandlerReference.GetProgress();

		RewardProgressBarHandler.setProgress(progress);

		// Checks off the first N rewards, where N is the bar's gained-reward count.
		for (int j = 0; j < RewardProgressBarHandler.getNumberOfGainedRewards(); j++) {
			RewardProgressBarHandler.checkmarkReward(j);
		}
	}
}
