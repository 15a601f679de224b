/*
 * Shows the player's results for ended live-event tournaments, one result at a time, each time the
 * popup is enabled. Show sorts the pending messages by event level. ShowCurrentTournamentResult
 * advances the shared index, fills in the placing, time, reward and rank points, then animates the
 * rank points gain. ContinueClicked grants the reward, sends an analytics event and removes the
 * message. If the reward is a chest, it opens the chest panel and waits for its callback first.
 * PostContinue then either hides the elements and starts the next result, or clears the stored
 * results and closes the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class LiveEventHordeSeasonEndPopupHandler : MonoBehaviour
{
	/// <summary>
	/// Set once in Show; PostContinue compares the current index against it to decide whether this
	/// was the last result.
	/// </summary>
	int NumberOfTournamentResultsToShow;
	/// <summary>
	/// Starts at -1 so the increment at the top of ShowCurrentTournamentResult lands on 0 for the
	/// first result; OnEnable resets it for each opening.
	/// </summary>
	int CurrentIndexOfTournamentResults = -1;
	/// <summary>
	/// Set by ContinueClicked for chest rewards and cleared by ChestOpeningContinueClick;
	/// WaitingForChestOpeningEnd polls it.
	/// </summary>
	bool WaitForChestOpeningEnd = false;
	/// <summary>
	/// Used both for the reward lookup and for removing the message in ContinueClicked, and may
	/// have been replaced by the fallback id 1.
	/// </summary>
	int CurrentTournamentId;

	/// <summary>
	/// Reward chosen for the result on screen; ContinueClicked and sendSeasonEndEvent read it
	/// later, so it must not change before Continue.
	/// </summary>
	TournamentReward PlayerReward = new TournamentReward();

	/// <summary>
	/// The sorted list from Show, indexed by CurrentIndexOfTournamentResults.
	/// </summary>
	List<SWIMManager.TournamentEndMessage> TournamentResults;

	//Automatically Provide References in Editor
	public Text LiveEventTitleTextRef;
	public RankPointsHandler RankPointsPanelHandler;
	public GameObject ContinueButtonRef;
	public ChestOpeningPanelHandler ChestOpeningPanel;
	public LiveEventsPanelHandler LiveEventsPanelHandlerRef;


	public Text PlayerBestTimeTextRef;
	public Text PlayerPointsTextRef;
	public Text PlayerPositionTextRef;
	public Image ChestRewardImageRef;
	public Image CurrencyRewardImageRef;
	public Text CurrencyRewardAmountTextRef;

	//Automatically Provide References in Editor
	public Sprite CoinsImage;
	public Sprite GemsImage;

	//Assign these in the editor, all of them will be in a list to be scaled up to a final size at the start
	//Or faded in
	public GameObject[] PopAndHideElements;

	/// <summary>
	/// Back button action saved in OnEnable and put back in OnDisable.
	/// </summary>
	Action prevAndroidAction;

	void Start() {
		// Subscribed once; when the rank count finishes, Continue becomes usable and pops in.
		RankPointsPanelHandler.CountingHasEndedAction += ShowContinueButtonAfterAddingPoints;

		// Starts the panel at the stored rank and points; the last argument is 0 here and 1 when
		// points are added for a result.
		RankPointsPanelHandler.setRankPoints(GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints(), 0f);
	}

	public void OnEnable() {
		CurrentIndexOfTournamentResults = -1;

		// Saves the current back action before turning the back button off, so OnDisable can
		// restore it.
		prevAndroidAction = GameData.Instance.getAndroidBackButton();
		GameData.Instance.disableAndroidBackButton();

		//We'll activate them when we come in
		LiveEventTitleTextRef.gameObject.SetActive(false);
		ContinueButtonRef.gameObject.SetActive(false);
		// The button stays unusable until the rank count ends or the 2 second check runs.
		ContinueButtonRef.GetComponent<DelayedButton>().interactable = false;

		Show(GameData.Instance.GetTournamentEndMessages());
	}

	/// <summary>
	/// Restores the back action and refreshes the events panel's rank points, so the points added
	/// here show there.
	/// </summary>
	public void OnDisable() {
		gameObject.SetActive(false);
		GameData.Instance.setAndroidBackButtonAction(prevAndroidAction);

		LiveEventsPanelHandlerRef.rankPointsHandler.UpdateRankPointsPanel();
	}

	public void Show(List<SWIMManager.TournamentEndMessage> EndTournamentResultMessages)
	{
		// A null or empty list makes the popup deactivate itself at once.
		if (EndTournamentResultMessages != null && EndTournamentResultMessages.Count > 0) {
			//Sort by level, ascending order
			EndTournamentResultMessages.Sort((SWIMManager.TournamentEndMessage a, SWIMManager.TournamentEndMessage b) => a.tcfg.eventLevel.CompareTo(b.tcfg.eventLevel));
			// List.Sort reorders the passed list itself, and that same list object is kept rather
			// than a copy.
			TournamentResults = EndTournamentResultMessages;

			NumberOfTournamentResultsToShow = TournamentResults.Count;

			//Start checking messages.
			StartCoroutine(ShowCurrentTournamentResult());
		} else {
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per result: shows it, pops the elements in, waits 1 second, then tweens in the
	/// rank points and starts the Continue timer.
	/// </summary>
	IEnumerator ShowCurrentTournamentResult() {
		if (AudioManager.Instance != null) {
			AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);
		}

		//Show the end-of-tournament actual results of the player.
		CurrentIndexOfTournamentResults++;

		SWIMManager.TournamentEndMessage ScoreMessage = new SWIMManager.TournamentEndMessage();
		// If the index is past the list, indexing throws, and the catch leaves the freshly created
		// message in place.
		try {
			ScoreMessage = TournamentResults[CurrentIndexOfTournamentResults];
		} catch (Exception) {
		
		}

		CurrentTournamentId = ScoreMessage.tid;
		List<TournamentReward> TournamentRewards = LeaderboardController.Instance.getTournamentRewards(CurrentTournamentId);
		// When this tournament id has no reward tiers, tournament 1's tiers are used, and
		// CurrentTournamentId stays 1 for the later message removal.
		if(TournamentRewards.Count == 0) {
			CurrentTournamentId = 1;
			TournamentRewards = LeaderboardController.Instance.getTournamentRewards(CurrentTournamentId);
		}

		int playerPosition = ScoreMessage.bp; //0-based

		// A first place raises the first-place count and pushes it to the first-place trophy
		// progress.
		if (playerPosition == 0) {
			GameData.Instance.increaseTournament1stPlaceCount();
			TrophiesManager.SetListTrophyProgress(GameData.Instance.getTrophies().BeFirstInHordeTrophies, GameData.Instance.getTournament1stPlaceCount());
		}

		// Shown 1-based: bp 0 displays "1".
		PlayerPositionTextRef.text = (playerPosition + 1).ToString();

		// sv times 10 is taken as milliseconds, so sv counts hundredths of a second; sv 12345
		// gives 123450 ms, shown as "02:03.45".
		TimeSpan ts = TimeSpan.FromMilliseconds(ScoreMessage.sv * 10);
		PlayerBestTimeTextRef.text = string.Format("{0:00}:{1:00.00}", (int)ts.TotalMinutes, ts.Seconds + ts.Milliseconds / 1000f);

		// Takes the first tier whose lastPosition is above the placing, so tiers must be in
		// ascending order. With no match, PlayerReward stays at the default.
		PlayerReward = new TournamentReward();
		foreach (TournamentReward reward in TournamentRewards)
		{
            // With tiers whose lastPosition is 1, 3 and 10, position 0 takes the first tier,
            // position 2 the second, and position 10 none.
            if (playerPosition < reward.lastPosition)
            {
                PlayerReward = reward;
                break;
            }
		}

		// Builds a key such as eventType "HORDE" and level 2 into "HORDE_TITLE_LEVEL_2".
		SetLiveEventTitleText(Localizer.text(ScoreMessage.tcfg.eventType + "_TITLE_LEVEL_" + ScoreMessage.tcfg.eventLevel));

		// A tier with zero rank points is shown and credited as 333.
		if (PlayerReward.rankPoints == 0)
		{
			PlayerReward.rankPoints = 333;
		}

		// With no reward object, a 333 coin reward and 333 rank points are used instead.
		if (PlayerReward.reward == null)
		{
            PlayerReward.reward = new CustomReward(GameCurrency.COINS, 333);
            PlayerReward.rankPoints = 333;
        }

		PlayerPointsTextRef.text = string.Format("+{0}", PlayerReward.rankPoints);

		//Set Reward Image Depending on What it is
		switch (PlayerReward.reward.rewardType) {
			// Chest rewards load the chest config by name from Resources to show its icon, and the
			// amount text is hidden.
			case RewardType.REWARD_CHEST:
			{
				TokenCurrencyChest RewardChest = Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/" + PlayerReward.reward.rewardName);
				ChestRewardImageRef.sprite = RewardChest.ChestIcon;
				ChestRewardImageRef.gameObject.SetActive(true);
				CurrencyRewardImageRef.gameObject.SetActive(false);
				CurrencyRewardAmountTextRef.gameObject.SetActive(false);
			}
			break;

			// Gems and coins share the currency image and amount text, differing only in sprite.
			case RewardType.REWARD_GEMS:
			{
				ChestRewardImageRef.gameObject.SetActive(false);
				CurrencyRewardImageRef.sprite = GemsImage;
				CurrencyRewardImageRef.gameObject.SetActive(true);
				CurrencyRewardAmountTextRef.gameObject.SetActive(true);
				CurrencyRewardAmountTextRef.text = string.Format("+{0}", PlayerReward.reward.amount);
			}
			break;

			case RewardType.REWARD_COINS:
			{
				ChestRewardImageRef.gameObject.SetActive(false);
				CurrencyRewardImageRef.sprite = CoinsImage;
				CurrencyRewardImageRef.gameObject.SetActive(true);
				CurrencyRewardAmountTextRef.gameObject.SetActive(true);
				CurrencyRewardAmountTextRef.text = string.Format("+{0}", PlayerReward.reward.amount);
			}
			break;

			// Any other reward type hides all reward visuals.
			default:
			{
				ChestRewardImageRef.gameObject.SetActive(false);
				CurrencyRewardImageRef.gameObject.SetActive(false);
				CurrencyRewardAmountTextRef.gameObject.SetActive(false);
			}
			break;
		}

		//Do Calling Up things.
		ShowElementWithPunchScaleAnimation(LiveEventTitleTextRef.gameObject, 1f);

		foreach (GameObject g in PopAndHideElements)
		{
			ShowElementWithPunchScaleAnimation(g, 1f);
		}

		// wait 1s before filling the rank points
		yield return new WaitForSeconds(1f);

		//Reset things
		ContinueButtonInteractionChecked = false;

		//Start Adding Rankpoints.
		RankPointsPanelHandler.setRankPoints(GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints(), 0f);
		// Tweens from the current total to the total plus this reward, and the points are saved to
		// GameData right away, not on Continue.
		RankPointsPanelHandler.setRankPoints(GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints() + PlayerReward.rankPoints, 1f);
		GameData.Instance.addPlayerRankPoints(PlayerReward.rankPoints);

		// Backup in case the counting-ended callback never arrives.
		StartCoroutine(ContinueButtonInteractionCheckRoutine());
	}

	/// <summary>
	/// Shared by the timer routine and the counting callback, so whichever runs first enables the
	/// button; reset before each result.
	/// </summary>
	bool ContinueButtonInteractionChecked = false;

	/// <summary>
	/// Waits 2 seconds and only sets the button interactable; it does not activate or animate it.
	/// </summary>
	IEnumerator ContinueButtonInteractionCheckRoutine() {
		yield return new WaitForSeconds(2f); //TweenSpeed for Rankpoints
		if (!ContinueButtonInteractionChecked) {
			ContinueButtonInteractionChecked = true;
			if (!ContinueButtonRef.GetComponent<DelayedButton>().interactable) {
				ContinueButtonRef.GetComponent<DelayedButton>().interactable = true;
			}
		}
	}

	/// <summary>
	/// Called by RankPointsHandler when counting ends; besides ContinueClicked's setup, this is the
	/// only place here that activates the Continue button.
	/// </summary>
	private  void ShowContinueButtonAfterAddingPoints() {
		//This ensures the button gets interactable even if CountingHasEnded is called before we reach ~2 seconds
		ContinueButtonInteractionChecked = true;
		if (!ContinueButtonRef.GetComponent<DelayedButton>().interactable) {
			ContinueButtonRef.GetComponent<DelayedButton>().interactable = true;
		}

		ShowElementWithPunchScaleAnimation(ContinueButtonRef, 1f);
	}

	/// <summary>
	/// Activates the object first, since iTween cannot animate an inactive object, then plays the
	/// punch named "PunchScale".
	/// </summary>
	void ShowElementWithPunchScaleAnimation(GameObject Target, float Time)
	{
		Target.SetActive(true);
		iTween.PunchScale(Target, iTween.Hash("name", "PunchScale", "amount", new Vector3(1.5f, 1.5f, 1), "time", Time, "delay", 0f));
	}

	/// <summary>
	/// Fades the elements out over 0.25 s and waits 0.5 s. It snaps their alpha back to 1 so they
	/// are visible when next activated, deactivates them, and starts the next result.
	/// </summary>
	IEnumerator HideCurrentTournamentResultElements() {
		//Fade it out? Don't remove whole thing
		iTween.FadeTo(LiveEventTitleTextRef.gameObject, 0f, 0.25f);

		foreach (GameObject g in PopAndHideElements)
		{
			iTween.FadeTo(g, 0f, 0.25f);
		}

		ContinueButtonRef.GetComponent<DelayedButton>().interactable = false;
		iTween.FadeTo(ContinueButtonRef.gameObject, 0f, 0.25f);

		yield return new WaitForSeconds(0.5f);

		//Quick and dirty call. Instead of using InTo, just tell iTween to bring it back to "visible" instantly.
		iTween.FadeTo(LiveEventTitleTextRef.gameObject, 1f, 0f);

		// The pop elements also get their alpha restored at once.
		foreach (GameObject g in PopAndHideElements)
		{
			iTween.FadeTo(g, 1f, 0f);
		}

		iTween.FadeTo(ContinueButtonRef.gameObject, 1f, 0f);

		//Set everything inactive for the next time they get activated.
		LiveEventTitleTextRef.gameObject.SetActive(false);

		foreach (GameObject g in PopAndHideElements)
		{
			g.SetActive(false);
		}

		// Reward visuals are all hidden; the next result's reward switch turns the right ones back
		// on.
		ChestRewardImageRef.gameObject.SetActive(false);
		CurrencyRewardImageRef.gameObject.SetActive(false);
		CurrencyRewardAmountTextRef.gameObject.SetActive(false);
		ContinueButtonRef.gameObject.SetActive(false);

		StartCoroutine(ShowCurrentTournamentResult());
	}

	public void SetLiveEventTitleText(string TextToSet) {
		LiveEventTitleTextRef.text = TextToSet;
	}

	/// <summary>
	/// Maps the event type to the source label passed with granted currency; other types use
	/// "Tournament".
	/// </summary>
	public void ContinueClicked() {
		//Give rewards depending on the type. Chest, coins, gems, skill...?
		bool EnableContinue = true;
		WaitForChestOpeningEnd = false;

		string messageType = "Tournament";
		switch (TournamentResults [CurrentIndexOfTournamentResults].tcfg.eventType) {
		case "BOSSFIGHT":
			messageType = "BossFightTournament";
			break;
		case "HORDE":
			messageType = "HordeTournament";
			break;
		}
		
		// Gems and coins are credited at once, chests are deferred to the chest panel, and skills
		// grant nothing here. REWARD_NONE and unknown types leave EnableContinue false.
		switch (PlayerReward.reward.rewardType) {
		case RewardType.REWARD_NONE: default: EnableContinue = false; break;
		case RewardType.REWARD_CHEST: WaitForChestOpeningEnd = true; break;
		case RewardType.REWARD_GEMS: GameData.Instance.addGems(PlayerReward.reward.amount, messageType); break;
		case RewardType.REWARD_SKILL: break;
		case RewardType.REWARD_COINS: GameData.Instance.addCoins(PlayerReward.reward.amount, messageType); break;
		}
		sendSeasonEndEvent();
		// Removes by CurrentTournamentId, which may be the fallback id 1.
		GameData.Instance.RemoveTournamentMessages(CurrentTournamentId);
		
		if (WaitForChestOpeningEnd)
		{
            // The chest panel's Continue calls ChestOpeningContinueClick, which ends the wait
            // below.
            ChestOpeningPanel.ContinueButtonAction = ChestOpeningContinueClick;

            TokenCurrencyChest RewardChest = Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/" + PlayerReward.reward.rewardName);

			// The panel is given this one chest, with purchase analytics off.
			ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>() { Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/" + PlayerReward.reward.rewardName) };
            ChestOpeningPanel.SendPurchaseAnalytics = false;
            ChestOpeningPanel.gameObject.SetActive(true);

			StartCoroutine(WaitingForChestOpeningEnd());

		} else {

			PostContinue();

		}

		// Only when a reward path was taken is the button disabled and the player data saved here.
		if (EnableContinue) {

			ContinueButtonRef.GetComponent<DelayedButton>().interactable = false;
			GameData.Instance.savePlayerData();

		}

	}

	/// <summary>
	/// Sends the result as an analytics event, for example name "HORDE LEVEL 2"; rewardType holds
	/// the chest name for chests and the enum name otherwise.
	/// </summary>
	void sendSeasonEndEvent ()
	{
		SWRVE.EventBuilder eventData = new SWRVE.EventBuilder();
		eventData.AddParam("name", TournamentResults [CurrentIndexOfTournamentResults].tcfg.eventType + " LEVEL " + TournamentResults [CurrentIndexOfTournamentResults].tcfg.eventLevel);
		eventData.AddParam("rewardType", !PlayerReward.reward.rewardType.Equals(RewardType.REWARD_CHEST) ? PlayerReward.reward.rewardType.ToString() : PlayerReward.reward.rewardName);
		eventData.AddParam("amount", PlayerReward.reward.amount);
		eventData.AddParam("rankPoints", PlayerReward.rankPoints);
		SWRVE.SendEvent("liveEvent.seasonEnd", eventData);
	}

	/// <summary>
	/// Polls every 0.1 s until the chest panel clears the flag, then continues.
	/// </summary>
	IEnumerator WaitingForChestOpeningEnd()
	{
		while (WaitForChestOpeningEnd)
		{
			yield return new WaitForSeconds(0.1f);
		}
		PostContinue();
	}

	void PostContinue()
	{
		// With 3 results, index 2 is the last; that case clears the stored results, sets the end
		// timestamp to -1, saves, regenerates the event panels and closes the popup.
		if (CurrentIndexOfTournamentResults >= NumberOfTournamentResultsToShow - 1) {
			GameData.Instance.clearLastLiveEventTournamentsResults();
			GameData.Instance.setLastTournamentEndTimestamp(-1);

			GameData.Instance.savePlayerData();

			//Re-Generate events panels
			LiveEventsPanelHandlerRef.ReGenerate();

			gameObject.SetActive(false);
		} else {
			StartCoroutine( HideCurrentTournamentResultElements() );
		}
	}

	/// <summary>
	/// Set as the chest panel's ContinueButtonAction by ContinueClicked.
	/// </summary>
	public void ChestOpeningContinueClick()
	{
		Debug.Log("dev--LiveEventHordeSeasonEndPopupHandler--点击打开按钮");
		WaitForChestOpeningEnd = false;
	}
}
