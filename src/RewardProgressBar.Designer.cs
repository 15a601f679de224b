using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardProgressBar : MonoBehaviour 
{
    [System.Serializable]
    public class RewardContainer
    {
        public GameObject rewardContainer;
        public Image rewardBG;
        public Image rewardIcon;
        public Text rewardAmount;
        public GameObject archievedParticle;
        public GameObject checkmark;
        public bool ShowRankPoints;
        public Text RankPointsTextRef;
    }

    public Sprite rewardIconCoins;
    public Sprite rewardIconGems;
    public Sprite rewardIconRankPoints;

    public Image fillbar;
    public List<RewardContainer> rewardContainers;

    protected List<RewardItem> _rewards;
    protected float _progressBarWidth;
    protected float _rewardWidth;
    protected float _progress;
    protected int _numberOfGainedRewards;
    protected Material _shineMaterial;
    private bool _shineMaterialInitialized;

    protected virtual void Awake()
    {
        _progressBarWidth = fillbar.GetComponent<RectTransform>().rect.size.x;
        _rewardWidth = rewardContainers[0].rewardContainer.GetComponent<RectTransform>().rect.size.x;
        _shineMaterial = rewardContainers[0].rewardIcon.material;

        _shineMaterialInitialized = true;
		clearRewards ();
    }

    protected class RewardItem
    {
        public RewardType rewardType;
        public int rewardAmount;
        public TokenCurrencyChest chest;
        public int rewardRankPoints;

        public RewardItem(RewardType type, int amount, TokenCurrencyChest tokenChest, int rankPoints = -1)
        {
            rewardType = type;
            rewardAmount = amount;
            chest = tokenChest;
            rewardRankPoints = rankPoints;
        }
    }

    protected virtual void updateRewardList()
    {
        float spacing = (_rewards.Count > 0) ?
            (_progressBarWidth - _rewardWidth * _rewards.Count) / _rewards.Count
            : 0;
        for (int i = 0; i < rewardContainers.Count; i++)
        {
            rewardContainers[i].rewardContainer.SetActive(i < _rewards.Count);
            if (i < _rewards.Count)
            {
                RectTransform rt = rewardContainers[i].rewardContainer.GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(1.13f * spacing + (spacing+ _rewardWidth) * i, rt.anchoredPosition.y);

                rewardContainers[i].rewardAmount.text = "x" + _rewards[i].rewardAmount;
                if (_rewards[i].rewardType == RewardType.REWARD_COINS)
                {
                    rewardContainers[i].rewardIcon.sprite = rewardIconCoins;
                }
                else if (_rewards[i].rewardType == RewardType.REWARD_GEMS)
                {
                    rewardContainers[i].rewardIcon.sprite = rewardIconGems;
                }else if (_rewards[i].rewardType == RewardType.REWARD_RANKPOINTS)
                {
                    
                    rewardContainers[i].rewardAmount.text = "+" + _rewards[i].rewardAmount;
                    rewardContainers[i].rewardIcon.sprite = rewardIconRankPoints;
                }
                else if (_rewards[i].rewardType == RewardType.REWARD_CHEST)
                {
                    rewardContainers[i].rewardIcon.sprite = _rewards[i].chest.ChestIcon;
                }
                if (rewardContainers[i].ShowRankPoints)
                {
                    if (rewardContainers[i].RankPointsTextRef != null && _rewards[i].rewardRankPoints > 0)
                    {
                        rewardContainers[i].RankPointsTextRef.gameObject.SetActive(true);
                        rewardContainers[i].RankPointsTextRef.text = string.Format("+{0} ", _rewards[i].rewardRankPoints) + Localizer.text("RANK_POINTS");
                    }
                }
            }
        }
        setProgress(_progress);
    }

    private IEnumerator showRewardParticles(int rewardIndex, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        rewardContainers[rewardIndex].archievedParticle.SetActive(true);        
    }

    private IEnumerator scaleInRewardCoroutine(int rewardIndex, float delay)
    {        
        yield return new WaitForSecondsRealtime(delay);      

        GameObject rewardIconObj = rewardContainers[rewardIndex].rewardIcon.gameObject;        
        rewardIconObj.SetActive(true);   

        Hashtable sizeParams = new Hashtable();
        sizeParams.Add("scale", Vector3.one * 3.0f);       
        sizeParams.Add("time", 0.2f);
        sizeParams.Add("ignoretimescale", true);
        sizeParams.Add("easytype", " spring");
        iTween.ScaleFrom(rewardIconObj, sizeParams);

        SoundIds anotherSoundid = rewardIndex == 0 ? SoundIds.SOUND_ICON_3 : SoundIds.SOUND_ICON_2;        
        anotherSoundid = rewardIndex >= 2 ? SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_3 : anotherSoundid;
        AudioManager.Instance.playSound(anotherSoundid);
        StartCoroutine(showRewardParticles(rewardIndex, 0.2f));
    }

    public void scaleInReward(int rewardIndex, float delay)
    {
        rewardContainers[rewardIndex].rewardIcon.gameObject.SetActive(false);
        rewardContainers[rewardIndex].archievedParticle.SetActive(false);

        StartCoroutine(scaleInRewardCoroutine(rewardIndex, delay));
    }

    public void addReward(RewardType rewardType, int rewardAmount, TokenCurrencyChest chest = null, int RankPoints = -1)
    {
        _rewards.Add(new RewardItem(rewardType, rewardAmount, chest, RankPoints));
        updateRewardList();
    }

    public void checkmarkReward(int rewardIndex)
    {
        rewardContainers[rewardIndex].checkmark.SetActive(true);
    }

    public virtual void setProgress(float progress)
    {
        _progress = progress;

        _numberOfGainedRewards = 0;
        progress = Mathf.Clamp(progress, 0, 1);

        float marginWidth = _progressBarWidth - _rewards.Count * _rewardWidth;
        float fillAmount = progress * marginWidth/ _progressBarWidth;
        for (int i = 0; i < rewardContainers.Count && i < _rewards.Count; i++)
        {
            float barition = (1+ i) / (float)_rewards.Count;

            if (progress >= barition)
            {
                fillAmount += _rewardWidth  / _progressBarWidth;
                _numberOfGainedRewards++;
            }
            rewardContainers[i].rewardBG.gameObject.SetActive(progress >= barition);

            if (_shineMaterialInitialized)
            {
                rewardContainers[i].rewardIcon.material = progress >= barition ? _shineMaterial : null;
            }

            if ((!rewardContainers[i].checkmark.activeSelf) && rewardContainers[i].archievedParticle)
            {
                rewardContainers[i].archievedParticle.SetActive(progress >= barition);
                rewardContainers[i].checkmark.SetActive(progress >= barition);
            }
        }
        fillbar.fillAmount = fillAmount;

    }

    public float getProgress()
    {
        return _progress;
    }

    public int getNumberOfGainedRewards()
    {
        return _numberOfGainedRewards;
    }

	public void clearRewards()
	{
        _rewards = new List<RewardItem>();

		for (int i = 0; i < rewardContainers.Count; i++)
		{
			if (rewardContainers [i].archievedParticle) {
				rewardContainers [i].archievedParticle.SetActive (false);
			}
			if (rewardContainers [i].checkmark) {
                rewardContainers [i].checkmark.SetActive (false);
            }
        }

        updateRewardList();

        setProgress(0);
	}

    public int getRewardAmount(RewardType rewardType, int numberOfRewardsAlreadyWon)
    {
        int retVal = 0;
        for (int i = numberOfRewardsAlreadyWon; i < _numberOfGainedRewards && i < _rewards.Count; i++)
        {
            if (_rewards[i].rewardType == rewardType)
            {
                retVal += _rewards[i].rewardAmount;
            }
        }
        return retVal;
    }
    public int getCoinsReward(int numberOfRewardsAlreadyWon)
    {
        return getRewardAmount(RewardType.REWARD_COINS, numberOfRewardsAlreadyWon);
    }

    public int getGemsReward(int numberOfRewardsAlreadyWon)
    {
        return getRewardAmount(RewardType.REWARD_GEMS, numberOfRewardsAlreadyWon);
    }

    public int getRankPointsReward(int numberOfRewardsAlreadyWon)
    {
        return getRewardAmount(RewardType.REWARD_RANKPOINTS, numberOfRewardsAlreadyWon);
    }

    public TokenCurrencyChest getChestReward(int numberOfRewardsAlreadyWon)
    {
        for (int i = numberOfRewardsAlreadyWon; i < _numberOfGainedRewards && i < _rewards.Count; i++)
        {
            if (_rewards[i].rewardType == RewardType.REWARD_CHEST)
            {
                return _rewards[i].chest;
            }
        }
        return null;
    }
}
