/*
 * Drives a building or upgrade panel: callers push costs, texts and availability into it through
 * the setters, and the button handlers then spend resources, start the build or upgrade through
 * the base controller and send analytics events. The cost fields filled by the setters are the
 * same values the handlers spend and report, so a panel must be set up before its buttons are
 * pressed. While the tutorial is unseen, the close and instant buttons are locked and a polling
 * coroutine unlocks them once it is seen. Previews are shown through pre-placed objects or prefabs
 * created under a holder and are cleared on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseBuildingPanel : MonoBehaviour
{
	/// <summary>
	/// Crystal cost for the current build or upgrade, as stored by SetCrystalsAmount; the handlers
	/// spend it, compare it with held crystals and report it. It stays -1 until set, and
	/// SpendCoinsAndCrystals skips any value that is not positive.
	/// </summary>
	int CrystalsAmount = -1;

	/// <summary>
	/// Coin cost stored by SetCoinsAmount and spent by the handlers; -1 until set, and not checked
	/// against the player's coins before spending.
	/// </summary>
	int CoinsAmount = -1;

	/// <summary>
	/// Gem cost of an instant upgrade, set by SetInstantGemsAmount and compared with held gems in
	/// InstantUpgradePressed.
	/// </summary>
	int InstantGemsAmount = -1;

	/// <summary>
	/// Cached lazily by BaseControllerFetch; several handlers use it without fetching and so rely
	/// on Start or OnEnable having run first.
	/// </summary>
	private BaseController BaseController;

	public GameObject MainPanel;

	public GameObject TimeElements;

	public GameObject RotatedBuildingObject;

	public RawImage BuildingIcon;

	public Text BuildingTime;

	public Text BuildingName;

	public Text BuildingDescription;

	public Text UpgradeToLevelText;

	public Text UnlockAtLevelText;

	public Text UpgradeDescription;

	public Text UpgradeToDescription;

	public Image Resource1Image;

	public Text Resource1Amount;

	public Image Resource2Image;

	public Text Resource2Amount;

	public Image GemsImage;

	public Text GemsAmount;

	public Button BuildUpgradeButton;

	public Button InstantUpgradeButton;

	public Text InstantUpgradeButtonTextHeader;

	public Text StandardUpgradeButtonTextHeader;

	public Button CloseButton;

	public GameObject TutorialCover;

	private BaseBuildingInGameTutorial Tutorial;

	public GameObject Object3DRoot;

	/// <summary>
	/// Two pre-placed preview objects: index 0 is shown for levels 1 and 2, index 1 for levels 3 to
	/// 6 (see ShowBuildingIcon).
	/// </summary>
	public GameObject[] RobotLevels2And3;

	public GameObject[] ArmourLevels2And3;

	/// <summary>
	/// Parent of the prefab previews created in ShowBuildingIcon; HideAllTextureRendered destroys
	/// its children.
	/// </summary>
	public GameObject BuildingHolder;

	public Button FakeButton;

	private bool FirstBuild;

	/// <summary>
	/// Stored by SetBuildingAvailability: a positive value locks the build button and -1 marks
	/// missing resources.
	/// </summary>
	private int TargetPlayerLevel;

	private bool NotEnoughResources;

	private BaseBuildingType AssignedBuildingType;

	/// <summary>
	/// Loop condition for CheckForTutorialToEnd; set in OnEnable and cleared by the coroutine once
	/// the tutorial is seen.
	/// </summary>
	private bool CheckIfTutorialHasEnded;

	private void Start()
	{
		this.BaseControllerFetch();
		// Without time gates there is no build time to show, so the time elements are hidden once
		// at start.
		if (!this.BaseController.GetTimeGatesEnabled() && this.TimeElements != null)
		{
			this.TimeElements.SetActive(false);
		}
		// The tutorial object is optional; when none is found, Tutorial stays null.
		GameObject tutorialObject = GameObject.Find("InGameTutorial");
		if (tutorialObject != null)
		{
			this.Tutorial = tutorialObject.GetComponent<BaseBuildingInGameTutorial>();
		}
	}

	/// <summary>
	/// Polls every half second instead of every frame. The wait comes before the check, so the
	/// first unlock happens at least 0.5 s after the panel is enabled. The loop ends only when the
	/// tutorial is seen.
	/// </summary>
	private IEnumerator CheckForTutorialToEnd()
	{
		while (this.CheckIfTutorialHasEnded)
		{
			yield return new WaitForSeconds(0.5f);
			if (this.BaseController.GetTutorialSeen() && this.CloseButton != null)
			{
				this.CloseButton.interactable = true;
				this.InstantUpgradeButton.interactable = true;
				this.CheckIfTutorialHasEnded = false;
			}
		}
		yield break;
	}

	/// <summary>
	/// Locks the close and instant buttons while the tutorial is unseen and starts the poll that
	/// unlocks them later. InstantUpgradeButton is accessed under the CloseButton null check alone,
	/// so it must be assigned whenever CloseButton is.
	/// </summary>
	private void OnEnable()
	{
		if (this.UnlockAtLevelText != null)
		{
			this.UnlockAtLevelText.gameObject.SetActive(false);
		}
		this.BaseControllerFetch();
		if (this.CloseButton != null)
		{
			if (!this.BaseController.GetTutorialSeen())
			{
				this.CloseButton.interactable = false;
				this.InstantUpgradeButton.interactable = false;
				this.CheckIfTutorialHasEnded = true;
				base.StartCoroutine(this.CheckForTutorialToEnd());
			}
			else
			{
				this.CloseButton.interactable = true;
				this.InstantUpgradeButton.interactable = true;
			}
		}
	}

	/// <summary>
	/// Restores the buttons so they are not left locked if the panel closes mid-tutorial, then
	/// tears down any previews.
	/// </summary>
	private void OnDisable()
	{
		if (!this.BaseController.GetTutorialSeen() && this.CloseButton != null)
		{
			this.CloseButton.interactable = true;
			this.InstantUpgradeButton.interactable = true;
		}
		this.HideAllTextureRendered();
	}

	/// <summary>
	/// Shows a 3D preview for a building type and level. For the armoury and robot types it
	/// activates one of two pre-placed objects, e.g. level 4 activates index 1, while levels
	/// outside 1 to 6 show nothing. For the other listed types it loads a prefab from Resources and
	/// places it under BuildingHolder. Each call adds objects without removing earlier ones, so
	/// callers clear with HideAllTextureRendered between uses.
	/// </summary>
	public void ShowBuildingIcon(bool Active, BaseBuildingType BuildingType = BaseBuildingType.BUILDING_NONE, int CurrentLevel = -1)
	{
		this.BaseControllerFetch();
		this.RotatedBuildingObject.SetActive(Active);
		switch (BuildingType)
		{
		case BaseBuildingType.BUILDING_STANDARD_A:
			switch (CurrentLevel)
			{
			case 1:
			case 2:
				this.ArmourLevels2And3[0].SetActive(true);
				break;
			case 3:
			case 4:
			case 5:
			case 6:
				this.ArmourLevels2And3[1].SetActive(true);
				break;
			}
			break;
		case BaseBuildingType.BUILDING_STANDARD_E:
			switch (CurrentLevel)
			{
			case 1:
			case 2:
				this.RobotLevels2And3[0].SetActive(true);
				break;
			case 3:
			case 4:
			case 5:
			case 6:
				this.RobotLevels2And3[1].SetActive(true);
				break;
			}
			break;
		case BaseBuildingType.BUILDING_STANDARD_B:
		case BaseBuildingType.BUILDING_STANDARD_C:
		case BaseBuildingType.BUILDING_STANDARD_D:
		case BaseBuildingType.BUILDING_STANDARD_F:
		case BaseBuildingType.BUILDING_DEFENCE_A:
		case BaseBuildingType.BUILDING_DRONE:
		{
			// Every enabled config entry whose type matches creates a preview, so duplicate
			// entries would create several instances.
			IEnumerator enumerator = BaseBuildingConfig.Instance.BuildingsConfiguration.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					BuildingConfig buildingConfig = (BuildingConfig)enumerator.Current;
					if (buildingConfig.Enabled)
					{
						if (BuildingType == buildingConfig.Type)
						{
							// The level is 1-based: CurrentLevel 3 loads BuildingPrefabsPaths[2].
							// The default CurrentLevel of -1 is not valid for these types.
							GameObject buildingPreview = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(buildingConfig.BuildingPrefabsPaths[CurrentLevel - 1]));
							buildingPreview.transform.SetParent(this.BuildingHolder.transform);
							buildingPreview.transform.localPosition = Vector3.zero;
							this.BuildingHolder.SetActive(true);
							// The prefab must carry an Animator; the state value is set to 2 for
							// the preview.
							buildingPreview.GetComponent<Animator>().SetInteger("state", 2);
							// The override material is optional and applies only to the first
							// SkinnedMeshRenderer found in the preview.
							if (this.BaseController.BaseUpgradePanelBuildingOverrideMaterial != null)
							{
								SkinnedMeshRenderer skinnedMeshRenderer = buildingPreview.GetComponentInChildren<SkinnedMeshRenderer>();
								if (skinnedMeshRenderer != null)
								{
									skinnedMeshRenderer.material = this.BaseController.BaseUpgradePanelBuildingOverrideMaterial;
								}
							}
						}
					}
				}
			}
			finally
			{
				IDisposable disposable;
				// The enumerator is disposed only when it implements IDisposable, so that its
				// cleanup also runs if the loop throws.
				if ((disposable = (enumerator as IDisposable)) != null)
				{
					disposable.Dispose();
				}
			}
			break;
		}
		case BaseBuildingType.BUILDING_NONE:
			break;
		}
	}

	/// <summary>
	/// A null texture hides the icon object instead of showing an empty image.
	/// </summary>
	public void SetBuildingIcon(RenderTexture RT)
	{
		if (this.BuildingIcon != null)
		{
			if (RT != null)
			{
				this.BuildingIcon.texture = RT;
				this.BuildingIcon.gameObject.SetActive(true);
			}
			else
			{
				this.BuildingIcon.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Name must be non-null; it is shown in upper case, as are all the description setters below.
	/// </summary>
	public void SetName(string Name)
	{
		this.BuildingName.text = Name.ToUpper();
	}

	public void SetUpgradeToLevel(int level)
	{
		if (this.UpgradeToLevelText != null)
		{
			// The localized string is a format pattern whose placeholder receives the level.
			this.UpgradeToLevelText.text = string.Format(Localizer.text("BASE_BUILD_UPGRADE_TO_LEVEL"), level);
		}
	}

	public void SetDescription(string Desc)
	{
		this.BuildingDescription.text = Desc.ToUpper();
	}

	public void SetUpgradeDescription(string Desc)
	{
		this.UpgradeDescription.text = Desc.ToUpper();
	}

	public void SetUpgradeToDescription(string Desc)
	{
		if (this.UpgradeToDescription != null)
		{
			this.UpgradeToDescription.text = Desc.ToUpper();
		}
	}

	/// <summary>
	/// Maps the current level to the level at which the next stage unlocks: 1–2 give 3, 3–4 give 5,
	/// and any other level gives 0, which hides the text. For example, CurrentLevel 4 shows 5.
	/// </summary>
	public void SetUnlockAtLevel(int CurrentLevel)
	{
		int unlockLevel = -1;
		switch (CurrentLevel)
		{
		case 1:
		case 2:
			unlockLevel = 3;
			break;
		case 3:
		case 4:
			unlockLevel = 5;
			break;
		default:
			unlockLevel = 0;
			break;
		}
		if (this.UnlockAtLevelText != null)
		{
			if (unlockLevel > 0)
			{
				this.UnlockAtLevelText.gameObject.SetActive(true);
				// The color tags are passed as separate format arguments, so the localized pattern
				// decides where the colored level appears.
				this.UnlockAtLevelText.text = string.Format(Localizer.text("BASE_BUILD_UNLOCK_AT_LEVEL"), "<color=#11ff44>", unlockLevel, "</color>");
			}
			else
			{
				this.UnlockAtLevelText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Deactivates both sets of pre-placed previews, destroys the created prefab previews and hides
	/// their holder. Null array entries are skipped.
	/// </summary>
	public void HideAllTextureRendered()
	{
		GameObject[] robotLevels2And = this.RobotLevels2And3;
		for (int i = 0; i < robotLevels2And.Length; i++)
		{
			GameObject robotLevel = robotLevels2And[i];
			if (robotLevel != null)
			{
				robotLevel.SetActive(false);
			}
		}
		GameObject[] armourLevels2And = this.ArmourLevels2And3;
		for (int j = 0; j < armourLevels2And.Length; j++)
		{
			GameObject armourLevel = armourLevels2And[j];
			if (armourLevel != null)
			{
				armourLevel.SetActive(false);
			}
		}
		if (this.BuildingHolder != null)
		{
			foreach (Transform transform in this.BuildingHolder.transform)
			{
				// Object.Destroy is deferred to the end of the frame, so destroying children while
				// iterating the holder's transform does not disturb the loop.
				UnityEngine.Object.Destroy(transform.gameObject);
			}
			this.BuildingHolder.SetActive(false);
		}
	}

	/// <summary>
	/// Stores the cost even when the UI references are missing, because the handlers read the
	/// field. A cost of 0 or less hides the crystal row.
	/// </summary>
	public void SetCrystalsAmount(int Amount)
	{
		this.CrystalsAmount = Amount;
		if (this.Resource1Image != null && this.Resource1Amount != null)
		{
			if (this.CrystalsAmount > 0)
			{
				this.Resource1Image.gameObject.SetActive(true);
				this.Resource1Amount.gameObject.SetActive(true);
				this.Resource1Amount.text = this.CrystalsAmount.ToString();
			}
			else
			{
				this.Resource1Image.gameObject.SetActive(false);
				this.Resource1Amount.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Same rule as the crystal row: a coin cost of 0 or less hides the coin row, but the value is
	/// still stored.
	/// </summary>
	public void SetCoinsAmount(int Amount)
	{
		this.CoinsAmount = Amount;
		if (this.Resource2Image != null && this.Resource2Amount != null)
		{
			if (this.CoinsAmount > 0)
			{
				this.Resource2Image.gameObject.SetActive(true);
				this.Resource2Amount.gameObject.SetActive(true);
				this.Resource2Amount.text = this.CoinsAmount.ToString();
			}
			else
			{
				this.Resource2Image.gameObject.SetActive(false);
				this.Resource2Amount.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The instant option appears only when the gem cost is positive and time gates are enabled.
	/// For example, a cost of 0 hides the button, its header and the gem row.
	/// </summary>
	public void SetInstantGemsAmount(int Amount)
	{
		this.BaseControllerFetch();
		this.InstantGemsAmount = Amount;
		if (Amount > 0 && this.BaseController.GetTimeGatesEnabled())
		{
			this.InstantUpgradeButton.gameObject.SetActive(true);
			this.InstantUpgradeButtonTextHeader.gameObject.SetActive(true);
			this.GemsImage.gameObject.SetActive(true);
			this.GemsAmount.gameObject.SetActive(true);
			this.GemsAmount.text = this.InstantGemsAmount.ToString();
		}
		else
		{
			this.InstantUpgradeButton.gameObject.SetActive(false);
			this.InstantUpgradeButtonTextHeader.gameObject.SetActive(false);
			this.GemsImage.gameObject.SetActive(false);
			this.GemsAmount.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The suffix is upper-cased, so 30 seconds reads "30S" and 5 minutes "5M". A zero amount hides
	/// the time text, and a nonzero amount leaves its active state unchanged.
	/// </summary>
	public void SetBuildTime(TimeUnit TimeUnit, int TimeUnitAmount)
	{
		switch (TimeUnit)
		{
		case global::TimeUnit.TIMEUNIT_SECOND:
			this.BuildingTime.text = TimeUnitAmount.ToString() + "s".ToUpper();
			break;
		case global::TimeUnit.TIMEUNIT_MINUTE:
			this.BuildingTime.text = TimeUnitAmount.ToString() + "m".ToUpper();
			break;
		case global::TimeUnit.TIMEUNIT_HOUR:
			this.BuildingTime.text = TimeUnitAmount.ToString() + "h".ToUpper();
			break;
		}
		if (TimeUnitAmount == 0)
		{
			this.BuildingTime.gameObject.SetActive(false);
		}
	}

	public void SetBuildingType(BaseBuildingType BuildingType)
	{
		this.AssignedBuildingType = BuildingType;
	}

	public void SetFirstBuild(bool InFirstBuild)
	{
		this.FirstBuild = InFirstBuild;
	}

	public void RefreshCoinAndResourceBuildingAvailability()
	{
	}

	/// <summary>
	/// A positive level requirement locks the build button. A value of -1 keeps the button usable
	/// but marks resources as short. Zero and other values enable it.
	/// </summary>
	public void SetBuildingAvailability(int InTargetPlayerLevel)
	{
		this.NotEnoughResources = false;
		this.TargetPlayerLevel = InTargetPlayerLevel;
		if (this.TargetPlayerLevel > 0)
		{
			this.BuildUpgradeButton.interactable = false;
		}
		else if (this.TargetPlayerLevel == -1)
		{
			this.NotEnoughResources = true;
			this.BuildUpgradeButton.interactable = true;
		}
		else
		{
			this.BuildUpgradeButton.interactable = true;
		}
	}

	/// <summary>
	/// Looks up the controller by object name once and caches it. The lookup assumes an object
	/// named "BaseController" with that component exists.
	/// </summary>
	private void BaseControllerFetch()
	{
		if (this.BaseController == null)
		{
			this.BaseController = GameObject.Find("BaseController").GetComponent<BaseController>();
		}
	}

	/// <summary>
	/// Checked every frame. While the tutorial is unseen, the cover blocks every panel except the
	/// one for the tutorial's active building. Once the tutorial is seen, the cover is removed. For
	/// the active building, the cover's state is left as it is.
	/// </summary>
	private void Update()
	{
		this.BaseControllerFetch();
		if (this.TutorialCover != null)
		{
			if (!this.BaseController.GetTutorialSeen() && this.AssignedBuildingType != this.BaseController.GetTutorialActiveBuilding() && !this.TutorialCover.activeInHierarchy)
			{
				this.TutorialCover.SetActive(true);
			}
			else if (this.BaseController.GetTutorialSeen() && this.TutorialCover.activeInHierarchy)
			{
				this.TutorialCover.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Only positive amounts are spent, so an unset cost of -1 or a cost of 0 spends nothing, but
	/// player data is saved on every call. The crystal effect is triggered before the balance
	/// changes.
	/// </summary>
	private void SpendCoinsAndCrystals(int Coins = 0, int Crystals = 0)
	{
		this.BaseControllerFetch();
		if (Coins > 0)
		{
			GameData.Instance.spendCoins(Coins);
			this.BaseController.CoinAmountTextUpdate();
		}
		if (Crystals > 0)
		{
			this.BaseController.CrystalsAmountDecreesedFX();
			GameData.Instance.spendCrystals(Crystals);
			this.BaseController.ResourceAmountTextUpdate();
		}
		GameData.Instance.savePlayerData();
	}

	/// <summary>
	/// Spends the stored costs and starts the build. Unlike BuildPressed, it does not compare the
	/// cost with held crystals or look at the tutorial state.
	/// </summary>
	public void AutoBuildPress()
	{
		this.SpendCoinsAndCrystals(this.CoinsAmount, this.CrystalsAmount);
		this.BaseController.StartBuilding(this.AssignedBuildingType);
		this.SendBuildingAnalytics(this.AssignedBuildingType, this.CrystalsAmount, "build");
	}

	/// <summary>
	/// Sends a named event such as "base.build" or "base.upgrade" with the item, currency, crystal
	/// amount and player level. It also records a purchase of quantity 1 and pushes user
	/// attributes.
	/// </summary>
	private void SendBuildEvents(string Item, int CrystalsAmount, string buildOrUpgrade)
	{
		SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
		eventBuilder.AddParam("item", Item);
		eventBuilder.AddParam("currency", "Crystals");
		eventBuilder.AddParam("amount", CrystalsAmount);
		eventBuilder.AddParam("user_level", GameData.Instance.getPlayerLevel());
		SWRVE.SendEvent("base." + buildOrUpgrade, eventBuilder);
		SWRVE.SendPurchase(Item, "Crystals", CrystalsAmount, 1);
		SWRVE.SendUserAttributes(false);
	}

	/// <summary>
	/// Maps the building type to the item name used in analytics. Types without a case, such as the
	/// drone or none, send nothing.
	/// </summary>
	private void SendBuildingAnalytics(BaseBuildingType BuildingType, int CrystalsAmount, string buildOrUpgrade)
	{
		switch (BuildingType)
		{
		case BaseBuildingType.BUILDING_STANDARD_A:
			this.SendBuildEvents("Base_Armory", CrystalsAmount, buildOrUpgrade);
			break;
		case BaseBuildingType.BUILDING_STANDARD_B:
			this.SendBuildEvents("Base_ResourceGenerator", CrystalsAmount, buildOrUpgrade);
			break;
		case BaseBuildingType.BUILDING_STANDARD_C:
			this.SendBuildEvents("Base_CoinMint", CrystalsAmount, buildOrUpgrade);
			break;
		case BaseBuildingType.BUILDING_STANDARD_D:
			this.SendBuildEvents("Base_ResearchLab", CrystalsAmount, buildOrUpgrade);
			break;
		case BaseBuildingType.BUILDING_STANDARD_E:
			this.SendBuildEvents("Base_RobotWorkshop", CrystalsAmount, buildOrUpgrade);
			break;
		case BaseBuildingType.BUILDING_STANDARD_F:
			this.SendBuildEvents("Base_Storage", CrystalsAmount, buildOrUpgrade);
			break;
		case BaseBuildingType.BUILDING_DEFENCE_A:
			this.SendBuildEvents("Base_Turret", CrystalsAmount, buildOrUpgrade);
			break;
		}
	}

	/// <summary>
	/// During the tutorial the build starts without spending or analytics. Otherwise a crystal
	/// shortfall opens the popup, and a sufficient balance clears the back button, spends, starts
	/// the build and reports it, in that order.
	/// </summary>
	public void BuildPressed()
	{
		if (!this.BaseController.GetTutorialSeen())
		{
			this.BaseController.StartBuilding(this.AssignedBuildingType);
		}
		else
		{
			// missingCrystals is the crystal shortfall. For example, a cost of 120 with 100 held gives 20,
			// which opens the popup. Coins are not checked here.
			int missingCrystals = this.CrystalsAmount - GameData.Instance.getCrystals();
			if (missingCrystals > 0)
			{
				this.BaseController.ShowNotEnoughResourcesPopup(missingCrystals, this.AssignedBuildingType);
			}
			else
			{
				AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
				this.SpendCoinsAndCrystals(this.CoinsAmount, this.CrystalsAmount);
				this.BaseController.StartBuilding(this.AssignedBuildingType);
				this.SendBuildingAnalytics(this.AssignedBuildingType, this.CrystalsAmount, "build");
			}
		}
	}

	public void AutoUpgradePress()
	{
		this.SpendCoinsAndCrystals(this.CoinsAmount, this.CrystalsAmount);
		this.BaseController.UpgradeBuilding(false);
		this.SendBuildingAnalytics(this.AssignedBuildingType, this.CrystalsAmount, "upgrade");
	}

	/// <summary>
	/// Mirrors BuildPressed for upgrades, except that here resources are spent before the back
	/// button is cleared. During the tutorial the upgrade runs without spending or analytics.
	/// </summary>
	public void UpgradePressed()
	{
		if (this.BaseController.GetTutorialSeen())
		{
			// Same shortfall rule as in BuildPressed: a cost of 120 with 100 held gives 20 and
			// opens the upgrade popup.
			int missingCrystals = this.CrystalsAmount - GameData.Instance.getCrystals();
			if (missingCrystals > 0)
			{
				this.BaseController.ShowNotEnoughResourcesForUpgradePopup(missingCrystals, this.AssignedBuildingType);
			}
			else
			{
				this.SpendCoinsAndCrystals(this.CoinsAmount, this.CrystalsAmount);
				AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
				this.BaseController.UpgradeBuilding(false);
				this.SendBuildingAnalytics(this.AssignedBuildingType, this.CrystalsAmount, "upgrade");
			}
		}
		else
		{
			AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
			this.BaseController.UpgradeBuilding(false);
		}
	}

	public void InstantUpgradePressed()
	{
		// Equal amounts pass, so a cost of 10 with 10 gems held upgrades. No gems are deducted in
		// this method. A shortfall opens the gem shop instead.
		if (this.InstantGemsAmount <= GameData.Instance.getGems())
		{
			this.BaseController.InstantUpgradeBuilding();
			SWRVE.SendUserAttributes(false);
			SWRVE.SendPurchase("Base_InstantUpgrade", "HC", this.InstantGemsAmount, 1);
		}
		else
		{
			this.BaseController.SetGemsShopBackgroundFullBlack();
			this.BaseController.ShowGemsShop(2);
		}
	}

	public BaseBuildingType GetAssignedBuildingType()
	{
		return this.AssignedBuildingType;
	}

	/// <summary>
	/// Builds two parallel texts: statsText with the current values and gainText with the increase
	/// for each stat. They are joined line by line with "\n" so that each gain sits beside its
	/// stat. A level missing from the config tables leaves its values at 0.
	/// </summary>
	public void SetUpgradeBuildingInformation(BuildingConfig BuildingCfg, int CurrentLevel)
	{
		this.BaseControllerFetch();
		this.SetName(Localizer.text(BuildingCfg.Name) + " - " + string.Format(Localizer.text("BASE_BUILD_LEVEL"), CurrentLevel));
		this.SetDescription(Localizer.text(BuildingCfg.Description));
		this.SetUpgradeToLevel(CurrentLevel + 1);
		string statsText = string.Empty;
		string gainText = string.Empty;
		if (BuildingCfg.Type == BaseBuildingType.BUILDING_STANDARD_A && BuildingCfg.BuildLevels != null)
		{
			float currentXpBoost = 0f;
			float currentHpBoost = 0f;
			int currentVisualTier = 0;
			float nextXpBoost = 0f;
			float nextHpBoost = 0f;
			int nextVisualTier = 0;
			// Scans all armoury rows for the current and next level. For a level with no next row,
			// the next values stay 0 and the gain becomes negative.
			foreach (BaseBuildingConfigArmoryBuildingParams baseBuildingConfigArmoryBuildingParams in BaseBuildingConfig.Instance.ArmoryIngameParams)
			{
				if (baseBuildingConfigArmoryBuildingParams.Level == CurrentLevel)
				{
					currentXpBoost = baseBuildingConfigArmoryBuildingParams.XPBoost;
					currentHpBoost = baseBuildingConfigArmoryBuildingParams.HPBoost;
					currentVisualTier = baseBuildingConfigArmoryBuildingParams.VisualTier;
				}
				if (baseBuildingConfigArmoryBuildingParams.Level == CurrentLevel + 1)
				{
					nextXpBoost = baseBuildingConfigArmoryBuildingParams.XPBoost;
					nextHpBoost = baseBuildingConfigArmoryBuildingParams.HPBoost;
					nextVisualTier = baseBuildingConfigArmoryBuildingParams.VisualTier;
				}
			}
			statsText += string.Format(Localizer.text("BASE_BUILD_XPBONUS"), (int)(currentXpBoost * 100f));
			// Boosts are fractions shown as truncated percentages. For example, 0.25 now and 0.5
			// next show 25% with a gain of +25%.
			gainText = gainText + "<color=#11ff44>+" + (int)((nextXpBoost - currentXpBoost) * 100f) + "%</color>";
			statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_HPBONUS"), (int)(currentHpBoost * 100f));
			gainText = gainText + "\n<color=#11ff44>+" + (int)((nextHpBoost - currentHpBoost) * 100f) + "%</color>";
			// The gain line shows the next tier only when it rises. Otherwise a bare newline keeps
			// the gain lines aligned with the stat lines.
			if (nextVisualTier > currentVisualTier)
			{
				statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_VISUALTIER"), currentVisualTier);
				gainText = gainText + "\n<color=#11ff44>" + string.Format(Localizer.text("BASE_BUILD_TIER"), nextVisualTier) + "</color>";
			}
			else
			{
				statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_VISUALTIER"), currentVisualTier);
				gainText += "\n";
			}
			this.SetUnlockAtLevel(CurrentLevel);
		}
		else if (BuildingCfg.Type == BaseBuildingType.BUILDING_STANDARD_B && BuildingCfg.GrindLevels != null)
		{
			float crystalsPerHour = 0f;
			float crystalsPerHourGain = 0f;
			if (BuildingCfg.GrindLevels.Count > 0)
			{
				if (BuildingCfg.GrindLevelsAsArray.Length > 0 && CurrentLevel <= BuildingCfg.GrindLevelsAsArray.Length)
				{
					// Converts the per-second rate of the 1-based level entry to an hourly rate by
					// multiplying by 3600.
					crystalsPerHour = this.BaseController.GrindAmountPerSecond(BuildingCfg.GrindLevelsAsArray[CurrentLevel - 1].TimeUnit, BuildingCfg.GrindLevelsAsArray[CurrentLevel - 1].TimeUnitsAmount, BuildingCfg.GrindLevelsAsArray[CurrentLevel - 1].AmountPerTime) * 60f * 60f;
				}
				else
				{
					Debug.LogError("Wrong Configuration of GrindLevels...");
				}
				// At the top level there is no next entry, so the gain stays 0 and is not shown.
				if (CurrentLevel < BuildingCfg.GrindLevelsAsArray.Length)
				{
					if (BuildingCfg.GrindLevelsAsArray.Length > 0 && CurrentLevel + 1 <= BuildingCfg.GrindLevelsAsArray.Length)
					{
						// Both hourly rates are truncated before they are subtracted. For example,
						// 150 next and 120 now give +30.
						crystalsPerHourGain = (float)((int)(this.BaseController.GrindAmountPerSecond(BuildingCfg.GrindLevelsAsArray[CurrentLevel].TimeUnit, BuildingCfg.GrindLevelsAsArray[CurrentLevel].TimeUnitsAmount, BuildingCfg.GrindLevelsAsArray[CurrentLevel].AmountPerTime) * 60f * 60f) - (int)crystalsPerHour);
					}
					else
					{
						Debug.LogError("Wrong Configuration of GrindLevels...");
					}
				}
				statsText += string.Format(Localizer.text("BASE_BUILD_CRYSTALS_PER_HOUR"), (int)crystalsPerHour);
				if (crystalsPerHourGain > 0f)
				{
					gainText = string.Concat(new object[]
					{
						gainText,
						"<color=#11ff44>+",
						(int)crystalsPerHourGain,
						"</color>"
					});
				}
			}
		}
		else if (BuildingCfg.Type == BaseBuildingType.BUILDING_STANDARD_C && BuildingCfg.BuildLevels != null)
		{
			float currentCoinDropBonus = 0f;
			float nextCoinDropBonus = 0f;
			foreach (BaseBuildingConfigCoinDropBonusParams baseBuildingConfigCoinDropBonusParams in BaseBuildingConfig.Instance.CoinDropBonusIngameParams)
			{
				if (baseBuildingConfigCoinDropBonusParams.Level == CurrentLevel)
				{
					currentCoinDropBonus = baseBuildingConfigCoinDropBonusParams.CoinDropBonus;
				}
				if (baseBuildingConfigCoinDropBonusParams.Level == CurrentLevel + 1)
				{
					nextCoinDropBonus = baseBuildingConfigCoinDropBonusParams.CoinDropBonus;
				}
			}
			// The coin drop bonus uses the same fraction-to-percent display as the armoury boosts,
			// with a single line.
			statsText += string.Format(Localizer.text("BASE_BUILD_COIN_DROPRATE_BONUS"), (int)(currentCoinDropBonus * 100f));
			gainText = gainText + "<color=#11ff44>+" + (int)((nextCoinDropBonus - currentCoinDropBonus) * 100f) + "%</color>";
		}
		else if (BuildingCfg.Type == BaseBuildingType.BUILDING_STANDARD_E && BuildingCfg.BuildLevels != null)
		{
			// Same layout as the armoury branch, with a damage boost shown instead of an XP boost.
			float currentDamageBoost = 0f;
			float currentHpBoost = 0f;
			int currentVisualTier = 0;
			float nextDamageBoost = 0f;
			float nextHpBoost = 0f;
			int nextVisualTier = 0;
			foreach (BaseBuildingConfigRobotWorkshopParams baseBuildingConfigRobotWorkshopParams in BaseBuildingConfig.Instance.RobotWorkshopIngameParams)
			{
				if (baseBuildingConfigRobotWorkshopParams.Level == CurrentLevel)
				{
					currentDamageBoost = baseBuildingConfigRobotWorkshopParams.DamageBoost;
					currentHpBoost = baseBuildingConfigRobotWorkshopParams.HPBoost;
					currentVisualTier = baseBuildingConfigRobotWorkshopParams.VisualTier;
				}
				if (baseBuildingConfigRobotWorkshopParams.Level == CurrentLevel + 1)
				{
					nextDamageBoost = baseBuildingConfigRobotWorkshopParams.DamageBoost;
					nextHpBoost = baseBuildingConfigRobotWorkshopParams.HPBoost;
					nextVisualTier = baseBuildingConfigRobotWorkshopParams.VisualTier;
				}
			}
			statsText += string.Format(Localizer.text("BASE_BUILD_DMGBONUS"), (int)(currentDamageBoost * 100f));
			gainText = gainText + "<color=#11ff44>+" + (int)((nextDamageBoost - currentDamageBoost) * 100f) + "%</color>";
			statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_HPBONUS"), (int)(currentHpBoost * 100f));
			gainText = gainText + "\n<color=#11ff44>+" + (int)((nextHpBoost - currentHpBoost) * 100f) + "%</color>";
			if (nextVisualTier > currentVisualTier)
			{
				statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_VISUALTIER"), currentVisualTier);
				gainText = gainText + "\n<color=#11ff44>" + string.Format(Localizer.text("BASE_BUILD_TIER"), nextVisualTier) + "</color>";
			}
			else
			{
				statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_VISUALTIER"), currentVisualTier);
				gainText += "\n";
			}
			this.SetUnlockAtLevel(CurrentLevel);
		}
		else if (BuildingCfg.Type == BaseBuildingType.BUILDING_STANDARD_F && BuildingCfg.StorageLevels != null)
		{
			// The current value comes from the controller's maximum crystal storage, not from this
			// config's level entry.
			int maximumStorageCapacity = this.BaseController.GetMaximumStorageCapacity(BuildingResourceType.RESOURCE_CRYSTAL);
			statsText += string.Format(Localizer.text("BASE_BUILD_CRYSTALS_CAPBONUS"), maximumStorageCapacity);
			int nextStorageCapacity = 0;
			if (BuildingCfg.StorageLevels.Count > 0 && CurrentLevel < BuildingCfg.StorageLevelsAsArray.Length)
			{
				if (BuildingCfg.StorageLevelsAsArray.Length > 0 && CurrentLevel + 1 <= BuildingCfg.StorageLevelsAsArray.Length)
				{
					// StorageLevelsAsArray is 0-based, so index CurrentLevel is the next level.
					// The gain shows that level's full capacity, not the difference. For example,
					// a next capacity of 500 shows +500.
					nextStorageCapacity = BuildingCfg.StorageLevelsAsArray[CurrentLevel].GrindStorageCapacity;
				}
				else
				{
					Debug.LogError("Wrong Configuration of Storage Levels...");
				}
			}
			if (nextStorageCapacity > 0)
			{
				gainText = string.Concat(new object[]
				{
					gainText,
					"<color=#11ff44>+",
					nextStorageCapacity,
					"</color>"
				});
			}
		}
		else if (BuildingCfg.Type == BaseBuildingType.BUILDING_DEFENCE_A && BuildingCfg.BuildLevels != null)
		{
			float currentAttack = 0f;
			float nextAttack = 0f;
			float currentMaxHealth = 0f;
			float nextMaxHealth = 0f;
			if (BuildingCfg.HealthLevels.Count > 0)
			{
				if (BuildingCfg.HealthLevelsAsArray.Length > 0 && CurrentLevel <= BuildingCfg.HealthLevelsAsArray.Length)
				{
					currentMaxHealth = BuildingCfg.HealthLevelsAsArray[CurrentLevel - 1].MaxHealth;
				}
				else
				{
					Debug.LogError("Wrong Configuration of Health Levels...");
				}
				// A next value is read only when CurrentLevel + 1 is below 7. Levels 1 to 5 get
				// one, so level 6 shows no gain.
				if (CurrentLevel + 1 < 7)
				{
					if (BuildingCfg.HealthLevelsAsArray.Length > 0 && CurrentLevel + 1 <= BuildingCfg.HealthLevelsAsArray.Length)
					{
						nextMaxHealth = BuildingCfg.HealthLevelsAsArray[CurrentLevel].MaxHealth;
					}
					else
					{
						Debug.LogError("Wrong Configuration of Health Levels...");
					}
				}
				statsText += string.Format(Localizer.text("BASE_BUILD_HP"), (int)currentMaxHealth);
				// A gain is shown only when it is positive, truncated to an integer.
				if (nextMaxHealth - currentMaxHealth > 0f)
				{
					gainText = string.Concat(new object[]
					{
						gainText,
						"<color=#11ff44>+",
						(int)(nextMaxHealth - currentMaxHealth),
						"</color>"
					});
				}
			}
			if (BuildingCfg.AttackLevels.Count > 0)
			{
				if (BuildingCfg.AttackLevelsAsArray.Length > 0 && CurrentLevel <= BuildingCfg.AttackLevelsAsArray.Length)
				{
					currentAttack = BuildingCfg.AttackLevelsAsArray[CurrentLevel - 1].Strength;
				}
				else
				{
					Debug.LogError("Wrong Configuration of Attack Levels...");
				}
				if (CurrentLevel + 1 < 7)
				{
					if (BuildingCfg.AttackLevelsAsArray.Length > 0 && CurrentLevel + 1 <= BuildingCfg.AttackLevelsAsArray.Length)
					{
						nextAttack = BuildingCfg.AttackLevelsAsArray[CurrentLevel].Strength;
					}
					else
					{
						Debug.LogError("Wrong Configuration of Attack Levels...");
					}
				}
				// The attack line always starts on a new line after the health line. The attack
				// gain carries its own leading newline.
				statsText = statsText + "\n" + string.Format(Localizer.text("BASE_BUILD_DMG"), (int)currentAttack);
				if (nextAttack - currentAttack > 0f)
				{
					gainText = string.Concat(new object[]
					{
						gainText,
						"\n<color=#11ff44>+",
						(int)(nextAttack - currentAttack),
						"</color>"
					});
				}
			}
		}
		// Both texts pass through the setters, which upper-case them.
		this.SetUpgradeDescription(statsText);
		this.SetUpgradeToDescription(gainText);
	}

	/// <summary>
	/// Renames only the GameObject of the optional FakeButton. Nothing happens when it is
	/// unassigned.
	/// </summary>
	public void SetFakeButtonName(string NewName)
	{
		if (this.FakeButton != null)
		{
			this.FakeButton.gameObject.name = NewName;
		}
	}
}
