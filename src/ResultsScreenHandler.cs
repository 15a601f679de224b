/*
 * Runs the end-of-mission results UI. showResults shows either the victory or the failure panel.
 * On victory, a 5 s realtime coroutine, or an earlier direct call to displayResults, moves to the
 * success screen. The success screen scores star conditions, counts coins up through iTween
 * calling updateTotalCoins, grants XP and gems, sends analytics and saves. While the success
 * screen is up, Update offers rewarded-video buttons that multiply the coin reward, first by 2 and
 * then by 3. continuePressed closes the screen and opens the chest panel. The steps share
 * _totalDisplayedCoins, _wasCoinsMultipliedCount, _isBossLevel and the looping _expLoopSound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResultsScreenHandler : MonoBehaviour
{
	/// <summary>
	/// One star slot on the success screen; starContainers index 0 to 2 is the same star index
	/// passed to isMissionStarObtained and setMissionStar.
	/// </summary>
	[Serializable]
	public struct StarContainer
	{
		public Image flagCenterImage;

		public Image flagImage;

		public Image starIconSuccess;

		public Image starIconFail;

		public Text description;

		public Text timerText;
	}

	/// <summary>
	/// Reads the inactive look from slot 0 and the active look from slot 1, so the scene must
	/// author slot 0 unearned and slot 1 earned, and the array needs at least two entries. They are
	/// read before updateFlagState recolors any slot; reading them later would pick up recolored
	/// values.
	/// </summary>
	private void Awake()
	{
		this._flagInactiveColor = this.starContainers[0].flagImage.color;
		this._flagActiveColor = this.starContainers[1].flagImage.color;
		this._flagCenterInactiveColor = this.starContainers[0].flagCenterImage.color;
		this._flagCenterActiveColor = this.starContainers[1].flagCenterImage.color;
		this._textInactiveColor = this.starContainers[0].description.color;
		this._textActiveColor = this.starContainers[1].description.color;
		this._shineMaterial = this.starContainers[1].flagImage.material;
	}

	/// <summary>
	/// If the object starts active without showResults having run, it hides itself. showResults
	/// sets _isShown before activating, so the Start that follows keeps the screen visible.
	/// </summary>
	private void Start()
	{
		if (!this._isShown)
		{
			base.gameObject.SetActive(false);
		}
		// Takes an AudioSource for the first clip of the exp-loop spec and sets it looping, so it
		// keeps sounding until endCountingSound or continuePressed stops it.
		this._expLoopSound = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP).getSource(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP).sounds[0]);
		this._expLoopSound.loop = true;
		this._victoryGroup = this.victoryPanel.GetComponent<CanvasGroup>();
		this._victoryParticles = this.victoryPanel.GetComponentInChildren<ParticleSystem>();
		AudioManager.Instance.playSound(SoundIds.SOUND_VICTORY_PANEL, default(Vector3));
		// Remote platform attribute with false passed as the fallback; the triple button in Update
		// appears only when it is true.
		this._trippleCoinsEnabled = SWRVE.GetPlatformSpecificResourceAttribute<bool>("AdsRewardedVideos", "TrippleCoinsEnabled", false);
	}

	/// <summary>
	/// Resets the multiplier count on every enable, so a new result starts again with the double
	/// button.
	/// </summary>
	public void OnEnable()
	{
		this._wasCoinsMultipliedCount = 0;
	}

	/// <summary>
	/// Re-evaluates both ad buttons every frame while the success screen is up. Double shows only
	/// at count 0 and triple only at count 1, so the player can do x2 and then x3. Both buttons
	/// need a finished tutorial, a positive coin total and an available rewarded video.
	/// </summary>
	private void Update()
	{
		bool isTutorialCompleted = GameData.Instance.isTutorialCompleted();
		if (this.successScreen.activeInHierarchy)
		{
			this.doubleCoinsButton.gameObject.SetActive(isTutorialCompleted && this._wasCoinsMultipliedCount == 0 && this._totalDisplayedCoins > 0 && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo());
			this.trippleCoinsButton.gameObject.SetActive(isTutorialCompleted && this._wasCoinsMultipliedCount == 1 && this._trippleCoinsEnabled && this._totalDisplayedCoins > 0 && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo());
		}
	}

	/// <summary>
	/// Clamps the factor to 2 or 3, so inputs 0 or 1 act as 2 and 5 acts as 3. It returns silently
	/// if no rewarded video is ready. Coins are only granted inside the callback, and only when the
	/// ad reports success; the close event is sent in both cases.
	/// </summary>
	public void multiplyCoinsPressed(int multiplication)
	{
		multiplication = Mathf.Clamp(multiplication, 2, 3);
		string swrveWhereString = "doublecoins";
		if (multiplication == 3)
		{
			swrveWhereString = "tripplecoins";
		}
		if (AdvertisementManager.Instance == null || !AdvertisementManager.Instance.HasRewardedVideo())
		{
			return;
		}
		SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
		eventBuilder.AddParam("where", swrveWhereString);
		SWRVE.SendEvent("ads.rewardedShow", eventBuilder);
		Dictionary<string, string> eventValues = new Dictionary<string, string>
		{
			{
				"where",
				swrveWhereString
			}
		};
		SelroVex.AppsFlyerIntegration.TrackEvent("ad_reward", eventValues);
		SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", eventValues);
		AdvertisementManager.Instance.ShowRewardedVideo(delegate(bool success)
		{
			SWRVE.EventBuilder closeEventBuilder = new SWRVE.EventBuilder();
			closeEventBuilder.AddParam("where", swrveWhereString);
			closeEventBuilder.AddParam("rewarded", (!success) ? 0 : 1);
			SWRVE.SendEvent("ads.rewardedClose", closeEventBuilder);
			if (success)
			{
				this.multiplyPlayerCoins(multiplication);
			}
		});
	}

	/// <summary>
	/// Grants the extra share on top of coins already added in displayCoinsResults. With a total of
	/// 100, a double grants 100 more and counts the label from 100 to 200. _totalDisplayedCoins
	/// itself is not changed, so a later triple computes from the same base: it grants 200 and
	/// counts from 200 to 300.
	/// </summary>
	private void multiplyPlayerCoins(int multiplication)
	{
		this._wasCoinsMultipliedCount++;
		GameData.Instance.addCoins(this._totalDisplayedCoins * (multiplication - 1), "GameplayAds", true);
		GameData.Instance.savePlayerData();
		// Setting each running tween's time to 0 and forcing an Update jumps any running count-up
		// to its end value, so the new ValueTo does not compete with an earlier one on the same
		// label.
		iTween[] tweens = base.GetComponents<iTween>();
		foreach (iTween tween in tweens)
		{
			tween.time = 0f;
			tween.SendMessage("Update");
		}
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
		{
			"from",
			this._totalDisplayedCoins * (multiplication - 1),
			"to",
			this._totalDisplayedCoins * multiplication,
			"time",
			1f,
			"delay",
			0.2f,
			"easeType",
			iTween.EaseType.easeOutExpo,
			"onupdate",
			"updateTotalCoins"
		}));
		// The sound timers match the tween: it starts after the 0.2 s delay and ends at 1.2 s,
		// which is the delay plus the 1 s duration, and the loop is stopped.
		base.StartCoroutine(this.startCountingSound(0.2f));
		base.StartCoroutine(this.endCountingSound(1.2f, true));
		this.doubleCoinsInfo.SetActive(true);
		this.doubleCoinsInfo.GetComponentInChildren<Text>().text = "x" + multiplication;
	}

	/// <summary>
	/// StopAllCoroutines cancels a pending auto-continue and the sound timers before the screen
	/// hides. The chest list then gets one entry, the boss chest or the passive chest depending on
	/// the session level. A mission that was already completed before gets ForcedTokensCount set to
	/// 1.
	/// </summary>
	public void continuePressed()
	{
		GameData.Instance.disableAndroidBackButton();
		base.StopAllCoroutines();
		this._expLoopSound.Stop();
		this._expLoopSound.loop = false;
		base.gameObject.SetActive(false);
		this._isBossLevel = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());
		checkTrophies();
		if (this._isBossLevel)
		{
			this.chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>
			{
				this.bossTokensChest
			};
		}
		else
		{
			this.chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>
			{
				this.passiveTokensChest
			};
		}
		if (!GameData.Instance.CompletedCurrentLevelFirstTime)
		{
			this.chestOpeningPanel.ForcedTokensCount = 1;
		}
		this.chestOpeningPanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// Static; it reads only session flags from GameData. Artifact trophies are incremented,
	/// planet-type trophies are incremented with a PLANET_ID filter, and planet-number trophies are
	/// set with a PLANET_NUMBER filter.
	/// </summary>
	private static void checkTrophies()
	{
		if (GameData.Instance.isWithoutRobotDeath())
		{
			TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().DontLetRobotDie);
		}
		if (GameData.Instance.isWithoutOverheat())
		{
			TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().DontOverheat);
		}
		if (GameData.Instance.getSessionArtifactCollected())
		{
			List<Trophy> artifactsTrophies = GameData.Instance.getTrophies().GetArtifactsTrophies;
			Dictionary<string, string> dictionary = null;
			TrophiesManager.AddListTrophyProgress(artifactsTrophies, 1, dictionary);
			string planetId = string.Empty;
			PlanetIds planet = GameData.Instance.getSessionPlanet();
			// ICE, DESERT and JUNGLE map to their names; any other planet leaves planetId as the
			// empty string.
			if (planet != PlanetIds.PLANET_ICE)
			{
				if (planet != PlanetIds.PLANET_DESERT)
				{
					if (planet == PlanetIds.PLANET_JUNGLE)
					{
						planetId = "JUNGLE";
					}
				}
				else
				{
					planetId = "DESERT";
				}
			}
			else
			{
				planetId = "ICE";
			}
			List<Trophy> planetTypeTrophies = GameData.Instance.getTrophies().GetArtifactsFromPlanetTypeTrophies;
			dictionary = new Dictionary<string, string>();
			dictionary.Add("PLANET_ID", planetId);
			TrophiesManager.AddListTrophyProgress(planetTypeTrophies, 1, dictionary);
			// Session level is zero-based, so level 4 is sent as "5".
			int planetNo = GameData.Instance.getSessionLevel() + 1;
			List<Trophy> planetTrophies = GameData.Instance.getTrophies().GetArtifactFromPlanetTrophies;
			dictionary = new Dictionary<string, string>();
			dictionary.Add("PLANET_NUMBER", planetNo.ToString());
			TrophiesManager.SetListTrophyProgress(planetTrophies, 1, dictionary);
		}
	}

	/// <summary>
	/// Reactivates everything showResults deactivated.
	/// </summary>
	public void showHiddenObjects()
	{
		for (int i = 0; i < this.objectsToHide.Count; i++)
		{
			this.objectsToHide[i].SetActive(true);
		}
	}

	/// <summary>
	/// iTween calls this by name as its onupdate handler. Positive values get a plus sign and are
	/// truncated, so 37.8 shows "+37", while 0 shows "0" with no sign.
	/// </summary>
	private void updateTotalCoins(float value)
	{
		this.totalCoins.text = ((value <= 0f) ? string.Empty : "+") + (int)value;
	}

	/// <summary>
	/// Each panel is scaled down from 10x to the scale set just before ScaleFrom. _isShown is set
	/// before SetActive so Start will not hide the object.
	/// </summary>
	public void showResults(bool success)
	{
		GameData.Instance.disableAndroidBackButton();
		Hashtable hashtable = new Hashtable();
		hashtable.Add("easeType", iTween.EaseType.easeOutBack);
		hashtable.Add("scale", new Vector3(10f, 10f, 10f));
		hashtable.Add("time", 0.5f);
		hashtable.Add("islocal", true);
		hashtable.Add("movetopath", false);
		this._isShown = true;
		this._missionTimerHandler = UnityEngine.Object.FindObjectOfType<MissionTimerHandler>();
		base.gameObject.SetActive(true);
		for (int i = 0; i < this.objectsToHide.Count; i++)
		{
			this.objectsToHide[i].SetActive(false);
		}
		if (success)
		{
            Debug.Log("devlog--ResultsScreenHandler--showResults--游戏成功");
			this.failureScreen.gameObject.SetActive(false);
			this.victoryPanel.SetActive(true);
			GameData.Instance.setRootWindowOnStack(this.victoryPanel.gameObject);
			this.victoryPanel.transform.localScale = Vector3.one;
			iTween.ScaleFrom(this.victoryPanel, hashtable);
			AudioManager.Instance.playMusic(SoundIds.MUSIC_VICTORY_JINGLE);
			// The routine is kept so displayResults can cancel it when the player continues early;
			// otherwise displayResults would run twice.
			this._autoContinueRoutine = base.StartCoroutine(this.delayedShowResults());
			base.GetComponent<PlayMusic>().enabled = true;
			LevelController.Instance.endGameEvents();
		}
		else
		{
			this.failureScreen.showFailureScreen();
			this.failureScreen.transform.localScale = Vector3.one;
			iTween.ScaleFrom(this.failureScreen.gameObject, hashtable);
			this.victoryPanel.SetActive(false);
			AudioManager.Instance.playMusic(SoundIds.MUSIC_FAIL_JINGLE);
		}
	}

	/// <summary>
	/// Uses realtime so the auto-continue still fires if Time.timeScale is 0.
	/// </summary>
	private IEnumerator delayedShowResults()
	{
        yield return new WaitForSecondsRealtime(5f);
		this.displayResults();
		yield break;
	}

	/// <summary>
	/// Coins from the three session sources are added to the player at once; only the label
	/// animates, starting after 1.4 s and lasting 1 s. With a sum of 0, nothing is granted or
	/// animated and the label stays "0".
	/// </summary>
	private void displayCoinsResults()
	{
		this.updateTotalCoins(0f);
		int sessionMandatoryObjectivesCoins = GameData.Instance.getSessionMandatoryObjectivesCoins();
		int sessionOptionalObjectivesCoins = GameData.Instance.getSessionOptionalObjectivesCoins();
		int sessionEnemyCoins = GameData.Instance.getSessionEnemyCoins();
		int sessionCoins = sessionMandatoryObjectivesCoins + sessionOptionalObjectivesCoins + sessionEnemyCoins;
		if (sessionCoins > 0)
		{
			this._totalDisplayedCoins = sessionCoins;
			GameData.Instance.addCoins(sessionCoins, "Gameplay", true);
			iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
			{
				"from",
				0,
				"to",
				sessionCoins,
				"time",
				1f,
				"delay",
				1.4f,
				"easeType",
				iTween.EaseType.easeOutExpo,
				"onupdate",
				"updateTotalCoins"
			}));
			base.StartCoroutine(this.startCountingSound(1.4f));
			int totalXp = this.xpLevelProgressHandler.GetTotalXp();
			bool stopLoopingSound = true;
			// The loop end is timed at 2.4 s, which is 1.4 plus 1. The loop is left running when
			// XP is positive.
			if (totalXp > 0)
			{
				stopLoopingSound = false;
			}
			base.StartCoroutine(this.endCountingSound(2.4f, stopLoopingSound));
		}
		this.doubleCoinsInfo.SetActive(false);
	}

	/// <summary>
	/// Scales the screen from 5.5x down to targetScale. It relies on _isBossLevel already being set
	/// by the caller: boss levels show gems, other levels show crystals. It also runs the star
	/// evaluation.
	/// </summary>
	private void showScreen(GameObject screen, float targetScale)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("easeType", iTween.EaseType.easeOutBack);
		hashtable.Add("scale", new Vector3(5.5f, 5.5f, 5.5f));
		hashtable.Add("time", 0.5f);
		hashtable.Add("islocal", true);
		hashtable.Add("movetopath", false);
		screen.transform.localScale = new Vector3(targetScale, targetScale, targetScale);
		iTween.ScaleFrom(screen, hashtable);
		screen.gameObject.SetActive(true);
		GameData.Instance.setRootWindowOnStack(screen.gameObject);
		this.checkStarConditions();
		this.updateReplayButtonState();
		this.totalGems.transform.parent.gameObject.SetActive(this._isBossLevel);
		this.totalCrystals.transform.parent.gameObject.SetActive(!this._isBossLevel);
		if (this._isBossLevel)
		{
			this.totalGems.text = "+" + GameData.Instance.getSessionGemCount();
		}
		else
		{
			this.totalCrystals.text = "+" + GameData.Instance.getSessionCrystalCount();
		}
		AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);
	}

	/// <summary>
	/// Cancels the auto-continue coroutine because this method may also be reached directly, and
	/// disables the victory panel's button so it cannot fire again.
	/// </summary>
	public void displayResults()
	{
		this._isBossLevel = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());
		this.victoryPanel.GetComponent<Button>().enabled = false;
		if (this._autoContinueRoutine != null)
		{
			base.StopCoroutine(this._autoContinueRoutine);
			this._autoContinueRoutine = null;
		}
		this.victoryPanel.SetActive(false);
		base.gameObject.SetActive(true);
		// Records level and XP before addXp runs further down, so the progress display starts from
		// the pre-mission values.
		this.xpLevelProgressHandler.SetLevelInformationBeforeAddXP(GameData.Instance.getPlayerLevel(), GameData.Instance.getPlayerXp());
		this.showScreen(this.successScreen, 1f);
		this.displayCoinsResults();
		base.StartCoroutine(this.startCountingSound(1.8f));
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		DifficultyData difficultyData = GameData.Instance.GetDifficultyData();
		int missionNumber = GameData.Instance.getSessionLevel() + 1;
		int chapterNumber = GameData.Instance.getCampaign().GetMissionChapterNumber(missionNumber);
		// A mission is last in its chapter when the next chapter's first planet number minus one
		// equals it. For example, if chapter 2 starts at planet 11, mission 10 closes chapter 1.
		bool isLastMissionOfChapter = campaign.GetChapterFirstPlanetNumber(chapterNumber + 1) - 1 == missionNumber;
		// Star state is read after showScreen ran checkStarConditions, so stars earned in this run
		// count here.
		bool hasAnyStar = false;
		for (int i = 0; i < 3; i++)
		{
			if (GameData.Instance.isMissionStarObtained(GameData.Instance.getSessionLevel(), i))
			{
				hasAnyStar = true;
				break;
			}
		}
		if (isLastMissionOfChapter && GameData.Instance.CompletedCurrentLevelFirstTime && hasAnyStar)
		{
			List<Trophy> finishChapterTrophies = GameData.Instance.getTrophies().FinishChapterTrophies;
			TrophiesManager.SetListTrophyProgress(finishChapterTrophies, chapterNumber, null);
		}
		if (difficultyData.CurrentChapterNumber == chapterNumber)
		{
			difficultyData.RegisterPlayerPerformance(GameData.Instance.getLowestHealthPercentage());
			if (isLastMissionOfChapter)
			{
				difficultyData.RegisterChapterFinished();
				if (!GameData.Instance.AchievementRealPioneerUnlocked)
				{
					SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_REAL_PIONEER_ID");
					GameData.Instance.AchievementRealPioneerUnlocked = true;
					GameData.Instance.savePlayerData();
				}
			}
		}
		int totalXp = this.xpLevelProgressHandler.GetTotalXp();
		// The level is captured before addXp; a change afterwards opens the level-up reward panel.
		int playerLevel = GameData.Instance.getPlayerLevel();
		GameData.Instance.addXp(totalXp);
		GameData.Instance.addGems(GameData.Instance.getSessionGemCount(), "Gameplay", true);
		SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
		eventBuilder.AddParam("receivedXP", totalXp);
		eventBuilder.AddParam("playerLevel", GameData.Instance.getPlayerLevel());
		eventBuilder.AddParam("givenSC", this._totalDisplayedCoins);
		eventBuilder.AddParam("missionId", GameData.Instance.getTotalMissionNo());
		SWRVE.SendEvent("mission.summary", eventBuilder);
		SWRVE.SendUserAttributes(false);
		GameData.Instance.savePlayerData();
		if (playerLevel != GameData.Instance.getPlayerLevel())
		{
			this.levelUpRewardPanel.Show();
		}
	}

	/// <summary>
	/// Stops the source first so the loop restarts from the beginning on each call.
	/// </summary>
	private IEnumerator startCountingSound(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		this._expLoopSound.Stop();
		AudioManager.Instance.playSound(this._expLoopSound, 1f, 1f, 1f, null);
		yield break;
	}

	/// <summary>
	/// When stopLoopingSound is false the loop keeps playing and only the end cue sounds.
	/// </summary>
	private IEnumerator endCountingSound(float delay, bool stopLoopingSound)
	{
		yield return new WaitForSecondsRealtime(delay);
		if (stopLoopingSound)
		{
			this._expLoopSound.Stop();
		}
		AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
		yield break;
	}

	/// <summary>
	/// Waits in realtime, then pops the item in from 3x over 0.2 s ignoring timescale. Indices 0 to
	/// 2 pick one of three star sounds; any other index plays no sound.
	/// </summary>
	private IEnumerator scaleInItemCoroutine(GameObject item, float delay, int ElementIndex)
	{
		yield return new WaitForSecondsRealtime(delay);
		item.SetActive(true);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("scale", new Vector3(3f, 3f, 3f));
		hashtable.Add("time", 0.2f);
		hashtable.Add("ignoretimescale", true);
		hashtable.Add("easytype", " spring");
		iTween.ScaleFrom(item, hashtable);
		if (ElementIndex == 0)
		{
			AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_1);
		}
		else if (ElementIndex == 1)
		{
			AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_2);
		}
		else if (ElementIndex == 2)
		{
			AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_3);
		}
		yield break;
	}

	/// <summary>
	/// Hides the item right away, since updateFlagState has just enabled it, so it stays invisible
	/// until its delayed pop-in.
	/// </summary>
	private void scaleInItem(GameObject item, float delay, int ElementIndex)
	{
		item.SetActive(false);
		base.StartCoroutine(this.scaleInItemCoroutine(item, delay, ElementIndex));
	}

	private void checkStarConditions()
	{
		// starIndex advances only for conditions that have a script, so star indices skip null entries.
		// At most three scripted conditions fit starContainers.
		int sessionLevel = GameData.Instance.getSessionLevel();
		StarCounterHandler starCounterHandler = UnityEngine.Object.FindObjectOfType<StarCounterHandler>();
		starCounterHandler.updateStarCounter();
		float starDelay = 1f;
		int starIndex = 0;
		int newStarsCount = 0;
		int previousStarsCount = 0;
		Mission currentMission = GameData.Instance.GetCurrentMission();
		for (int i = 0; i < currentMission.starConditionsList.Count; i++)
		{
			StarConditionScript starConditionScript = currentMission.starConditionsList[i].starConditionScript;
			if (starConditionScript)
			{
				this.starContainers[starIndex].description.text = starConditionScript.getDescription();
				// Read before setMissionStar, so wasStarObtained reflects the state from before
				// this run.
				bool wasStarObtained = GameData.Instance.isMissionStarObtained(sessionLevel, starIndex);
				if (starConditionScript.getIsSuccess() && !wasStarObtained)
				{
					GameData.Instance.setMissionStar(sessionLevel, starIndex);
					this.updateFlagState(starIndex, true, true);
					this.scaleInItem(this.starContainers[starIndex].starIconSuccess.gameObject, starDelay, starIndex);
					// Newly earned stars pop in 0.2 s apart, starting at 1 s. With two new stars
					// starDelay ends at 1.4, so the counter receives 0.4.
					starDelay += 0.2f;
					newStarsCount++;
				}
				else
				{
					this.updateFlagState(starIndex, wasStarObtained, false);
				}
				// The elapsed-time row shows only for stars not earned in an earlier run, and only
				// for conditions with a timer.
				if (!wasStarObtained && starConditionScript.hasTimer())
				{
					this.starContainers[starIndex].timerText.text = Utils.timeInSecondsToHMS((long)this._missionTimerHandler.getTimeElapsed(), true);
					this.starContainers[starIndex].timerText.transform.parent.gameObject.SetActive(true);
				}
				else
				{
					this.starContainers[starIndex].timerText.transform.parent.gameObject.SetActive(false);
				}
				if (wasStarObtained)
				{
					previousStarsCount++;
				}
				starIndex++;
			}
		}
		// The counter delay is the extra time taken by new stars, so it is 0 when no star is new.
		starCounterHandler.updateStarCounter(starDelay - 1f, 1f);
		// A perfect boss fight needs at least one star earned now and all three earned in total,
		// so replaying an already perfect boss mission adds nothing.
		if (newStarsCount > 0 && previousStarsCount + newStarsCount == 3 && currentMission.IsBossFight())
		{
			TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().PerfectBossFightsTrophies, 1, null);
		}
	}

	/// <summary>
	/// The shine material goes only on stars earned this fight; null returns the images to their
	/// default material.
	/// </summary>
	private void updateFlagState(int flagIndex, bool isStarObtained, bool wasStarObtainedThisFight)
	{
		this.starContainers[flagIndex].description.color = ((!isStarObtained) ? this._textInactiveColor : this._textActiveColor);
		this.starContainers[flagIndex].starIconSuccess.gameObject.SetActive(isStarObtained);
		this.starContainers[flagIndex].starIconFail.gameObject.SetActive(!isStarObtained);
		this.starContainers[flagIndex].flagImage.color = ((!isStarObtained) ? this._flagInactiveColor : this._flagActiveColor);
		this.starContainers[flagIndex].flagCenterImage.color = ((!isStarObtained) ? this._flagCenterInactiveColor : this._flagCenterActiveColor);
		this.starContainers[flagIndex].starIconSuccess.material = ((!wasStarObtainedThisFight) ? null : this._shineMaterial);
		this.starContainers[flagIndex].flagImage.material = ((!wasStarObtainedThisFight) ? null : this._shineMaterial);
	}

	/// <summary>
	/// Hidden by default. It shows only after the tutorial, on a replay of an already completed
	/// mission, and when at least one of the three stars is still missing.
	/// </summary>
	private void updateReplayButtonState()
	{
		this.replayButton.SetActive(false);
		if (!GameData.Instance.isTutorialCompleted() || GameData.Instance.CompletedCurrentLevelFirstTime)
		{
			return;
		}
		int sessionLevel = GameData.Instance.getSessionLevel();
		for (int i = 0; i < 3; i++)
		{
			if (!GameData.Instance.isMissionStarObtained(sessionLevel, i))
			{
				this.replayButton.SetActive(true);
				return;
			}
		}
	}

	public void replayMission()
	{
		base.gameObject.SetActive(false);
		TransitionManager.Instance.transitionTo("Game");
	}

	public FailureScreenHandler failureScreen;

	public GameObject victoryPanel;

	public LevelUpRewardPanel levelUpRewardPanel;

	public ChestOpeningPanelHandler chestOpeningPanel;

	public TokenCurrencyChest bossTokensChest;

	public TokenCurrencyChest passiveTokensChest;

	public List<GameObject> objectsToHide;

	/// <summary>
	/// Sized for three stars; Awake needs slots 0 and 1, and checkStarConditions indexes by star
	/// number.
	/// </summary>
	public ResultsScreenHandler.StarContainer[] starContainers = new ResultsScreenHandler.StarContainer[3];

	[Header("Success Screen")]
	public GameObject successScreen;

	public GameObject objectiveTracker;

	public GameObject replayButton;

	public XpLevelProgressHandler xpLevelProgressHandler;

	public Text totalCoins;

	public Button doubleCoinsButton;

	public Button trippleCoinsButton;

	public GameObject doubleCoinsInfo;

	public Text totalGems;

	public Text totalCrystals;

	/// <summary>
	/// Pending 5 s auto-continue from showResults; null once displayResults has run.
	/// </summary>
	private Coroutine _autoContinueRoutine;

	private CanvasGroup _victoryGroup;

	private ParticleSystem _victoryParticles;

	private AudioSource _expLoopSound;

	private MissionTimerHandler _missionTimerHandler;

	private bool _isShown;

	/// <summary>
	/// Session coin total shown on the label; Update reads it to enable the ad buttons, and the
	/// multipliers compute from it.
	/// </summary>
	private int _totalDisplayedCoins;

	/// <summary>
	/// How many ad multipliers have been granted since the last enable: 0 allows double and 1
	/// allows triple.
	/// </summary>
	private int _wasCoinsMultipliedCount;

	private bool _trippleCoinsEnabled;

	private bool _isBossLevel;

	private Color _flagCenterActiveColor;

	private Color _flagCenterInactiveColor;

	private Color _flagActiveColor;

	private Color _flagInactiveColor;

	private Color _textActiveColor;

	private Color _textInactiveColor;

	private Material _shineMaterial;
}
