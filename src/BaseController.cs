using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The space base's controller (the scene object named "BaseController"): builds the slots from
/// BaseBuildingConfig, keeps their state in the profile's BaseBuilderData, drives building,
/// production and the drone over time, selection and the tutorial locks, the base UI, and the
/// scheduled attacks (played live or resolved automatically from the menu).
/// </summary>
public class BaseController : MonoBehaviour
{
	[Header("Mode")]
	public BaseControllerMode ControllerMode = BaseControllerMode.MODE_GAME;

	[Header("Scene")]
	public Camera BaseCamera;
	public Camera UiCamera;
	public Camera TutorialHandCamera;
	public GameObject MainCanvas;
	public BaseBuildingPinchToZoomAndSlideToMove BaseBuildingPinchToZoomAndSlideToMove;
	public Transform SlotsRoot;
	public GameObject BuildingCompletedLightEffectPrefab;
	public GameObject BuildingHitMarkerPrefab;
	public Material BaseUpgradePanelBuildingOverrideMaterial;
	public float SlotShineNotActiveDelay = 3.0f;

	[Header("Currencies")]
	public GameObject CurrenciesPanel;
	public Text CoinsAmountText;
	public Text CrystalsAmountText;
	public Text GemsAmountText;
	public Text PlayerLevelText;
	public BaseCurrencyEffectsHandler CrystalsEffectsHandler;
	public BaseCurrencyEffectsHandler GemsEffectsHandler;

	[Header("Panels")]
	public GameObject BuildingsListRoot;
	public Transform BuildingsListContent;
	public GameObject BuildingPanelPrefab;
	public BaseBuildingPanel UpgradePanel;
	public BaseBuildingPopupHandler PopupScreen;
	public GameObject BuildingCompletePopup;
	public Text BuildingCompletePopupText;
	public GameObject GemsShopPanel;
	public Image GemsShopBackground;
	public BaseShpPanelSnapHandler GemsShopSnapHandler;

	[Header("Menu")]
	public Text MenuNotificationCount;
	public GameObject MenuSpaceBaseNotificationHint;
	public Text MenuSpaceBaseNotificationHintText;

	[HideInInspector] public List<BaseSlot> SlotList = new List<BaseSlot>();
	[HideInInspector] public List<BaseBuildingType> AlreadyBuilt = new List<BaseBuildingType>();
	[HideInInspector] public bool ControllerFinishedStart;
	[HideInInspector] public bool AutoResourcePickup;
	[HideInInspector] public bool ProcessOfflineResources;
	[HideInInspector] public bool NextReviveForAdIfAvailable = true;
	[HideInInspector] public int SlotBeingBuiltIndex = -1;
	[HideInInspector] public long DroneActiveStart = -1;
	[HideInInspector] public long DroneActiveEnd = -1;
	[HideInInspector] public long PauseStart = -1;
	[HideInInspector] public long PauseEnd = -1;
	[HideInInspector] public BaseBuildingType TypeToLimitTap = BaseBuildingType.BUILDING_NONE;

	// Called with the id of the newly selected slot (-1: none) whenever the selection changes.
	public Action<int> OnSlotIndexSelectedByPlayerChangedAction;

	private int slotIndexSelectedByPlayer = -1;
	private int previousSlotIndexSelectedByPlayer = -1;
	private bool isTutorialTapLocked;
	private bool isTutorialSwipeLocked;
	private BaseBuildingType tutorialActiveBuilding = BaseBuildingType.BUILDING_NONE;
	private bool timeGatesEnabled = true;
	private bool baseEnabled = true;
	private int uiPanelsShown;
	private float nextTick;

	// Live attack (played in the base scene).
	private bool liveAttackRunning;
	private int enemiesToKill;
	private int enemiesFailedToSpawn;
	private BaseAttackResults pendingAutoResults;

	private BaseBuildingConfig Config
	{
		get { return BaseBuildingConfig.Instance; }
	}

	// Always the current profile's data (the profile can be replaced, e.g. by a synchronised one).
	private BaseBuilderData Data
	{
		get { return GameData.Instance.GetBaseBuilderData(); }
	}

	#region Start and update

	void Start()
	{
		timeGatesEnabled = SWRVE.GetResourceAttribute<bool>("BaseBuilding", "TimeGatesEnabled", true);
		baseEnabled = SWRVE.GetResourceAttribute<bool>("BaseBuilding", "BaseBuildingEnabled", true);
		ProcessOfflineResources = ControllerMode == BaseControllerMode.MODE_MENU;

		DroneActiveStart = Data.DroneActiveStart;
		DroneActiveEnd = Data.DroneActiveEnd;
		CreateSlots();

		foreach (BaseSlot slot in SlotList)
		{
			BaseSlotActivityHandler handler = slot.Handler;
			if (handler != null)
			{
				handler.Id = slot.Id;
				handler.Activate();
				if (slot.BuildingType != BaseBuildingType.BUILDING_NONE)
				{
					handler.MaxHealthRecalculation();
				}
			}
			if (slot.State == BaseSlotState.STATE_BUILDING)
			{
				SlotBeingBuiltIndex = slot.Id;
			}
		}

		if (ControllerMode == BaseControllerMode.MODE_GAME && IsBaseUnderAttack())
		{
			StartLiveAttack();
		}

		SetBaseShaderParams();
		CoinAmountTextUpdate();
		ResourceAmountTextUpdate();
		GemsAmountTextUpdate();
		PlayerLevelTextUpdate();
		UpdateMenuNotification();
		ControllerFinishedStart = true;
	}

