/*
 * Boss-fight variant of the reward bar, active only when the session live event type is
 * "BOSSFIGHT". Rewards are laid out right to left, and the fill shows 1 − progress, so it drains
 * as the boss loses health. setProgress counts reward i as gained once progress reaches (i + 1) /
 * count.
 */
using UnityEngine;

public class BossFightEventRewardProgressBar : RewardProgressBar
{
    protected override void Awake()
    {
        base.Awake();

        LiveEvent liveEvent = GameData.Instance.getSessionLiveEvent();
        gameObject.SetActive(liveEvent != null && liveEvent.eventType == "BOSSFIGHT");
    }

    // Update the position of the rewards.
    protected override void updateRewardList()
    {        
        base.updateRewardList();

        // With no rewards the spacing is 0, which avoids dividing by zero.
        var sizeBetweenRewards = _rewards.Count <= 0 ? 0 : (_progressBarWidth / _rewards.Count);

        for (int i = 0; i < rewardContainers.Count; ++i)
        {
            // Disable rewards we don't have.
            rewardContainers[i].rewardContainer.SetActive(i < _rewards.Count);
            if (i < _rewards.Count)
            {
                // Position the rewards in the progress bar.
                var rewardTransform = rewardContainers[i].rewardContainer.GetComponent<RectTransform>();
                // E.g. width 600 and 3 rewards give spacing 200: reward 0 sits at 400 and reward 2
                // at 0, each shifted left by half a reward width.
                rewardTransform.anchoredPosition = new Vector2(sizeBetweenRewards * (_rewards.Count - i - 1) - _rewardWidth * 0.5f, rewardTransform.anchoredPosition.y);
            }
        }
    }

    public override void setProgress(float progress)
    {
        // The raw value is stored before clamping, so getProgress can return values outside 0–1.
        _progress = progress;
        _numberOfGainedRewards = 0;

        progress = Mathf.Clamp(progress, 0.0f, 1.0f);
        for (int i = 0; i < rewardContainers.Count && i < _rewards.Count; ++i)
        {
            // E.g. 4 rewards give thresholds 0.25, 0.5, 0.75 and 1.0.
            var rewardProgress = (float)(1 + i) / _rewards.Count;
            if (progress >= rewardProgress)
            {
                _numberOfGainedRewards++;
            }

            rewardContainers[i].rewardBG.gameObject.SetActive(progress >= rewardProgress);
            // Just turn on shine.
            rewardContainers[i].rewardIcon.material = progress >= rewardProgress ? _shineMaterial : null;

            // Particle and checkmark change only while the checkmark is hidden; once shown they
            // stay on.
            if (!rewardContainers[i].checkmark.activeSelf && rewardContainers[i].archievedParticle)
            {
                rewardContainers[i].archievedParticle.SetActive(progress >= rewardProgress);
                rewardContainers[i].checkmark.SetActive(progress >= rewardProgress);
            }
        }

        fillbar.fillAmount = 1.0f - progress;
    }
}
