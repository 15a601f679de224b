/*
 * Shows the end of a base attack: either a failure screen, or a victory panel that gives way to a
 * success screen. The success screen adds XP, coins and crystals to GameData and animates them.
 * ShowResults(true) starts a coroutine that calls displayResults after two real-time seconds,
 * unless displayResults is called first. displayResults captures the player's level and XP before
 * adding the reward, then saves. Update eases the visual counters toward targets that the delayed
 * coroutines raise, and redraws the level bar from the captured values plus the eased XP.
 * continuePressed hides the screen and gives control back to the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class BaseMissionResultsScreenHandler : MonoBehaviour
{

	public Canvas parentCanvas;
	public GameObject successScreen;
	public GameObject victoryPanel;
	public BaseBuildingFailureScreenHandler BaseAttackFailureScreen;
	public Text VictoryText;
	public Text VictoryTextOutline;
	public Image levelFillImage;
	public Image progressIndicator;
	public Text playerXpText;
	public Text currentLevelText;
	public Text nextLevelText;
	public Text ResourcesAmountText;
	public Text CoinsAmountText;
	public List<GameObject> ObjectsToHide;

	/// <summary>
	/// Handle of the pending delayed displayResults call, kept so an early manual call can cancel
	/// it.
	/// </summary>
	private Coroutine _autoContinueRoutine;

	private CanvasGroup _victoryGroup;
	private ParticleSystem _victoryParticles;
	private AudioSource _expLoopSound;

	/// <summary>
	/// Set by either Show method, so Start only deactivates the object if neither has run yet.
	/// </summary>
	private bool _isShown;
	private Hashtable _tweenColorArgs;

	int totalDisplayedCoins;
	int totalDisplayedCrystals;

	BaseController BaseController;
	BaseAttackReward Reward;

	/// <summary>
	/// Level and XP captured before the award is added; setLevelProgress derives every shown value
	/// from these plus an animated amount.
	/// </summary>
	int prevLevel, prevXpRest;

	int _totalXp;
	private int _totalCoins;
	private int _totalCrystals;

	int _baseXp;
	/// <summary>
	/// Last level shown, compared each frame to fire the level-up effects once per change.
	/// </summary>
	int _visualLevel;
	float _visualXpCounter;
	float _visualXpTarget;

	float _visualCoinsCounter;
	float _visualCoinsTarget;

	float _visualCrystalsCounter;
	float _visualCrystalsTarget;

	void Start ()
	{
		_tweenColorArgs = new Hashtable () {
			{ "easeType", iTween.EaseType.easeInSine },
			{ "a", 0f },
			{ "ignoretimescale", true },
			{ "time", 0.4f }
		};

		if (!_isShown) {
			gameObject.SetActive (false);
		}

		// The looping source comes from the first clip of the SOUND_EXP_LOOP spec; playLoopEnd and
		// continuePressed turn its loop flag back off.
		_expLoopSound = ListConfig<SoundSpecs, SoundIds>.getSpecs (SoundIds.SOUND_EXP_LOOP).getSource (ListConfig<SoundSpecs, SoundIds>.getSpecs (SoundIds.SOUND_EXP_LOOP).sounds [0]);
		_expLoopSound.loop = true;

		_victoryGroup = victoryPanel.GetComponent<CanvasGroup>();
		_victoryParticles = victoryPanel.GetComponentInChildren<ParticleSystem> ();

		// Requires a scene object named "BaseController" carrying that component.
		BaseController = GameObject.Find ("BaseController").GetComponent<BaseController> ();

	}


	public void ShowBaseBuildingFailureScreen()
	{
		Hashtable iTweenArgs;
		iTweenArgs = new Hashtable() {
			{ "easeType", iTween.EaseType.spring },
			{ "scale", new Vector3(10f, 10f, 10f) }, 
			{ "time", 0.5f },
			{ "islocal", true },
			{ "movetopath", false }
		};

		GameData.Instance.disableAndroidBackButton();
		_isShown = true;
		gameObject.SetActive (true);
		BaseAttackFailureScreen.showFailureScreen();
		// Scale is reset before ScaleFrom so the spring always runs from 10x down to normal size,
		// even after an earlier tween.
		BaseAttackFailureScreen.transform.localScale = Vector3.one;
		iTween.ScaleFrom(BaseAttackFailureScreen.gameObject, iTweenArgs);
		successScreen.gameObject.SetActive(false);

		victoryPanel.SetActive(false);
		AudioManager.Instance.playMusic(SoundIds.MUSIC_FAIL_JINGLE);

	}


	public void ShowResults(bool success)
	{
		GameData.Instance.disableAndroidBackButton();
		Hashtable iTweenArgs;
		iTweenArgs = new Hashtable() {
			{ "easeType", iTween.EaseType.spring },
			{ "scale", new Vector3(10f, 10f, 10f) }, 
			{ "time", 0.5f },
			{ "islocal", true },
			{ "movetopath", false }
		};

		_isShown = true;
		gameObject.SetActive (true);

		for (int i = 0; i < ObjectsToHide.Count; i++) {
			ObjectsToHide[i].SetActive (false);
		}

		// Show can run before Start while the object is still inactive, so these caches may not be
		// filled yet.
		if (_victoryGroup == null) {
			_victoryGroup = victoryPanel.GetComponent<CanvasGroup> ();
		}

		if (_victoryParticles == null) {
			_victoryParticles = victoryPanel.GetComponentInChildren<ParticleSystem> ();
		}


		// With success false, only activation and hiding happen here; failure UI comes from
		// ShowBaseBuildingFailureScreen.
		if (success) {
			successScreen.gameObject.SetActive(false);

			victoryPanel.SetActive(true);

			var main = _victoryParticles.main;
			Color startColorMin = main.startColor.colorMin;
			Color startColorMax = main.startColor.colorMax;

			// Alpha is forced back to 1 because Update fades the particles' start alpha along with
			// the victory panel.
			startColorMin.a = 1;
			startColorMax.a = 1;

			main.startColor = new ParticleSystem.MinMaxGradient { colorMin = startColorMin, colorMax = startColorMax };


			victoryPanel.GetComponent<CanvasGroup>().alpha = 1f;
			GameData.Instance.setRootWindowOnStack(victoryPanel.gameObject);
			victoryPanel.transform.localScale = Vector3.one;
			iTween.ScaleFrom(victoryPanel, iTweenArgs);
			
			AudioManager.Instance.playMusic(SoundIds.MUSIC_VICTORY_JINGLE);
			_autoContinueRoutine = StartCoroutine (delayedShowResults());
			GetComponent<PlayMusic>().enabled = true;
		}
	}


	IEnumerator delayedShowResults()
	{
		// Real-time wait, so it still elapses when the time scale is 0.
		yield return new WaitForSecondsRealtime (2);

		displayResults ();
	}
	public void displayResults()
	{
		victoryPanel.GetComponent<Button>().enabled = false;

		// An early call cancels the pending coroutine so the reward is not granted a second time
		// after the delay.
		if (_autoContinueRoutine != null) {
			StopCoroutine (_autoContinueRoutine);
			_autoContinueRoutine = null;
		}

		Hashtable iTweenArgs;
		iTweenArgs = new Hashtable() {
			{ "easeType", iTween.EaseType.spring },
			{ "scale", new Vector3(5.5f, 5.5f, 5.5f) }, 
			{ "time", 0.5f },
			{ "islocal", true },
			{ "movetopath", false }
		};

		successScreen.transform.localScale = new Vector3(1.35f, 1.35f, 1.35f);
		iTween.ScaleFrom(successScreen, iTweenArgs);


		Reward = BaseController.GetLiveAttackReward();

		// Counters and targets restart at zero, so a repeated display animates from nothing.
		_visualCoinsCounter = 0;
		_visualCoinsTarget = 0;
		_visualCrystalsCounter = 0;
		_visualCrystalsTarget = 0;
		_visualXpCounter = 0;
		_visualXpTarget = 0;

		_totalXp = 0;
		_totalCoins = 0;
		_totalCrystals = 0;
		
		gameObject.SetActive(true);

		// Adding Enemy XP and Coins to total one
		int enemyXP = GameData.Instance.getSessionEnemyXp();
		int enemyCoins = GameData.Instance.getSessionEnemyCoins();

		// The defence XP comes from the curve at the current level, before addXp. For example, a
		// curve value of 120 plus 30 enemy XP gives _totalXp 150.
		int BaseDefenceXPReward = (int)BaseBuildingConfig.Instance.DefenceXpRewardCurve.Evaluate(GameData.Instance.getPlayerLevel());
		_totalXp = BaseDefenceXPReward + enemyXP;
		_totalCoins = Reward.SC + enemyCoins;
		_totalCrystals = Reward.Resource;

		ResourcesAmountText.text = _totalCrystals.ToString();
		CoinsAmountText.text = _totalCoins.ToString();

		// The coroutine first waits 0.5 s, so the baseline fields below are set before the XP
		// target moves.
		StartCoroutine(increaseVisualXp(0.5f, _totalXp));

		_baseXp = GameData.Instance.getPlayerXp();
		_visualLevel = GameData.Instance.getPlayerLevel();
		prevLevel = _visualLevel;
		prevXpRest = _baseXp;

		// Draws the pre-award bar now, from the captured level and XP.
		setLevelProgress(0);

		// The reward is applied at once; the counters only animate it afterward.
		GameData.Instance.addXp(_totalXp);

		// Totals of zero or less are neither granted nor animated.
		if(_totalCoins > 0)
		{
			totalDisplayedCoins = _totalCoins;
			GameData.Instance.addCoins(_totalCoins, "Base", true);

			StartCoroutine(increaseVisualCoins(1, _totalCoins));
		}

		if(_totalCrystals > 0)
		{
			totalDisplayedCrystals = _totalCrystals;
			GameData.Instance.addCrystals(_totalCrystals, "Base");
			StartCoroutine(increaseVisualCrystals(1, _totalCrystals));
		}

		GameData.Instance.savePlayerData();

		BaseController.ResourceAmountTextUpdate();
		BaseController.CoinAmountTextUpdate();
		BaseController.PlayerLevelTextUpdate();

		successScreen.gameObject.SetActive (true);

		GameData.Instance.setRootWindowOnStack(successScreen.gameObject);
	}

	void setToScaleIn(float delay, GameObject item)
	{
		item.SetActive(false);
		StartCoroutine(scaleInItem(delay, item));
	}

	/// <summary>
	/// Starts hidden, then after the delay scales from 3x, fades in and drops from 4 units above,
	/// each over 0.15 s.
	/// </summary>
	IEnumerator scaleInItem(float delay, GameObject item)
	{
		yield return new WaitForSecondsRealtime(delay);
		
		item.SetActive(true);
		Hashtable iTweenArgs = new Hashtable();
		iTweenArgs.Add("scale", Vector3.one * 3);
		iTweenArgs.Add("time", 0.15f);
		iTweenArgs.Add("ignoretimescale", true);
		iTweenArgs.Add("easytype", "spring");

		iTween.ScaleFrom(item, iTweenArgs);

		iTween.FadeFrom(item, 0, 0.15f);
		iTween.MoveFrom(item, item.transform.position + Vector3.up * 4, 0.15f);
	}

	public void continuePressed()
	{
		_expLoopSound.Stop();
		_expLoopSound.loop = false;

		GameData.Instance.disableAndroidBackButton();

		gameObject.SetActive(false);
		// Requires an object tagged "Player" with a PlayerHealthHandler.
		GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerHealthHandler>().enabled = true;
		BaseController.RestoreCurrenciesPanel();
		BaseController.UnFreezePlayer();
	}

	void Update()
	{
		// Each counter covers 10 × unscaled frame time of the remaining gap per frame, and snaps
		// when within 1 or past the target. For example, with dt 0.02 and target 150: 0 → 30 → 54.
		if(_visualXpTarget - _visualXpCounter < 1) _visualXpCounter = _visualXpTarget;
		else _visualXpCounter = Mathf.Lerp(_visualXpCounter, _visualXpTarget, Time.unscaledDeltaTime * 10);
		
		if(_visualCoinsTarget - _visualCoinsCounter < 1) _visualCoinsCounter = _visualCoinsTarget;
		else _visualCoinsCounter = Mathf.Lerp(_visualCoinsCounter, _visualCoinsTarget, Time.unscaledDeltaTime * 10);
		
		if(_visualCrystalsTarget - _visualCrystalsCounter < 1) _visualCrystalsCounter = _visualCrystalsTarget;
		else _visualCrystalsCounter = Mathf.Lerp(_visualCrystalsCounter, _visualCrystalsTarget, Time.unscaledDeltaTime * 10);

		// Runs every frame while active, so the bar follows the eased XP.
		setLevelProgress(Mathf.FloorToInt(_visualXpCounter));

		// Once the success screen is up, the victory panel fades at 2 alpha per second, about half
		// a second, and the particle start alpha follows it.
		if (successScreen.activeInHierarchy && _victoryGroup.alpha > 0) {
			_victoryGroup.alpha -= Time.unscaledDeltaTime * 2;

			Color color;


			color = _victoryParticles.main.startColor.color;
			color.a = _victoryGroup.alpha;

			// MainModule is a struct that forwards to the particle system, so assigning through
			// this copy changes the system.
			var main = _victoryParticles.main;
			main.startColor = color;
		}
	}

	void setLevelProgress(int xp)
	{
		int currentLevel = GameData.Instance.getPlayerLevelAfterAdd(xp, prevLevel, prevXpRest);

		// No level-up effect fires while _visualLevel is 0.
		if (_visualLevel != currentLevel && _visualLevel != 0) {
			_visualLevel = currentLevel;
			setToScaleIn(0f, currentLevelText.gameObject);
			setToScaleIn(0f, nextLevelText.gameObject);

			AudioManager.Instance.playSound (SoundIds.SOUND_LEVEL_UP);
		}

		// Shows XP within the current level over XP needed for the next level, for example "40 /
		// 200".
		playerXpText.text = GameData.Instance.getPlayerRestXPAfterAdd(xp, prevLevel, prevXpRest) + " / " + GameData.Instance.GetExperienceToLevel(currentLevel + 1, true, -1);
		currentLevelText.text = string.Empty + currentLevel;
		nextLevelText.text = string.Empty + (currentLevel + 1);

		levelFillImage.fillAmount = GameData.Instance.getPlayerLevelProgressAfterAdd(xp, prevLevel, prevXpRest);

		RectTransform imageTransform = levelFillImage.GetComponent<RectTransform>();
		Rect imageRect = imageTransform.rect;

		// x is the fill's right edge: the image centre minus half its scaled width, plus
		// fillAmount of that width. With width 400, scale 1, fill 0.25 and centre 500, that gives
		// 400. y sits above the top edge by three quarters of the indicator's height.
		progressIndicator.transform.position = new Vector3(imageRect.width * parentCanvas.scaleFactor * levelFillImage.fillAmount + levelFillImage.transform.position.x - imageRect.width * parentCanvas.scaleFactor / 2f, 
			levelFillImage.transform.position.y + imageRect.height / 2 * parentCanvas.scaleFactor + progressIndicator.GetComponent<RectTransform>().rect.height * 0.75f * parentCanvas.scaleFactor, 0);
	}

	IEnumerator increaseVisualXp(float delay, int amount)
	{
		yield return new WaitForSecondsRealtime(delay);

		_visualXpTarget += amount;

		// Loop sound length depends on the amount: under 10 gives 0.1 s, under 100 gives 0.4 s,
		// otherwise 0.8 s. No sound plays for zero or less.
		float effectTimeout = 0.8f;
		if(amount < 10) effectTimeout = 0.1f;
		else if(amount < 100) effectTimeout = 0.4f;

		if (amount > 0) {
			AudioManager.Instance.playSound(_expLoopSound);
			StartCoroutine (playLoopEnd(effectTimeout));
		}
	}

	IEnumerator playLoopEnd(float delay)
	{
		yield return new WaitForSecondsRealtime (delay);

		// Stops the loop and replaces it with the closing sound.
		_expLoopSound.Stop();
		_expLoopSound.loop = false;

		AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
	}

	IEnumerator increaseVisualCoins(float delay, int amount)
	{
		// Coins and crystals wait a full second, after the XP starts moving.
		yield return new WaitForSecondsRealtime(delay);

		_visualCoinsTarget += amount;
	}
	
	IEnumerator increaseVisualCrystals(float delay, int amount)
	{
		yield return new WaitForSecondsRealtime(delay);

		_visualCrystalsTarget += amount;
	}

}