	/// <summary>One slot object per configured slot (from the slot prefab of its kind), with the state saved in the profile.</summary>
	private void CreateSlots()
	{
		SlotList.Clear();
		AlreadyBuilt.Clear();
		if (Config == null || Config.SlotsConfiguration == null)
		{
			return;
		}
		for (int i = 0; i < Config.SlotsConfiguration.Length; i++)
		{
			SlotConfig slotConfig = Config.SlotsConfiguration[i];
			BaseSlot slot = new BaseSlot();
			slot.Id = i;
			slot.Type = slotConfig.Type;
			slot.Position = slotConfig.Position;
			slot.BuildingRotation = slotConfig.BuildingRotation;

			BaseBuilderSlotData saved = Data.GetSlot(i);
			if (saved != null)
			{
				slot.LoadFrom(saved);
			}
			slot.MaxLevel = GetMaximumBuildLevel(slot);

			string prefabPath = slot.Type == BaseSlotType.TYPE_DEFENSE ? Config.DefenceSlotPrefabPath : (slot.Type == BaseSlotType.TYPE_DRONE ? Config.DroneSlotPrefabPath : Config.StandardSlotPrefabPath);
			UnityEngine.Object prefab = string.IsNullOrEmpty(prefabPath) ? null : Resources.Load(prefabPath);
			GameObject slotObject = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject();
			slotObject.name = "Slot" + i;
			slotObject.transform.SetParent(SlotsRoot != null ? SlotsRoot : transform);
			slotObject.transform.position = slot.Position + (ControllerMode == BaseControllerMode.MODE_MENU ? Config.BaseInMenuSlotsPositionOffset : Vector3.zero);
			slot.Object = slotObject;

			SlotList.Add(slot);
			if (slot.BuildingType != BaseBuildingType.BUILDING_NONE && !AlreadyBuilt.Contains(slot.BuildingType))
			{
				AlreadyBuilt.Add(slot.BuildingType);
			}
		}
	}

	private int GetMaximumBuildLevel(BaseSlot slot)
	{
		BuildingConfig config = GetBuildingConfig(slot.BuildingType);
		return config != null ? config.MaximumBuildLevel : slot.MaxLevel;
	}

	/// <summary>Once a second every slot moves on: builds finish, the drone's window runs out, production is paid.</summary>
	void Update()
	{
		if (!ControllerFinishedStart || Time.unscaledTime < nextTick)
		{
			return;
		}
		nextTick = Time.unscaledTime + 1f;

		foreach (BaseSlot slot in SlotList)
		{
			BaseSlotActivityHandler handler = ActiveHandler(slot);
			if (handler == null)
			{
				continue;
			}
			handler.BuildingUpdate();
			handler.DroneUpdate();
			if (slot.BuildingType == BaseBuildingType.BUILDING_NONE)
			{
				continue;
			}
			if (ControllerMode == BaseControllerMode.MODE_MENU)
			{
				// Away from the base a cycle is only started, and paid (into the offline resources) once it has ended.
				handler.SimpleGrindingUpdate();
				if (slot.IsGrinding && slot.GrindTimeEnd != -1 && Utils.getSystemTimestamp() >= slot.GrindTimeEnd)
				{
					handler.GrindingUpdate(true);
				}
			}
			else if (ControllerMode == BaseControllerMode.MODE_GAME)
			{
				handler.GrindingUpdate(false);
			}
		}
		if (ControllerMode == BaseControllerMode.MODE_MENU)
		{
			UpdateMenuNotification();
		}
	}

	#endregion

	#region Saving

	/// <summary>Copies every slot, the drone window and the tutorial state into the profile and saves it (not while only looking at a base).</summary>
	public void SaveBaseData()
	{
		if (ControllerMode == BaseControllerMode.MODE_SPECTATOR)
		{
			return;
		}
		foreach (BaseSlot slot in SlotList)
		{
			BaseBuilderSlotData saved = Data.GetSlot(slot.Id);
			if (saved == null)
			{
				saved = new BaseBuilderSlotData();
				Data.Slots.Add(saved);
			}
			slot.SaveTo(saved);
		}
		Data.DroneActiveStart = DroneActiveStart;
		Data.DroneActiveEnd = DroneActiveEnd;
		GameData.Instance.savePlayerData();
	}

	#endregion

	#region Config lookups

	private BuildingConfig GetBuildingConfig(BaseBuildingType type)
	{
		if (Config == null || Config.BuildingsConfiguration == null || type == BaseBuildingType.BUILDING_NONE)
		{
			return null;
		}
		foreach (BuildingConfig config in Config.BuildingsConfiguration)
		{
			if (config.Enabled && config.Type == type)
			{
				return config;
			}
		}
		return null;
	}

	public int TimeUnitToSeconds(TimeUnit unit, int amount)
	{
		switch (unit)
		{
			case TimeUnit.TIMEUNIT_SECOND:
				return amount;
			case TimeUnit.TIMEUNIT_MINUTE:
				return amount * 60;
			case TimeUnit.TIMEUNIT_HOUR:
				return amount * 60 * 60;
			case TimeUnit.TIMEUNIT_DAY:
				return amount * 60 * 60 * 24;
		}
		return amount;
	}

	/// <summary>A production rate per second: amountPerTime every amount units.</summary>
	public float GrindAmountPerSecond(TimeUnit unit, int amount, float amountPerTime)
	{
		int seconds = TimeUnitToSeconds(unit, amount);
		return seconds > 0 ? amountPerTime / seconds : 0f;
	}

	/// <summary>The base's own capacity for the resource plus what the complete storage buildings add at their levels.</summary>
	public int GetMaximumStorageCapacity(BuildingResourceType type)
	{
		int capacity = 0;
		if (Config != null && Config.MaximumResourceCapacity != null)
		{
			foreach (ResourceAmountConfig amount in Config.MaximumResourceCapacity)
			{
				if (amount.Type == type)
				{
					capacity += amount.Amount;
				}
			}
		}
		foreach (BaseSlot slot in SlotList)
		{
			if (slot.State != BaseSlotState.STATE_COMPLETE || slot.Level <= 0 || slot.IsDisabled)
			{
				continue;
			}
			BuildingConfig config = GetBuildingConfig(slot.BuildingType);
			if (config != null && config.StorageLevelsAsArray != null && slot.Level <= config.StorageLevelsAsArray.Length && config.StorageLevelsAsArray[slot.Level - 1] != null)
			{
				capacity += config.StorageLevelsAsArray[slot.Level - 1].GrindStorageCapacity;
			}
		}
		return capacity;
	}

	public string GetBuildingNameFromBuildingType(BaseBuildingType type)
	{
		BuildingConfig config = GetBuildingConfig(type);
		return config != null ? Localizer.text(config.Name) : type.ToString();
	}

