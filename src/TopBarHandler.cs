/*
 * Draws the player's level, next level, XP progress bar and name in the top bar. GameData events
 * only refresh cached level and XP; Update compares those with the values on screen and either
 * snaps to them or, while flying XP is arriving, advances the bar by each delivered chunk until it
 * catches up. A separate upgrade fill previews progress after a pending XP amount set through
 * setUpgradedXpValue, and UpdateFacebookHint shows or hides a login hint.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarHandler : MonoBehaviour
{
	public Text levelText;
	public Text nextLevelText;
	public Image levelProgressFill;
	public Image levelUpgradeFill;
	public Image levelProgressFillFlasher;

	public Text playerNameText;
	public Image loginToFacebookHint;

	/// <summary>
	/// xpRest and level are what the bar currently shows, while the CurrentGameData fields hold the
	/// latest GameData values; -1 marks unset.
	/// </summary>
	private int xpRest = -1;
	private int level = -1;
	private int _upgradedXpValue = -1;
	/// <summary>
	/// Remembers the last upgrade fill written, so the image is only touched when the preview
	/// changes.
	/// </summary>
	private float LastFillAmount = -1.0f;

	private bool previousFacebookLoginState;

	// Flying xp bits animation
	private int DelayedXpTotal = 0;
	/// <summary>
	/// True while flying XP is expected, which stops Update from snapping the bar straight to the
	/// GameData values.
	/// </summary>
	private bool delayedAmount = false;

	private int CurrentGameDataPlayerLevel = 0;
	private int CurrentGameDataXpLevel = 0;

	private SkillUpgradePopup SkillUpgradePopupRef;
	private bool ShowUpgradeFill;

	void Start ()
	{
		CurrentGameDataXpLevel = xpRest = GameData.Instance.getPlayerXp();
		CurrentGameDataPlayerLevel = level = GameData.Instance.getPlayerLevel();
		updateVisualTopBar(level, GetPlayerLevelProgress());

		_upgradedXpValue = -1;

		playerNameText.text = GameData.Instance.getPlayerName();
		UpdateFacebookHint(true);

		previousFacebookLoginState = FBManager.IsLoggedIn;

		SkillUpgradePopupRef = FindObjectOfType<SkillUpgradePopup>();
	}

	private float GetPlayerLevelProgress()
	{
		// Current XP over the XP needed for the next level, e.g. 150 of 600 gives 0.25.
		return CurrentGameDataXpLevel / (float)GameData.Instance.GetExperienceToLevel(CurrentGameDataPlayerLevel + 1, true, -1);
	}

	private void updateVisualTopBar(int currentLevel, float progress)
	{
		levelText.text		= "" + currentLevel;
		nextLevelText.text	= "" + (currentLevel + 1);
		levelProgressFill.fillAmount = progress;
	}

	public void UpdateFacebookHint( bool allowShow = true )
	{
		if( Localizer.Instance != null )
		{
			loginToFacebookHint.GetComponentInChildren<Text>().text = Localizer.text("LOGIN_TO_FACEBOOK_HINT");
		}

		// The hint needs showing allowed, a highest completed level of at least 4, no login, an
		// unvisited options panel and profile sync features enabled.
		bool showFBLogin = (allowShow && GameData.Instance.getHighestCompletedLevel() >= 4 && !FBManager.IsLoggedIn && !GameData.Instance.IsOptionsPanelVisited() && SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true);
		loginToFacebookHint.gameObject.SetActive(showFBLogin);
	}

	public void SetUpgradeFillActive(bool Active)
	{
		ShowUpgradeFill = Active;
		if (!Active)
			levelUpgradeFill.gameObject.SetActive(false);
	}

	void Update()
	{
		// XP landed since the last frame is applied to the shown level and rest XP in one step,
		// then cleared.
		if(DelayedXpTotal != 0 && delayedAmount)
		{
			int levelTmp = level;
			int restTmp = xpRest;
			xpRest = GameData.Instance.getPlayerRestXPAfterAdd(DelayedXpTotal, levelTmp, restTmp);
			level = GameData.Instance.getPlayerLevelAfterAdd(DelayedXpTotal, levelTmp, restTmp);
			updateVisualTopBar(level, GameData.Instance.getPlayerLevelProgressAfterAdd(DelayedXpTotal, levelTmp, restTmp));
			DelayedXpTotal = 0;

			// Once the shown values match GameData, delayed mode ends and the branch below takes
			// over.
			if (level == CurrentGameDataPlayerLevel && xpRest == CurrentGameDataXpLevel)
				delayedAmount = false;
		} else if(!delayedAmount)
		{
			// Outside delayed mode the bar snaps to the GameData values whenever they differ.
			if(level != CurrentGameDataPlayerLevel || xpRest != CurrentGameDataXpLevel)
			{
				level = CurrentGameDataPlayerLevel;
				xpRest = CurrentGameDataXpLevel;
				updateVisualTopBar(level, GetPlayerLevelProgress());
			}
		}
		calculateUpgradeFill();

		if(previousFacebookLoginState != FBManager.IsLoggedIn)
		{
			previousFacebookLoginState = FBManager.IsLoggedIn;
			if (FBManager.IsLoggedIn)
				UpdateFacebookHint();
		}

		// The flasher mirrors the main fill every frame, so its alpha tween flashes exactly the
		// filled part.
		levelProgressFillFlasher.fillAmount = levelProgressFill.fillAmount;
	}

	private void calculateUpgradeFill() 
	{
		if (ShowUpgradeFill)
		{
			if (_upgradedXpValue > 0 && !levelUpgradeFill.gameObject.activeInHierarchy)
				levelUpgradeFill.gameObject.SetActive(_upgradedXpValue > 0);

			int upgradedLevel = GameData.Instance.getPlayerLevelAfterAdd(_upgradedXpValue, level, xpRest);

			// When the pending XP crosses a level, the labels show the upgraded level, the main
			// fill is emptied and the upgrade fill shows progress into that new level.
			if (upgradedLevel > level)
			{
				updateVisualTopBar(GameData.Instance.getPlayerLevelAfterAdd(_upgradedXpValue, level, xpRest), GetPlayerLevelProgress());
				levelProgressFill.fillAmount = 0;

				float progressAfterUpgrade = GameData.Instance.getPlayerLevelProgressAfterAdd(_upgradedXpValue, level, xpRest);
				if (progressAfterUpgrade != LastFillAmount)
				{
					levelUpgradeFill.fillAmount = progressAfterUpgrade;
					LastFillAmount = progressAfterUpgrade;
				}
					
			}
			else if (_upgradedXpValue > 0)
			{
				levelText.text = "" + level;
				nextLevelText.text	= "" + (level + 1);
					
				float progressAfterUpgrade = GameData.Instance.getPlayerLevelProgressAfterAdd(_upgradedXpValue, level, xpRest);
				if (progressAfterUpgrade != LastFillAmount)
				{
					levelUpgradeFill.fillAmount = progressAfterUpgrade;
					LastFillAmount = progressAfterUpgrade;
				}
			}
		}
	}

	public void RevertToPreviousAfterUpgradeClose()
	{
		// Redraws labels and main fill from the GameData level and XP, undoing the upgraded-level
		// preview.
		updateVisualTopBar(CurrentGameDataPlayerLevel, GetPlayerLevelProgress());
	}

	// use these 3 functions to subscribe for gamedata changes
	void OnEnable()
	{
		GameData.Instance.PlayerNameChanged += updatePlayerName;
		GameData.Instance.PlayerLevelChanged += PlayerLevelHasChanged;
		GameData.Instance.PlayerXpChanged += PlayerXpHasChanged;
	}
	void OnDisable()
	{
		// Unsubscription is skipped when no GameData instance is available.
		if(GameData.Instance)
		{
			GameData.Instance.PlayerNameChanged -= updatePlayerName;
			GameData.Instance.PlayerLevelChanged -= PlayerLevelHasChanged;
			GameData.Instance.PlayerXpChanged -= PlayerXpHasChanged;
		}
	}

	private void PlayerLevelHasChanged()
	{
		CurrentGameDataPlayerLevel = GameData.Instance.getPlayerLevel();
	}

	private void PlayerXpHasChanged()
	{
		CurrentGameDataXpLevel = GameData.Instance.getPlayerXp();
	}

	// gamedata update callbacks:
	private void updatePlayerName(string name)
	{
		playerNameText.text = name;
	}

	public void setUpgradedXpValue(int xp)
	{
		_upgradedXpValue = xp;
	}

	public void AddDelayedXpAmount(int Amount, int startLevel, int startRestXp)
	{
		delayedAmount = true;
	}

	public void AddFlyingXp(int Amount)
	{
		// Each landed chunk adds to the total that the next Update applies, and triggers a flash.
		delayedAmount = true;
		DelayedXpTotal += Amount;
		ShowFlyingXpLandedFx(DelayedXpTotal);
	}

	public void ShowFlyingXpLandedFx(int AmountLeftToShow)
	{
		float Duration = 0.1f;

		// A zero amount gives a longer 0.35 s flash instead of 0.1 s.
		if(AmountLeftToShow == 0)
			Duration = 0.35f;
		
		iTween.ValueTo( this.gameObject,iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"time", Duration,
			"onupdate", "UpdateColorAnimation"));							

	}

	private void UpdateColorAnimation(float value)
	{
		// iTween feeds values from 1 down to 0, fading the flasher's alpha out.
		Color c = levelProgressFillFlasher.color;
		c.a = value;
		levelProgressFillFlasher.color = c;
	}
}
