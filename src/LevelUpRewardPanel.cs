/*
 * Shows one level-up reward at a time inside a shared RewardPanelHandler. The reward is either a
 * skill unlocked at that level or an amount of coins. Enabling the object works out the next level
 * that has not been rewarded yet, then either hides again or plays the header animation. The
 * handler later calls DelayedRewardCoroutine to reveal the reward and ContinueClicked to grant it.
 * ContinueClicked records the level as rewarded and shows the panel again while levels remain, so
 * several pending levels are handed out one after another.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpRewardPanel : MonoBehaviour
{
    [Header("REWARD LevelUp")]
    public GameObject CurrencyReward;
    public GameObject GemsReward;
    public Text CurrencyAmountText;
    public RewardPanelHandler rewardPanel;
    /// <summary>
    /// Parallel arrays: the amount at index i is paid from the level at index i of
    /// RewardedCoinsLevelThresholds upward. Both arrays need the same length, and the thresholds
    /// must be in ascending order.
    /// </summary>
    public int[] RewardedCoinsAmounts = null;
    public int[] RewardedCoinsLevelThresholds = null;
    private Skill rewardedSkill = null;

    void Awake()
    {
        // Replaces the inspector values with arrays read through SWRVE from the "Player" resource,
        // passing the current arrays as the third argument.
        RewardedCoinsAmounts = SWRVE.GetResourceAttributeArray<int>("Player", "RewardedCoinsAmounts", RewardedCoinsAmounts);
        RewardedCoinsLevelThresholds = SWRVE.GetResourceAttributeArray<int>("Player", "RewardedCoinsLevelThresholds", RewardedCoinsLevelThresholds);
    }

    private void OnEnable()
    {
        int levelToReward = getRewardedLevel();
        var playerLevel = GameData.Instance.getPlayerLevel();
        // A rewarded level above the player's level means every level has been rewarded. For
        // example, reward given for 5 with player level 5 gives 6 > 5, so the panel hides at once.
        if (levelToReward > playerLevel || GameData.Instance.DebugDisableLevelUpPopup)
        {
            rewardPanel.Hide(this.gameObject);
            return;
        }
        List<Skill> unlockedList = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();
        // Takes the first skill unlocked exactly at this level. If the player already owns it,
        // rewardedSkill is cleared and coins are paid instead.
        rewardedSkill = unlockedList.Find(x => x.IsUnlockedByLevel && x.LevelRequirement == levelToReward);
        List<string> boughtUnlockedList = GameData.Instance.GetBoughtSkillsIds();
        if (rewardedSkill != null && boughtUnlockedList.Contains(rewardedSkill.Id))
        {
            rewardedSkill = null;
        }
        rewardPanel.FlagHeaderText.text = Localizer.text("LEVEL_UP");
        CurrencyReward.SetActive(false);
        GemsReward.SetActive(false);
        rewardPanel.baseOnEnable();
        // These hooks let the shared handler start the reveal and the grant on this panel.
        rewardPanel.Delayed3DReward = DelayedRewardCoroutine;
        rewardPanel.ContinueClickedAction = ContinueClicked;
        StartCoroutine(levelUpAnimation());
    }

    private IEnumerator levelUpAnimation()
    {
        rewardPanel.scalePanelAndBg();
        yield return new WaitForSeconds(rewardPanel.ShowDelay);
        AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);
        rewardPanel.HeaderUpText.gameObject.SetActive(true);
        rewardPanel.RankIcon.gameObject.SetActive(false);
        rewardPanel.InfoParent.gameObject.SetActive(true);
        // Shows the previous level first and swaps to the rewarded one 0.7 s later, e.g. 4 then 5.
        rewardPanel.HeaderUpText.text = (getRewardedLevel() - 1).ToString();
        yield return new WaitForSeconds(0.7f);
        AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_2);
        rewardPanel.HeaderUpText.text = getRewardedLevel().ToString();
        rewardPanel.visualScaleAndPunch(rewardPanel.HeaderUpText.gameObject);
        yield return new WaitForSeconds(0.5f);
        rewardPanel.visualMoveInfo();
        yield return new WaitForSeconds(0.5f);
        rewardPanel.ChestParent.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        rewardPanel.TapToOpenButton.SetActive(true);
    }

    void DelayedRewardCoroutine(float delay)
    {
        StartCoroutine(delayedShow3DReward(delay));
    }

    public IEnumerator delayedShow3DReward(float delay)
    {
        Debug.Log("sasa--LevelUpRewardPanel--delayedShow3DReward");
        yield return new WaitForSeconds(delay);
        // The skill and coin branches share the same pop-in tween. The coin text shows the same
        // amount that ContinueClicked will pay.
        if (rewardedSkill != null)
        {
            rewardPanel.RewardParent.SetActive(true);
            rewardPanel.skills3DPreview.SetSkill(rewardedSkill, false);
            iTween.ScaleTo(rewardPanel.RewardParent, new Hashtable()
                {
                    { "scale", new Vector3(1f, 1f, 1f) },
                    { "time", 0.8f },
                    { "islocal", true },
                    { "easetype", iTween.EaseType.easeOutBack },
                    { "delay", 0.02f }
                });
        }
        else
        {
            CurrencyReward.SetActive(true);
            this.CurrencyAmountText.text = "x " + this.getCoinsAmount();
            iTween.ScaleTo(CurrencyReward, new Hashtable()
            {
                { "scale", new Vector3(1f, 1f, 1f) },
                { "time", 0.8f },
                { "islocal", true },
                { "easetype", iTween.EaseType.easeOutBack },
                { "delay", 0.02f }
            });
        }
        rewardPanel.RewardParticles.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.2f);
        rewardPanel.visualScaleAndMoveChest();
        yield return new WaitForSeconds(.8f);
        // True whenever the reward is a skill rather than coins.
        bool skillAlreadyUnlocked = rewardedSkill != null;
        rewardPanel.setDescription(skillAlreadyUnlocked, rewardedSkill);
        yield return new WaitForSeconds(1f);
        rewardPanel.showContinueButtonAndEnableFadeButton();
    }

    /// <summary>
    /// Scans the thresholds from the highest index down and returns the amount for the first one
    /// the rewarded level reaches. For example, thresholds {1,10,20} with amounts {50,100,200} give
    /// 100 at level 12. A level below every threshold, or an empty threshold array, falls back to
    /// the first amount, which must exist.
    /// </summary>
    private int getCoinsAmount()
    {
        int playerLevel = getRewardedLevel();
        for (int i = RewardedCoinsLevelThresholds.Length - 1; i >= 0; --i)
        {
            if (playerLevel >= RewardedCoinsLevelThresholds[i])
                return RewardedCoinsAmounts[i];
        }
        return RewardedCoinsAmounts[0];
    }

    /// <summary>
    /// The next level owed a reward is one past the last rewarded level.
    /// </summary>
    private int getRewardedLevel()
    {
        return GameData.Instance.getPlayerLevelRewardGiven() + 1;
    }

    public void ContinueClicked()
    {
        Debug.Log("sasa--LevelUpRewardPanel--ContinueClicked");
        int rewardedLevel = getRewardedLevel();
        // Grants the reward chosen in OnEnable: coins when no skill was found, otherwise the skill
        // is marked as bought.
        if (rewardedSkill == null)
        {
            GameData.Instance.addCoins(getCoinsAmount(), "LevelUpReward", true);
        }
        else
        {
            GameData.Instance.AddBoughtSkillId(rewardedSkill.Id);
        }
        // The level is stored and saved before hiding, so reopening computes the next level. With
        // rewards given up to 3 and player level 6, the panel runs for 4, 5 and 6 in turn.
        GameData.Instance.setPlayerLevelRewardGiven(rewardedLevel);
        GameData.Instance.savePlayerData();
        rewardPanel.Hide(this.gameObject);
        if (rewardedLevel < GameData.Instance.getPlayerLevel())
        {
            rewardPanel.ShowDelay = 0.5f;
            rewardPanel.Show(this.gameObject);
        }
    }

    public void Show()
    {
        Debug.Log("sasa--LevelUpRewardPanel--Show");
        rewardPanel.Show(this.gameObject);
    }

    public void Hide()
    {
        // Unlike the handler hide used in ContinueClicked, this path also turns off the coin
        // reward object.
        CurrencyReward.gameObject.SetActive(false);
        rewardPanel.Hide(this.gameObject);
    }
}