	public string GetBuildingNameFromSlotId(int slotId)
	{
		if (slotId < 0 || slotId >= SlotList.Count)
		{
			return string.Empty;
		}
		return GetBuildingNameFromBuildingType(SlotList[slotId].BuildingType);
	}

	/// <summary>The rendered icon of the slot's building: the first-stage icon up to half its levels, the second one above.</summary>
	public Texture GetBuildingIconFromSlotId(int slotId)
	{
		if (slotId < 0 || slotId >= SlotList.Count || BaseBuildingRenderedTextures.Instance == null)
		{
			return null;
		}
		BaseSlot slot = SlotList[slotId];
		foreach (BuildingRenderedTexture icon in BaseBuildingRenderedTextures.Instance.BuildingsIconTextures)
		{
			if (icon.BuildingType == slot.BuildingType)
			{
				bool secondStage = slot.MaxLevel > 0 && slot.Level > slot.MaxLevel / 2 && icon.BuildingIconLevel2 != null;
				return secondStage ? icon.BuildingIconLevel2 : icon.BuildingIconLevel1;
			}
		}
		return null;
	}

	#endregion

	#region Building

	public void RemoveFromAlreadyBuilt(BaseBuildingType type)
	{
		AlreadyBuilt.Remove(type);
	}

	private static BaseSlotActivityHandler ActiveHandler(BaseSlot slot)
	{
		BaseSlotActivityHandler handler = slot.Handler;
		return handler != null && handler.IsActivated ? handler : null;
	}

	private BaseSlot SelectedSlot()
	{
		if (slotIndexSelectedByPlayer < 0 || slotIndexSelectedByPlayer >= SlotList.Count)
		{
			return null;
		}
		return SlotList[slotIndexSelectedByPlayer];
	}

	/// <summary>Seconds to build the level after currentLevel: the nearest configured time at or below that level, an hour when none is; 0 without time gates.</summary>
	private int BuildSeconds(BuildingConfig config, int currentLevel)
	{
		int seconds = 60 * 60;
		BuildingTimeConfig best = null;
		foreach (BuildingTimeConfig time in config.BuildTimes)
		{
			if (time.Level <= currentLevel + 1 && time.Level >= 1 && (best == null || time.Level > best.Level))
			{
				best = time;
			}
		}
		if (best != null)
		{
			seconds = timeGatesEnabled ? TimeUnitToSeconds(best.TimeUnit, best.TimeUnitsAmount) : 0;
		}
		return seconds;
	}

	/// <summary>Starts building on the slot by its activity handler (not at the top level, not already building).</summary>
	private bool StartBuildingOnSlot(BaseSlot slot, BaseBuildingType type)
	{
		BaseSlotActivityHandler handler = ActiveHandler(slot);
		return handler != null && handler.StartBuilding(type);
	}

	/// <summary>Starts building the type on the selected slot; only one building is under construction at a time.</summary>
	public void StartBuilding(BaseBuildingType type)
	{
		BaseSlot slot = SelectedSlot();
		if (slot == null || SlotBeingBuiltIndex != -1)
		{
			return;
		}
		bool firstBuild = slot.Level == 0;
		if (StartBuildingOnSlot(slot, type))
		{
			SlotBeingBuiltIndex = slot.Id;
			if (firstBuild && !AlreadyBuilt.Contains(slot.BuildingType))
			{
				AlreadyBuilt.Add(slot.BuildingType);
			}
			HidePanels();
		}
	}

	/// <summary>Starts upgrading the selected slot's building to its next level (at once when instant).</summary>
	public void UpgradeBuilding(bool instant)
	{
		BaseSlot slot = SelectedSlot();
		if (slot == null || SlotBeingBuiltIndex != -1 || slot.BuildingType == BaseBuildingType.BUILDING_NONE)
		{
			return;
		}
		if (StartBuildingOnSlot(slot, slot.BuildingType))
		{
			SlotBeingBuiltIndex = slot.Id;
			HidePanels();
			if (instant)
			{
				CompleteBuilding(true);
			}
		}
	}

	/// <summary>Gems for finishing a build at once: one per started ten minutes of build time, at least one.</summary>
	private int GetInstantBuildGemsPrice(long secondsLeft)
	{
		return Mathf.Max(1, (int)((secondsLeft + 599) / 600));
	}

	/// <summary>
	/// Finishes at once, for gems, the building under construction, or else upgrades the selected building
	/// with its whole build time paid in gems. Nothing happens without enough gems.
	/// </summary>
	public void InstantUpgradeBuilding()
	{
		if (SlotBeingBuiltIndex >= 0 && SlotBeingBuiltIndex < SlotList.Count && SlotList[SlotBeingBuiltIndex].State == BaseSlotState.STATE_BUILDING)
		{
			BaseSlot building = SlotList[SlotBeingBuiltIndex];
			int price = GetInstantBuildGemsPrice(Math.Max(0, building.BuildTimeEnd - Utils.getSystemTimestamp()));
			if (GameData.Instance.getGems() < price)
			{
				return;
			}
			GameData.Instance.spendGems(price);
			GemsAmountDecreesedFX();
			GemsAmountTextUpdate();
			CompleteBuilding(true);
			return;
		}

		BaseSlot slot = SelectedSlot();
		BuildingConfig config = slot != null ? GetBuildingConfig(slot.BuildingType) : null;
		if (config == null || SlotBeingBuiltIndex != -1)
		{
			return;
		}
		int gems = GetInstantBuildGemsPrice(BuildSeconds(config, slot.Level));
		if (GameData.Instance.getGems() < gems)
		{
			return;
		}
		if (StartBuildingOnSlot(slot, slot.BuildingType))
		{
			GameData.Instance.spendGems(gems);
			GemsAmountDecreesedFX();
			GemsAmountTextUpdate();
			SlotBeingBuiltIndex = slot.Id;
			HidePanels();
			CompleteBuilding(true);
		}
	}

