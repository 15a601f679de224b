/*
 * Shows a skill reward through a shared reward panel and then hands any pending trophy reward to a
 * card-giving panel. SetReward stores the skill, or clears it if the player already owns it.
 * Showing the panel enables this object, and OnEnable then wires this object's continue and
 * delayed-reward handlers into the panel and runs a timed intro. ContinueClicked records the skill
 * as bought and saves. Hide then shows the stored trophy, whose tokens are spread at random over
 * up to four eligible skills, with any tokens left over paid as gems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AchievementRewardPanel : MonoBehaviour
{
    [Header("REWARD AChievements")]
    private Skill rewardedSkill;

    public RewardPanelHandler rewardPanel;
    public UnityEngine.UI.Text rewardDescriptionHeader;
    public CardsGivingPanelHandler cardsGivingPanel;

    public GameObject CurrencyRewardSC;
    public GameObject CurrencyRewardHC;
    Trophy trophy;

    public static void testAchievementUnlock(string args)
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets. The rootCount > 0 pattern
        // keeps only an instance that sits in a scene with root objects.
        var panelObject = Resources.FindObjectsOfTypeAll<AchievementRewardPanel>()
                .FirstOrDefault(x => x is { gameObject.scene.rootCount: > 0 })
                .gameObject;

        // Test entry point: it grants the Shotgun skill with a fixed reason text, then shows the
        // panel.
        panelObject.GetComponent<AchievementRewardPanel>().SetReward(GameData.Instance.getSkills().Shotgun, "3 BRONZE BADGES");
        panelObject.GetComponent<AchievementRewardPanel>().rewardPanel.Show(panelObject);
    }

    public void SetReward(Skill skill, string reason)
    {
        rewardedSkill = skill;
        List<string> boughtSkillsIds = GameData.Instance.GetBoughtSkillsIds();
        // A skill the player already bought is dropped, so OnEnable hides the panel instead of
        // granting the same skill twice.
        if (rewardedSkill != null && boughtSkillsIds.Contains(rewardedSkill.Id)) rewardedSkill = null;

        rewardDescriptionHeader.text = reason;
        // The reason text is stored but its header stays hidden; Hide also hides it again.
        rewardDescriptionHeader.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // With no skill, either none was given or it was already owned, so the panel closes itself
        // at once.
        if (rewardedSkill == null)
        {
            rewardPanel.Hide(gameObject);
            return;
        }

        // The shared panel handler gets this object's continue handler and 3D-reward starter
        // before its own enable logic runs.
        rewardPanel.ContinueClickedAction = ContinueClicked;
        rewardPanel.Delayed3DReward = DelayedRewardCoroutine;


        rewardPanel.baseOnEnable();

        CurrencyRewardHC.SetActive(false);
        CurrencyRewardSC.SetActive(false);


        StartCoroutine(levelUpAnimation());
    }

    private void DelayedRewardCoroutine(float delay)
    {
        StartCoroutine(delayedShow3DReward(delay));
    }

    /// <summary>
    /// The timed intro scales the panel and resets the rewards position. After 0.5 s it plays the
    /// sound and hides the header, rank and info. After another 0.5 s it shows the chest, and after
    /// a further 0.25 s the tap-to-open button, 1.25 s in all.
    /// </summary>
    private IEnumerator levelUpAnimation()
    {
        rewardPanel.scalePanelAndBg();
        rewardPanel.Rewards.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        yield return new WaitForSeconds(0.5f);

        AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);

        rewardPanel.HeaderUpText.gameObject.SetActive(false);
        rewardPanel.RankIcon.gameObject.SetActive(false);
        rewardPanel.InfoParent.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        rewardPanel.ChestParent.SetActive(true);

        yield return new WaitForSeconds(0.25f);

        rewardPanel.TapToOpenButton.SetActive(true);
    }

    /// <summary>
    /// After the given delay d, the skill preview springs to full scale over 0.8 s. The chest moves
    /// at d + 1.2 s, the description appears at d + 2.0 s and the continue button at d + 3.0 s.
    /// </summary>
    public IEnumerator delayedShow3DReward(float delay)
    {
        yield return new WaitForSeconds(delay);

        GameObject RewardParent = rewardPanel.RewardParent;

        //show reward

        if (rewardedSkill != null)
        {
            rewardPanel.RewardParent.SetActive(true);
            rewardPanel.skills3DPreview.SetSkill(rewardedSkill);
        }
        else
        {
            rewardPanel.Hide(gameObject);
            StopCoroutine("delayedShow3DReward");
        }

        iTween.ScaleTo(RewardParent, new Hashtable
        {
            {"scale", new Vector3(1, 1, 1)},
            {"time", 0.8f},
            {"islocal", true},
            {"easetype", iTween.EaseType.spring},
            {"delay", 0.02f}
        });

        rewardPanel.RewardParticles.gameObject.SetActive(true);

        yield return new WaitForSeconds(1.2f);

        rewardPanel.visualScaleAndMoveChest();

        yield return new WaitForSeconds(0.8f);

        bool skillReward = rewardedSkill != null;
        rewardPanel.setDescription(skillReward, rewardedSkill);

        yield return new WaitForSeconds(1f);


        rewardPanel.showContinueButtonAndEnableFadeButton();
    }

    /// <summary>
    /// The skill is marked owned and saved before Hide, so a later SetReward with the same skill
    /// treats it as already bought.
    /// </summary>
    public void ContinueClicked()
    {
        GameData.Instance.AddBoughtSkillId(rewardedSkill.Id);
        GameData.Instance.savePlayerData();
        Hide();
    }

    public void ShowCollectionReward(Skill skill, string reasonOfTierReward = "")
    {
        if (skill != null)
        {
            SetReward(skill, reasonOfTierReward);
            rewardPanel.Show(gameObject);
        }
    }

    public void ShowTrophyReward(Trophy trophy)
    {
        if (trophy != null)
        {
            SetCardsForCardPanel(trophy);
            cardsGivingPanel.Show(trophy);
        }
    }

    /// <summary>
    /// The trophy is stored so that Hide can show the card panel once the skill panel closes.
    /// Without a skill, the cards are shown straight away.
    /// </summary>
    public void ShowCollectionAndTrophyReward(Skill skill, Trophy trophy, string reasonOfTierReward = "")
    {
        this.trophy = trophy;
        
        if (skill != null)
        {
            SetReward(skill, reasonOfTierReward);
            rewardPanel.Show(gameObject);
        }
        else
        {
            ShowTrophyReward(trophy);
        }
    }

    /// <summary>
    /// Takes at most the first four skills, in dictionary order, that use the galactic price list,
    /// are unlocked, still lack tokens and are not at max level. Each token then goes to a random
    /// remaining skill.
    /// </summary>
    private void SetCardsForCardPanel(Trophy trophy)
    {
        List<Skill> recommendedSkillsToMaximumSkillsList = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();

        List<Skill> filteredSkills = new List<Skill>();
        for(int i = 0; i < recommendedSkillsToMaximumSkillsList.Count; i++)
        {
            if (filteredSkills.Count == 4)
                break;

            if (recommendedSkillsToMaximumSkillsList[i].UpgradePrices.Equals(PriceListIds.LIST_PRICE_GALACTIC)
                && !recommendedSkillsToMaximumSkillsList[i].IsLocked() 
                && !recommendedSkillsToMaximumSkillsList[i].AreAllTokensFound() 
                && !recommendedSkillsToMaximumSkillsList[i].IsMaxLevel())
                filteredSkills.Add(recommendedSkillsToMaximumSkillsList[i]);
        }

        Dictionary<Skill, int> skillsWhereGainingATokenWillHaveResult = new Dictionary<Skill, int>();
        foreach(Skill skill in filteredSkills)
            skillsWhereGainingATokenWillHaveResult.Add(skill, skill.GetAmountOfTokensNeededToMax());

        Dictionary<Skill, int> skillsToReward = new Dictionary<Skill, int>();
        // A trophy whose AmountOfTrophiesToUnlock is zero pays TokensRewarded; any other trophy
        // pays TokensRewardedSecret.
        int amountOfTokensLeft = trophy.AmountOfTrophiesToUnlock == 0 ? trophy.Tier.TokensRewarded : trophy.Tier.TokensRewardedSecret;
        while (amountOfTokensLeft > 0)
        {
            // Once no skill can use another token, the loop stops and the rest become gems below.
            // Example: 5 tokens with skill A needing 1 and B needing 2 gives 3 cards and 2 gems.
            if (skillsWhereGainingATokenWillHaveResult.Count == 0)
                break;

            amountOfTokensLeft--;

            List<Skill> remainingSkills = skillsWhereGainingATokenWillHaveResult.Keys.ToList();
            int randomIndex = UnityEngine.Random.Range(0, remainingSkills.Count);
            Skill skillToBeRewarded = remainingSkills[randomIndex];
            skillsWhereGainingATokenWillHaveResult[skillToBeRewarded]--;
            // A skill leaves the pool when its needed count reaches zero, so no skill gets more
            // tokens than it needs to reach max.
            if (skillsWhereGainingATokenWillHaveResult[skillToBeRewarded] == 0)
                skillsWhereGainingATokenWillHaveResult.Remove(skillToBeRewarded);

            if (!skillsToReward.ContainsKey(skillToBeRewarded))
                skillsToReward.Add(skillToBeRewarded, 0);

            skillsToReward[skillToBeRewarded]++;
        }

        foreach (KeyValuePair<Skill, int> keyValuePair in skillsToReward)
        {
            cardsGivingPanel.AddSkillCard(keyValuePair.Key, keyValuePair.Value);
        }

        if(amountOfTokensLeft > 0)
            cardsGivingPanel.AddGems(amountOfTokensLeft);
    }

    /// <summary>
    /// Shows the pending trophy and then clears it, so a second Hide does not give the cards again;
    /// ShowTrophyReward ignores null.
    /// </summary>
    public void Hide()
    {
        ShowTrophyReward(trophy);
        trophy = null;

        rewardDescriptionHeader.gameObject.SetActive(false);
        rewardPanel.Hide(gameObject);
    }
}
