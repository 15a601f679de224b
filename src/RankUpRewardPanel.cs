/*
 * Presents the reward for the next rank whose reward has not been given yet, comparing GameData's
 * given-rank counter with the player's rank level. OnEnable picks that rank, hides the panel when
 * none is pending, swaps an already-owned skill reward for coins, and hands its continue and
 * delayed-reward callbacks to the shared RewardPanelHandler before animating. Continuing grants
 * the reward, advances and saves the counter, and shows the panel again while ranks remain, so
 * several rank-ups play one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine.UI;

public class RankUpRewardPanel : MonoBehaviour {
    
	[Header("REWARD RankUp")]
	public Groups3DObjects Objects3D;
	public ChestOpeningPanelHandler ChestOpeningPanel;
    public RewardPanelHandler rewardPanel;
	public GameObject CurrencyRewardSC;
	public Text CurrencyAmountTextSC;
	public GameObject CurrencyRewardHC;
	public Text CurrencyAmountTextHC;

    private CustomReward currentReward;
    private Sprite prevRankSprite;
    private Sprite nextRankSprite;

	[HideInInspector]
	public System.Action OnContinue;
    
    public static void testRankUp(string rankText)
    {
		// Debug entry: for rank text "5" it marks rank 4 as rewarded, adds the points needed for
		// rank 5 and shows the panel, which then rewards rank 5.
		int rank = Int32.Parse( rankText );
        // FindObjectsOfTypeAll also returns inactive objects; requiring a scene with root objects
        // limits the search to panels placed in a loaded scene.
        GameObject g=Resources.FindObjectsOfTypeAll<RankUpRewardPanel>().FirstOrDefault(x=>true && x.gameObject.scene.rootCount > 0).gameObject;        
        GameData.Instance.setPlayerRankRewardGiven( rank -1 );
		GameData.Instance.addPlayerRankPoints( GameData.Instance.getRankPointsToLevel( rank ) );
        g.GetComponent<RankUpRewardPanel>().rewardPanel.Show(g);
    } 

	private static SkillSpecs GetRewardSkillSpecs( CustomReward reward )
	{
		SkillSpecs skillSpecs = ListConfig<SkillSpecs, SkillIds>.getSpecs( ListConfig<SkillSpecs, SkillIds>.getIdByName (reward.rewardName ) );
		return skillSpecs;
	}

    private void OnEnable()
    {
        int givenRank = getRewardedRank();
        int rank = GameData.Instance.getPlayerRankLevel();
        rank = Math.Min(rank, givenRank);

		// True only when the player's level is below the next unrewarded rank: with rank 3
		// rewarded, level 3 hides the panel, while level 5 clamps to rank 4 and shows it.
		if (givenRank > rank || GameData.Instance.DebugDisableRankUpPopup)
        {
            rewardPanel.Hide(gameObject);
            return;
        }

        // The previous rank's icon is shown first and the animation swaps in the new one.
        prevRankSprite = Resources.Load<Sprite>(GameData.Instance.getPlayerRankIconPath(rank - 1));
        nextRankSprite = Resources.Load<Sprite>(GameData.Instance.getPlayerRankIconPath(rank));

		rewardPanel.HeaderUpText.gameObject.SetActive(false);
		rewardPanel.RankIcon.gameObject.SetActive(true);
		rewardPanel.RankIcon.sprite = prevRankSprite;

		currentReward = GameData.Instance.getPlayerRankReward( rank, false );

		if( currentReward == null || currentReward.rewardType == RewardType.REWARD_NONE )
		{
			Debug.LogWarning( "Reward is none but RankUpRewardPanel is triggered", null );
			gameObject.SetActive( false );
			return;
		}

		var boughtSkills = GameData.Instance.GetBoughtSkillsIds();

		// A skill the player already owns becomes a coin reward with the same amount, so
		// ContinueClicked credits coins instead.
		if( currentReward.rewardType == RewardType.REWARD_SKILL && boughtSkills.Contains( RankUpRewardPanel.GetRewardSkillSpecs(currentReward).skill.Id ) )
		{
			currentReward.rewardType = RewardType.REWARD_COINS;
		}

		rewardPanel.FlagHeaderText.text = Localizer.text("RANK_UP");
		CurrencyRewardSC.SetActive( false );
		CurrencyRewardHC.SetActive( false );
		// Both callbacks are set before baseOnEnable so the shared reward panel calls back into
		// this class.
		rewardPanel.ContinueClickedAction = ContinueClicked;
		rewardPanel.Delayed3DReward = DelayedRewardCoroutine;
		rewardPanel.baseOnEnable();
		StartCoroutine(rankUpAnimation());	
        CrashlyticsHelper.Log("Live Events - Player ranks up to " + rank + " rank");
        CrashlyticsHelper.SetKeyValue("PlayerRankedTo", rank);
    }
    
	/// <summary>
	/// After ShowDelay the steps take 0.7, 0.5, 0.5 and 0.25 seconds, 1.95 seconds in all, before
	/// the tap-to-open button appears for non-chest rewards.
	/// </summary>
	IEnumerator rankUpAnimation () {		

		//Animation sequence
		rewardPanel.scalePanelAndBg();
		yield return new WaitForSeconds(rewardPanel.ShowDelay);		
		AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);	
		rewardPanel.InfoParent.gameObject.SetActive(true);
		rewardPanel.RankIcon.sprite = prevRankSprite;
		yield return new WaitForSeconds(0.7f);		
		AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_2);
		rewardPanel.RankIcon.sprite = nextRankSprite;
		yield return new WaitForSeconds(0.5f);		
		rewardPanel.visualMoveInfo();
		yield return new WaitForSeconds(0.5f);
		// A chest reward is handed to the chest opening panel with this class's continue handler,
		// and the reward panel's tap and fade buttons are hidden.
		if (currentReward.rewardType == RewardType.REWARD_CHEST) {
			rewardPanel.ChestParent.SetActive(false);
			ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest> ()
			{
				Resources.Load<TokenCurrencyChest> (currentReward.getChestFilename ())
			};
			ChestOpeningPanel.SendPurchaseAnalytics = false;
            ChestOpeningPanel.gameObject.SetActive (true);
			ChestOpeningPanel.ContinueButtonAction = ContinueClicked;
			ChestOpeningPanel.SkipDoubleChestButtonOnce = true;
			rewardPanel.TapToOpenButton.SetActive (false);
			rewardPanel.FadeButton.gameObject.SetActive (false);
		}
		else {
			rewardPanel.ChestParent.SetActive(true);			
		}
		yield return new WaitForSeconds(0.25f);
		if (currentReward.rewardType != RewardType.REWARD_CHEST) {
			rewardPanel.TapToOpenButton.SetActive (true);
		}
	}

	/// <summary>
	/// Wraps the coroutine in the plain delay callback the reward panel expects, running it on this
	/// component.
	/// </summary>
	private void DelayedRewardCoroutine( float delay )
	{
		StartCoroutine( delayedShow3DReward( delay ) );
	}

	public IEnumerator delayedShow3DReward(float delay)
	{
		yield return new WaitForSeconds(delay);
		GameObject rewardParent = null;
		Skill skill = null;
		if (currentReward.rewardType == RewardType.REWARD_SKILL) {
			skill = GetRewardSkillSpecs( currentReward ).skill;
			rewardPanel.RewardParent.SetActive( true );
			rewardPanel.skills3DPreview.SetSkill( skill, true );
			rewardParent = rewardPanel.RewardParent;
		} else if (currentReward.rewardType == RewardType.REWARD_GEMS) {
			CurrencyRewardHC.SetActive(true);
			CurrencyAmountTextHC.text = "x "+currentReward.amount;
			rewardParent = CurrencyRewardHC;
		} else if (currentReward.rewardType == RewardType.REWARD_COINS) {
			CurrencyRewardSC.SetActive(true);
			CurrencyAmountTextSC.text = "x "+currentReward.amount;
			rewardParent = CurrencyRewardSC;
		}
		// The chosen object grows to full scale over 0.8 seconds after 0.02 seconds; the later
		// waits of 1.2, 0.8 and 1 second put the continue button 3 seconds after the scaling
		// starts.
		iTween.ScaleTo(rewardParent, new Hashtable() {{ "scale", new Vector3(1,1,1)},{"time", 0.8f},{"islocal", true},{"easetype", iTween.EaseType.easeOutBack},{"delay", 0.02f}});
		rewardPanel.RewardParticles.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.2f);
		rewardPanel.visualScaleAndMoveChest();
		yield return new WaitForSeconds(0.8f);
		bool isSkillReward = currentReward.rewardType == RewardType.REWARD_SKILL;
		if (isSkillReward && skill != null) rewardPanel.setDescription(isSkillReward, skill);
		yield return new WaitForSeconds(1);
		rewardPanel.showContinueButtonAndEnableFadeButton();
	}

	private int getRewardedRank()
	{
		return GameData.Instance.getPlayerRankRewardGiven() + 1;
	}

    private void ContinueClicked()
    {
        Debug.Log("sasa--RankUpRewardPanel--点击打开按钮");
        int givenRank = getRewardedRank();

		// Coins, gems and skills are credited here; other reward types only advance the counter in
		// this method.
		if( currentReward.rewardType == RewardType.REWARD_COINS )
		{
			GameData.Instance.addCoins( currentReward.amount, "RankUpReward", true );
		}
		else if( currentReward.rewardType == RewardType.REWARD_GEMS )
		{
			GameData.Instance.addGems( currentReward.amount, "RankUpReward", true );
		}
		else if( currentReward.rewardType == RewardType.REWARD_SKILL )
		{
			Skill skill = GetRewardSkillSpecs(currentReward).skill;
			GameData.Instance.AddBoughtSkillId( skill.Id );
		}
        // Saved before Hide and the possible re-show, so a re-enabled panel reads the next pending
        // rank: at level 6 with rank 4 just rewarded, it shows again for rank 5.
        GameData.Instance.setPlayerRankRewardGiven(givenRank);
        GameData.Instance.savePlayerData();
        Hide();
        if (givenRank < GameData.Instance.getPlayerRankLevel())
        {
            rewardPanel.ShowDelay = 0.5f;
            rewardPanel.Show(gameObject);
        }

		// Fires once and is cleared, so a re-shown panel for a later rank does not call it again.
		if( OnContinue != null )
		{
			OnContinue();
			OnContinue = null;
		}
    }

    public void Show()
    {
        rewardPanel.Show(gameObject);
    }

    public void Hide()
    {
		// Both currency displays are switched off so the next showing starts without a leftover
		// amount.
		CurrencyRewardHC.gameObject.SetActive( false );
		CurrencyRewardSC.gameObject.SetActive( false );
		rewardPanel.Hide(gameObject);
    }
}