	/// <summary>Completes the building under construction (forced: before its time, e.g. bought with gems).</summary>
	public void CompleteBuilding(bool forced)
	{
		int index = SlotBeingBuiltIndex;
		if (index < 0 || index >= SlotList.Count || SlotList[index].State != BaseSlotState.STATE_BUILDING)
		{
			index = SlotList.FindIndex(x => x.State == BaseSlotState.STATE_BUILDING);
		}
		if (index < 0)
		{
			SlotBeingBuiltIndex = -1;
			return;
		}
		BaseSlotActivityHandler handler = ActiveHandler(SlotList[index]);
		if (handler != null)
		{
			handler.CompleteBuilding(forced);
			handler.MaxHealthRecalculation();
		}
		SlotBeingBuiltIndex = -1;
		UpdateMenuNotification();
	}

	/// <summary>
	/// Puts the building type at the given level (the level shown to the player, whether it comes from a shop item's
	/// world-space level or a tier) on a slot that can take it - where it already stands, else an empty slot of its
	/// kind - complete and without build time. A building already at that level or above is left as it is.
	/// </summary>
	public void AddBuildingAtLevel(BaseBuildingType type, int level, bool isWorldSpaceLevel)
	{
		BuildingConfig config = GetBuildingConfig(type);
		if (config == null)
		{
			return;
		}
		BaseSlot target = SlotList.Find(x => x.BuildingType == type);
		if (target == null)
		{
			target = SlotList.Find(x => x.BuildingType == BaseBuildingType.BUILDING_NONE && x.Type == config.SlotType && x.State != BaseSlotState.STATE_BUILDING);
		}
		if (target == null)
		{
			return;
		}
		int targetLevel = Mathf.Min(level, config.MaximumBuildLevel);
		if (target.Level >= targetLevel)
		{
			return;
		}
		BaseSlotActivityHandler handler = ActiveHandler(target);
		if (handler != null)
		{
			if (target.State == BaseSlotState.STATE_BUILDING)
			{
				handler.CancelBuilding();
			}
			if (handler.CreateBuilding(type, targetLevel))
			{
				handler.MaxHealthRecalculation();
			}
		}
	}

	/// <summary>What is under construction (BUILDING_NONE when nothing is).</summary>
	public BuildingBeingBuilt GetBuildingBeingBuilt()
	{
		BuildingBeingBuilt result = new BuildingBeingBuilt();
		BaseSlot slot = SlotList.Find(x => x.State == BaseSlotState.STATE_BUILDING);
		if (slot == null)
		{
			foreach (BaseBuilderSlotData saved in Data.Slots)
			{
				if (saved.State == BaseSlotState.STATE_BUILDING)
				{
					result.BuildingType = saved.BuildingType;
					result.Level = saved.Level;
					result.TimeLeft = Math.Max(0, saved.BuildTimeEnd - Utils.getSystemTimestamp());
					result.Name = GetBuildingNameFromBuildingType(saved.BuildingType);
					return result;
				}
			}
			return result;
		}
		result.BuildingType = slot.BuildingType;
		result.Level = slot.Level;
		result.TimeLeft = Math.Max(0, slot.BuildTimeEnd - Utils.getSystemTimestamp());
		result.Name = GetBuildingNameFromBuildingType(slot.BuildingType);
		return result;
	}

	#endregion

	#region Production

	/// <summary>Production paid while playing: it goes straight to the player, crystals only up to the storage capacity.</summary>
	public void AddAmountOfResourceToPlayer(BuildingResourceType type, int amount, int slotId)
	{
		if (amount <= 0)
		{
			return;
		}
		if (type == BuildingResourceType.RESOURCE_CRYSTAL)
		{
			int room = GetMaximumStorageCapacity(type) - GameData.Instance.getCrystals();
			int added = Mathf.Min(amount, Mathf.Max(0, room));
			if (added <= 0)
			{
				return;
			}
			GameData.Instance.addCrystals(added, "Base");
			CrystalsAmountIncreasedFX();
			ResourceAmountTextUpdate();
		}
		GameData.Instance.savePlayerData();
	}

	/// <summary>Production paid while away (in the menu): kept in the base, up to the storage capacity, until claimed.</summary>
	public void AddCurrentResourceForProcessing(BuildingResourceType type, int amount, int slotId)
	{
		if (amount <= 0)
		{
			return;
		}
		if (type != BuildingResourceType.RESOURCE_CRYSTAL)
		{
			return;
		}
		Data.GrindedCrystals = Mathf.Min(Data.GrindedCrystals + amount, Mathf.Max(Data.GrindedCrystals, GetMaximumStorageCapacity(type)));
		GameData.Instance.savePlayerData();
	}

	public int GetGrindedOffline(BuildingResourceType type)
	{
		return type == BuildingResourceType.RESOURCE_CRYSTAL ? Data.GrindedCrystals : 0;
	}

	/// <summary>Gives the player the crystals produced while away (at most the storage capacity).</summary>
	public void ClaimCurrentlyGrindedCrystals()
	{
		int amount = Mathf.Min(Data.GrindedCrystals, GetMaximumStorageCapacity(BuildingResourceType.RESOURCE_CRYSTAL));
		Data.GrindedCrystals = 0;
		if (amount > 0)
		{
			GameData.Instance.addCrystals(amount, "Base");
		}
		GameData.Instance.savePlayerData();
		ResourceAmountTextUpdate();
		UpdateMenuNotification();
	}

	#endregion

	#region Selection and tutorial

	public int GetSlotIndexSelectedByPlayer()
	{
		return slotIndexSelectedByPlayer;
	}

	public void SetSlotIndexSelectedByPlayer(int index)
	{
		slotIndexSelectedByPlayer = index;
	}

	public void SetPreviousSlotIndexSelectedByPlayer(int index)
	{
		previousSlotIndexSelectedByPlayer = index;
	}

	public void ResetSlotsSetIsSelected()
	{
		foreach (BaseSlot slot in SlotList)
		{
			BaseSlotActivityHandler handler = slot.Handler;
			if (handler != null && handler.IsActivated)
			{
				handler.ResetSetIsSelected();
			}
		}
	}

	public void DeactivateAllSlots()
	{
		foreach (BaseSlot slot in SlotList)
		{
			BaseSlotActivityHandler handler = slot.Handler;
			if (handler != null && handler.IsActivated)
			{
				handler.DeactivateSelectedBuildingSlot();
			}
		}
		slotIndexSelectedByPlayer = -1;
		HidePanels();
	}

	/// <summary>Tells the listeners (the tutorial) about the new selection and, once the tutorial is over, shows the panel for the selected slot.</summary>
	public void SetActiveSlotHaveChanged()
	{
		if (OnSlotIndexSelectedByPlayerChangedAction != null)
		{
			OnSlotIndexSelectedByPlayerChangedAction(slotIndexSelectedByPlayer);
		}
		if (!GetTutorialSeen())
		{
			return;
		}
		if (slotIndexSelectedByPlayer < 0 || slotIndexSelectedByPlayer >= SlotList.Count)
		{
			HidePanels();
			return;
		}
		BaseSlot slot = SlotList[slotIndexSelectedByPlayer];
		if (slot.BuildingType == BaseBuildingType.BUILDING_NONE)
		{
			ShowBuildingsList();
		}
		else if (slot.State == BaseSlotState.STATE_COMPLETE)
		{
			ShowUpgradePanel(slot);
		}
	}

	public bool GetTutorialSeen()
	{
		return Data.TutorialSeen;
	}

	/// <summary>The tutorial is over: taps and camera moves are free, and attacks count from now on.</summary>
	public void UnlockBase()
	{
		if (!Data.TutorialSeen)
		{
			Data.TutorialSeen = true;
			Data.LastAttackResolvedTime = Utils.getSystemTimestamp();
		}
		isTutorialTapLocked = false;
		isTutorialSwipeLocked = false;
		TypeToLimitTap = BaseBuildingType.BUILDING_NONE;
		tutorialActiveBuilding = BaseBuildingType.BUILDING_NONE;
		SaveBaseData();
	}

	public bool GetTimeGatesEnabled()
	{
		return timeGatesEnabled;
	}

	public bool GetEnabled()
	{
		return baseEnabled;
	}

	public bool GetIsTutorialTapLocked()
	{
		return isTutorialTapLocked || uiPanelsShown > 0;
	}

	public void SetIsTutorialTapLocked(bool bIsLocked)
	{
		isTutorialTapLocked = bIsLocked;
	}

	public bool GetIsTutorialSwipeLocked()
	{
		return isTutorialSwipeLocked;
	}

	public void SetIsTutorialSwipeLocked(bool bIsLocked)
	{
		isTutorialSwipeLocked = bIsLocked;
	}

	public void SetTutorialActiveBuilding(BaseBuildingType type)
	{
		tutorialActiveBuilding = type;
	}

	public BaseBuildingType GetTutorialActiveBuilding()
	{
		return tutorialActiveBuilding;
	}

	/// <summary>A UI panel opened (true) or closed (false); while any is open, slot taps are locked.</summary>
	public void SetOnUiPanelIsShownAction(bool shown)
	{
		uiPanelsShown = Mathf.Max(0, uiPanelsShown + (shown ? 1 : -1));
	}

	public bool IsUiPanelShown()
	{
		return uiPanelsShown > 0;
	}

	public void ClearSLideAction()
	{
		if (BaseBuildingPinchToZoomAndSlideToMove != null)
		{
			BaseBuildingPinchToZoomAndSlideToMove.ClearSlide();
		}
	}

	#endregion

	#region Panels

	private void HidePanels()
	{
		if (BuildingsListRoot != null)
		{
			BuildingsListRoot.SetActive(false);
		}
		if (UpgradePanel != null)
		{
			UpgradePanel.gameObject.SetActive(false);
		}
	}

	/// <summary>Lists the buildings that can stand on the selected slot (one panel each, with its first level's costs and time).</summary>
	public void ShowBuildingsList()
	{
		if (BuildingsListRoot == null)
		{
			return;
		}
		BaseSlotType slotType = slotIndexSelectedByPlayer >= 0 && slotIndexSelectedByPlayer < SlotList.Count ? SlotList[slotIndexSelectedByPlayer].Type : BaseSlotType.TYPE_PRODUCTION;
		if (BuildingsListContent != null && BuildingPanelPrefab != null && Config != null)
		{
			foreach (Transform child in BuildingsListContent)
			{
				Destroy(child.gameObject);
			}
			foreach (BuildingConfig config in Config.BuildingsConfiguration)
			{
				if (!config.Enabled || config.SlotType != slotType || (AlreadyBuilt.Contains(config.Type) && config.SlotType != BaseSlotType.TYPE_DEFENSE))
				{
					continue;
				}
				GameObject panelObject = (GameObject)Instantiate(BuildingPanelPrefab, BuildingsListContent);
				BaseBuildingPanel panel = panelObject.GetComponent<BaseBuildingPanel>();
				if (panel != null)
				{
					FillPanel(panel, config, 0, true);
				}
			}
		}
		if (UpgradePanel != null)
		{
			UpgradePanel.gameObject.SetActive(false);
		}
		BuildingsListRoot.SetActive(true);
	}

	private void ShowUpgradePanel(BaseSlot slot)
	{
		BuildingConfig config = GetBuildingConfig(slot.BuildingType);
		if (UpgradePanel == null || config == null || slot.Level >= config.MaximumBuildLevel)
		{
			return;
		}
		if (BuildingsListRoot != null)
		{
			BuildingsListRoot.SetActive(false);
		}
		FillPanel(UpgradePanel, config, slot.Level, false);
		UpgradePanel.SetUpgradeBuildingInformation(config, slot.Level);
		UpgradePanel.gameObject.SetActive(true);
	}

	/// <summary>Sets the panel's building, name, costs, build time and instant price for building the level after currentLevel.</summary>
	private void FillPanel(BaseBuildingPanel panel, BuildingConfig config, int currentLevel, bool firstBuild)
	{
		panel.SetBuildingType(config.Type);
		panel.SetFirstBuild(firstBuild);
		panel.SetName(Localizer.text(config.Name));
		panel.SetDescription(Localizer.text(config.Description));
		if (currentLevel < config.BuildPricesAsArray.Length && config.BuildPricesAsArray[currentLevel] != null)
		{
			panel.SetCoinsAmount(config.BuildPricesAsArray[currentLevel].CoinAmount);
			panel.SetCrystalsAmount(config.BuildPricesAsArray[currentLevel].CrystalAmount);
		}
		if (currentLevel < config.BuildTimesAsArray.Length && config.BuildTimesAsArray[currentLevel] != null)
		{
			BuildingTimeConfig time = config.BuildTimesAsArray[currentLevel];
			panel.SetBuildTime(time.TimeUnit, time.TimeUnitsAmount);
			panel.SetInstantGemsAmount(GetInstantBuildGemsPrice(TimeUnitToSeconds(time.TimeUnit, time.TimeUnitsAmount)));
		}
		panel.RefreshCoinAndResourceBuildingAvailability();
	}

	public void ShowBuildingCompletePopup(string text)
	{
		if (BuildingCompletePopupText != null)
		{
			BuildingCompletePopupText.text = text;
		}
		if (BuildingCompletePopup != null)
		{
			BuildingCompletePopup.SetActive(true);
		}
	}

	/// <summary>Not enough crystals to build: the popup shows the missing amount and offers the exchange shop.</summary>
	public void ShowNotEnoughResourcesPopup(int missingAmount, BaseBuildingType type)
	{
		ShowNotEnoughResources(missingAmount, type, "BASE_NOT_ENOUGH_RESOURCES_TO_BUILD");
	}

	public void ShowNotEnoughResourcesForUpgradePopup(int missingAmount, BaseBuildingType type)
	{
		ShowNotEnoughResources(missingAmount, type, "BASE_NOT_ENOUGH_RESOURCES_TO_UPGRADE");
	}

	private void ShowNotEnoughResources(int missingAmount, BaseBuildingType type, string textId)
	{
		if (PopupScreen == null)
		{
			ShowGemsShop(1);
			return;
		}
		PopupScreen.ShowPopup(Localizer.text("INFO"), Localizer.text(textId).Replace("{X}", GetBuildingNameFromBuildingType(type)), textId,
			Localizer.text("OK"), Localizer.text("BACK"), string.Empty, string.Empty, false, false, false,
			() => ShowGemsShop(1), null, null);
		PopupScreen.ShowResourcesInTheMiddle(missingAmount);
	}

	/// <summary>Opens the gems shop at the page; base timers stand still while it is open.</summary>
	public void ShowGemsShop(int page)
	{
		if (GemsShopPanel == null)
		{
			return;
		}
		GemsShopPanel.SetActive(true);
		if (GemsShopSnapHandler != null)
		{
			GemsShopSnapHandler.SnapTo(page);
		}
		PauseBase();
	}

	public void SetGemsShopBackgroundFullBlack()
	{
		if (GemsShopBackground != null)
		{
			GemsShopBackground.color = Color.black;
		}
	}

	public void UnPauseGameAfterPurchaseinBase()
	{
		ResumeBase();
		Time.timeScale = 1f;
	}

	private void PauseBase()
	{
		if (PauseStart == -1)
		{
			PauseStart = Utils.getSystemTimestamp();
		}
	}

	/// <summary>Ends a pause: every slot's build and production end times move on by the paused seconds.</summary>
	private void ResumeBase()
	{
		if (PauseStart == -1)
		{
			return;
		}
		PauseEnd = Utils.getSystemTimestamp();
		foreach (BaseSlot slot in SlotList)
		{
			BaseSlotActivityHandler handler = slot.Handler;
			if (handler != null && handler.IsActivated)
			{
				handler.PostPauseUpdate();
			}
		}
		PauseStart = -1;
		PauseEnd = -1;
		SaveBaseData();
	}

	public void RestoreCurrenciesPanel()
	{
		if (CurrenciesPanel != null)
		{
			CurrenciesPanel.SetActive(true);
		}
		CoinAmountTextUpdate();
		ResourceAmountTextUpdate();
		GemsAmountTextUpdate();
		PlayerLevelTextUpdate();
	}

	/// <summary>The player moves again after the results screen.</summary>
	public void UnFreezePlayer()
	{
		Time.timeScale = 1f;
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null)
		{
			PlayerController controller = player.GetComponent<PlayerController>();
			if (controller != null)
			{
				controller.enabled = true;
			}
		}
	}

	#endregion

	#region Texts and effects

	public void CoinAmountTextUpdate()
	{
		if (CoinsAmountText != null)
		{
			CoinsAmountText.text = GameData.Instance.getCoins().ToString();
		}
	}

	public void ResourceAmountTextUpdate()
	{
		if (CrystalsAmountText != null)
		{
			CrystalsAmountText.text = GameData.Instance.getCrystals() + " / " + GetMaximumStorageCapacity(BuildingResourceType.RESOURCE_CRYSTAL);
		}
	}

	public void GemsAmountTextUpdate()
	{
		if (GemsAmountText != null)
		{
			GemsAmountText.text = GameData.Instance.getGems().ToString();
		}
	}

	public void PlayerLevelTextUpdate()
	{
		if (PlayerLevelText != null)
		{
			PlayerLevelText.text = GameData.Instance.getPlayerLevel().ToString();
		}
	}

	public void CrystalsAmountIncreasedFX()
	{
		if (CrystalsEffectsHandler != null)
		{
			CrystalsEffectsHandler.CurrencyAmountIncreased();
		}
	}

	public void CrystalsAmountDecreesedFX()
	{
		if (CrystalsEffectsHandler != null)
		{
			CrystalsEffectsHandler.CurrencyAmountDecreased();
		}
	}

	public void GemsAmountDecreesedFX()
	{
		if (GemsEffectsHandler != null)
		{
			GemsEffectsHandler.CurrencyAmountDecreased();
		}
	}

	/// <summary>The slots' shine starts after the not-active delay.</summary>
	public void SetBaseShaderParams()
	{
		foreach (BaseSlot slot in SlotList)
		{
			if (slot.Object == null)
			{
				continue;
			}
			MeshRenderer meshRenderer = slot.Object.GetComponent<MeshRenderer>();
			if (meshRenderer != null && meshRenderer.material != null)
			{
				meshRenderer.material.SetFloat("_Duration2", SlotShineNotActiveDelay);
			}
		}
	}

	/// <summary>Turns the defence buildings' shooting on or off (off while the player is down).</summary>
	public void SetBuildingsHandlersActive(bool active)
	{
		foreach (BaseSlot slot in SlotList)
		{
			if (slot.Object == null || slot.State != BaseSlotState.STATE_COMPLETE)
			{
				continue;
			}
			foreach (TurretShootingHandler shooting in slot.Object.GetComponentsInChildren<TurretShootingHandler>())
			{
				shooting.enabled = active;
			}
			foreach (TurretAI turret in slot.Object.GetComponentsInChildren<TurretAI>())
			{
				turret.enabled = active;
			}
		}
	}

	/// <summary>Marks the hit building with the hit marker effect.</summary>
	public void BuildingGotHitMarker(int slotId)
	{
		if (BuildingHitMarkerPrefab == null || slotId < 0 || slotId >= SlotList.Count || SlotList[slotId].Object == null)
		{
			return;
		}
		GameObject marker = (GameObject)Instantiate(BuildingHitMarkerPrefab, SlotList[slotId].Object.transform);
		marker.transform.localPosition = Vector3.zero;
		Destroy(marker, 1f);
	}

	#endregion

	#region Menu notifications

	/// <summary>Counts what waits for the player in the base (a finished building, produced crystals, attacks to resolve) and shows the count.</summary>
	public void UpdateMenuNotification()
	{
		if (MenuNotificationCount == null)
		{
			return;
		}
		int count = 0;
		if (Data.BuildingCompletedSlotIdForNotification >= 0)
		{
			count++;
		}
		if (Data.GrindedCrystals > 0)
		{
			count++;
		}
		count += GetOutstandingAttackResultsCount();
		if (IsBaseUnderAttack())
		{
			count++;
		}
		MenuNotificationCount.text = count.ToString();
		MenuNotificationCount.transform.parent.gameObject.SetActive(count > 0 && baseEnabled);
	}

	public void SetMenuNotificationHint(string text, bool show)
	{
		if (MenuSpaceBaseNotificationHintText != null)
		{
			MenuSpaceBaseNotificationHintText.text = text;
		}
		if (MenuSpaceBaseNotificationHint != null)
		{
			MenuSpaceBaseNotificationHint.SetActive(show);
		}
	}

	#endregion

	#region Attacks

	private long AttackGapSeconds
	{
		get { return Config != null ? Config.MinimumAttackGapTimeValue > 0 ? TimeUnitToSeconds(Config.MinimumAttackGapTimeUnit, Config.MinimumAttackGapTimeValue) : 0 : 0; }
	}

	/// <summary>The scheduled attack windows that start from the first second to the last (the attack hours of every day between, UTC).</summary>
	private List<BaseAttack> AttackWindows(long from, long to)
	{
		List<BaseAttack> windows = new List<BaseAttack>();
		if (Config == null || Config.AttackHours == null || Config.AttackHours.Length == 0)
		{
			return windows;
		}
		long length = TimeUnitToSeconds(Config.AttackTimeUnit, Config.AttackTimeLength);
		long day = Utils.SECONDS_A_DAY;
		long firstDay = (from / day) * day - day;
		for (long dayStart = firstDay; dayStart <= to; dayStart += day)
		{
			for (int i = 0; i < Config.AttackHours.Length; i++)
			{
				string[] parts = Config.AttackHours[i].Split(':');
				int hours, minutes;
				if (parts.Length != 2 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out hours) || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes))
				{
					continue;
				}
				long start = dayStart + hours * 3600L + minutes * 60L;
				if (start >= from && start <= to)
				{
					windows.Add(new BaseAttack { Start = start, End = start + length, HourIndex = i });
				}
			}
		}
		windows.Sort((a, b) => a.Start.CompareTo(b.Start));
		return windows;
	}

	// Attacks start counting once the tutorial is over, a minimum gap after the last resolved one.
	private long FirstCountedAttackStart
	{
		get { return Data.LastAttackResolvedTime + AttackGapSeconds + 1; }
	}

	private BaseAttack CurrentAttack()
	{
		if (!Data.TutorialSeen)
		{
			return null;
		}
		long now = Utils.getSystemTimestamp();
		foreach (BaseAttack attack in AttackWindows(Math.Max(FirstCountedAttackStart, now - Utils.SECONDS_A_DAY), now))
		{
			if (now >= attack.Start && now < attack.End)
			{
				return attack;
			}
		}
		return null;
	}

	public bool IsBaseUnderAttack()
	{
		return liveAttackRunning || CurrentAttack() != null;
	}

	/// <summary>The next attack to come (null when none is scheduled).</summary>
	public BaseAttack GetBaseAttack()
	{
		if (!Data.TutorialSeen)
		{
			return null;
		}
		long now = Utils.getSystemTimestamp();
		foreach (BaseAttack attack in AttackWindows(Math.Max(FirstCountedAttackStart, now + 1), now + 2 * Utils.SECONDS_A_DAY))
		{
			return attack;
		}
		return null;
	}

	/// <summary>Attacks that ended while nobody defended them and still wait for their result (those of the last week).</summary>
	public int GetOutstandingAttackResultsCount()
	{
		if (!Data.TutorialSeen)
		{
			return 0;
		}
		long now = Utils.getSystemTimestamp();
		int count = 0;
		foreach (BaseAttack attack in AttackWindows(Math.Max(FirstCountedAttackStart, now - 7 * Utils.SECONDS_A_DAY), now))
		{
			if (attack.End <= now)
			{
				count++;
			}
		}
		return count;
	}

	private float StrengthAt(BaseAttackAndDefenceParam[] table, int level)
	{
		float strength = 0f;
		int bestLevel = int.MinValue;
		if (table == null)
		{
			return strength;
		}
		foreach (BaseAttackAndDefenceParam param in table)
		{
			if (param.Level <= level && param.Level > bestLevel)
			{
				bestLevel = param.Level;
				strength = param.Strength;
			}
		}
		return strength;
	}

	private BaseAttackReward RewardAt(int playerLevel)
	{
		BaseAttackReward reward = new BaseAttackReward();
		int bestLevel = int.MinValue;
		if (Config == null || Config.RewardsTable == null)
		{
			return reward;
		}
		foreach (BaseAttackRewardTableElement element in Config.RewardsTable)
		{
			if (element.PlayerLevel <= playerLevel && element.PlayerLevel > bestLevel)
			{
				bestLevel = element.PlayerLevel;
				reward.SC = element.SC;
				reward.Resource = element.Resource;
			}
		}
		return reward;
	}

	/// <summary>
	/// Resolves attacks without playing them. Each is won with the chance defence / (defence + attack): the
	/// defence is the strength of the complete, working defence buildings at their levels, the attack the
	/// attackers' strength at the player's level. A win earns the reward of the player's level; a loss damages a
	/// building. Applied by FinishAttackFromMenu.
	/// </summary>
	public BaseAttackResults GenerateAutoAttackResults(int count)
	{
		BaseAttackResults results = new BaseAttackResults();
		int playerLevel = GameData.Instance.getPlayerLevel();
		float attack = Config != null ? StrengthAt(Config.AttackParamsTable, playerLevel) : 0f;
		float defence = 0f;
		List<int> damageable = new List<int>();
		foreach (BaseSlot slot in SlotList)
		{
			if (slot.State != BaseSlotState.STATE_COMPLETE || slot.BuildingType == BaseBuildingType.BUILDING_NONE)
			{
				continue;
			}
			if (slot.Type == BaseSlotType.TYPE_DEFENSE && !slot.IsDisabled && Config != null)
			{
				defence += StrengthAt(Config.DefenceParamsTable, slot.Level);
			}
			if (slot.Type != BaseSlotType.TYPE_DRONE)
			{
				damageable.Add(slot.Id);
			}
		}
		float winChance = attack + defence > 0f ? defence / (attack + defence) : 0.5f;
		BaseAttackReward reward = RewardAt(playerLevel);
		for (int i = 0; i < count; i++)
		{
			if (UnityEngine.Random.value < winChance)
			{
				results.Won++;
				results.TotalSC += reward.SC;
				results.TotalResource += reward.Resource;
			}
			else
			{
				results.Lost++;
				List<int> candidates = damageable.FindAll(id => !results.DamagedSlots.Contains(id));
				if (candidates.Count > 0)
				{
					results.DamagedSlots.Add(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
				}
			}
		}
		pendingAutoResults = results;
		return results;
	}

	/// <summary>Applies the results generated last: rewards to the player, half of its health off each damaged building; the attacks are resolved.</summary>
	public void FinishAttackFromMenu()
	{
		BaseAttackResults results = pendingAutoResults;
		pendingAutoResults = null;
		if (results != null)
		{
			if (results.TotalSC > 0)
			{
				GameData.Instance.addCoins(results.TotalSC, "Base", true);
			}
			if (results.TotalResource > 0)
			{
				GameData.Instance.addCrystals(results.TotalResource, "Base");
			}
			foreach (int slotId in results.DamagedSlots)
			{
				DamageSlot(SlotList[slotId]);
			}
		}
		Data.LastAttackResolvedTime = Utils.getSystemTimestamp();
		SaveBaseData();
		CoinAmountTextUpdate();
		ResourceAmountTextUpdate();
		UpdateMenuNotification();
	}

	private void DamageSlot(BaseSlot slot)
	{
		BaseSlotActivityHandler handler = ActiveHandler(slot);
		if (handler != null)
		{
			handler.ApplyDamage(slot.MaxHealth * 0.5f);
		}
	}

	/// <summary>The attack running now is played in the base: its size comes from the attack hour's override or the config's curve.</summary>
	private void StartLiveAttack()
	{
		BaseAttack attack = CurrentAttack();
		int playerLevel = GameData.Instance.getPlayerLevel();
		enemiesToKill = Config != null && Config.enemiesLimitCurve != null ? Mathf.RoundToInt(Config.enemiesLimitCurve.Evaluate(playerLevel)) : 0;
		if (attack != null && Config.AttackConfigOverride != null && Config.AttackConfigOverride.Length == Config.AttackHours.Length && Config.AttackConfigOverride[attack.HourIndex] != null)
		{
			enemiesToKill = Config.AttackConfigOverride[attack.HourIndex].EnemiesLimit;
		}
		enemiesFailedToSpawn = 0;
		GameData.Instance.resetSessionKillCount();
		liveAttackRunning = true;

		BaseBuildingEnemySpawner spawner = FindObjectOfType<BaseBuildingEnemySpawner>();
		if (spawner != null && Config != null)
		{
			spawner.enemiesLimitCurve = Config.enemiesLimitCurve;
			spawner.smallEnemiesPerWaveCurve = Config.smallEnemiesPerWaveCurve;
			spawner.largeEnemiesPerWaveCurve = Config.largeEnemiesPerWaveCurve;
			spawner.smallEnemiesPerGroupCurve = Config.smallEnemiesPerGroupCurve;
			spawner.waveIntervalCurve = Config.waveIntervalCurve;
			spawner.setActive(true);
		}
	}

	public void AddCapsuleEnemiesFailedToSpawn(int count)
	{
		enemiesFailedToSpawn += count;
	}

	public int GetNumberOfEnemiesLeftToKill()
	{
		if (!liveAttackRunning)
		{
			return 0;
		}
		return Mathf.Max(0, enemiesToKill - GameData.Instance.getSessionKillCount() - enemiesFailedToSpawn);
	}

	/// <summary>The reward for defending the base in person (the table's reward times the active defence multiplier).</summary>
	public BaseAttackReward GetLiveAttackReward()
	{
		BaseAttackReward reward = RewardAt(GameData.Instance.getPlayerLevel());
		float multiplier = Config != null ? Config.ActiveDefenceRewardMultiplier : 1f;
		reward.SC = Mathf.RoundToInt(reward.SC * multiplier);
		reward.Resource = Mathf.RoundToInt(reward.Resource * multiplier);
		return reward;
	}

	/// <summary>The live attack is over (defended, or given up): it and any earlier ones count as resolved.</summary>
	public void FinishAttack()
	{
		liveAttackRunning = false;
		Data.LastAttackResolvedTime = Utils.getSystemTimestamp();
		SaveBaseData();
	}

	/// <summary>The player gave up the defence: the attack is lost and the base scene starts again.</summary>
	public void RestartBaseWhilePlayingAttack()
	{
		FinishAttack();
		Time.timeScale = 1f;
		if (TransitionManager.Instance != null)
		{
			TransitionManager.Instance.transitionTo("BaseBuilding");
		}
	}

	#endregion
}
