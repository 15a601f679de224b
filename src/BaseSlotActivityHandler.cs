/*
 * Drives one base-building slot: it picks the slot's building configuration, spawns and configures
 * the building model for the slot's state and mode, and runs the timed parts of the slot's life
 * (construction countdown, cancel refunds, completion, drone activity window, damage and disabled
 * state, resource grinding cycles). Every method reads and writes the shared slot record at
 * BaseController.SlotList[Id], so Activate must run first to look up BaseController and load the
 * configuration. State changes such as StartBuilding, CompleteBuilding, CancelBuilding and
 * ApplyDamage update the slot record, rebuild the model through SetBuildingPrefab and persist with
 * BaseController.SaveBaseData. Update is empty, so BuildingUpdate, DroneUpdate, GrindingUpdate and
 * the health updates run only when called from outside.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BaseSlotActivityHandler : MonoBehaviour
{
	/// <summary>
	/// Material the slot's MeshRenderer has when Activate runs; nothing in this class assigns it to
	/// the renderer afterwards.
	/// </summary>
	Material InactiveMaterial;
	public Material ActiveMaterial;
	BaseController BaseController;
	
	public GameObject TimeLeftGroup;
	public Image TimeFillImage;
	public Text TimeText;

	// small build icon override
	public GameObject SmallBuildIcon;

	/// <summary>
	/// Index of this slot in BaseController.SlotList; every method reads the slot record through
	/// it, so it must be set before Activate.
	/// </summary>
	[HideInInspector] public int Id = 0;

	/// <summary>
	/// These two flags remember whether the disabled FX and the disabled animation are currently
	/// applied, so the update methods act only when the slot's IsDisabled value changes.
	/// </summary>
	bool DisabledFxAddonApplied = false;
	bool DisabledAnimApplied = false;

	[HideInInspector] bool IsSelected = false;

	/// <summary>
	/// Configuration picked by ReadBuildingConfiguration; it supplies prefab paths, prices, build
	/// times, health, attack and grind levels for every other method.
	/// </summary>
	BuildingConfig BuildingCfg;
	/// <summary>
	/// Material on the spawned building's skinned mesh, captured before the in-progress material
	/// can replace it.
	/// </summary>
	Material CurrenltyBuildStandardMaterial;

	/// <summary>
	/// Distance limit used by ProximityCheck; a player exactly this far away still counts as in
	/// range.
	/// </summary>
	public float ProximityValue = 1.0f;

	/// <summary>
	/// -100 means "not looked up yet"; the Find*CfgLevel methods return -1 for "no configured
	/// level", so the two values must stay distinct. Completion, cancel and reset set these back to
	/// -100 to force a fresh lookup.
	/// </summary>
	private int CurrentCfgGrindLevelFound = -100;
	private int CurrentCfgHealthLevelFound = -100;

	/// <summary>
	/// Completion timestamp used to split grind output between the old and new production level; -1
	/// means no split is pending.
	/// </summary>
	private long BuildJustHaveCompletedAtTime = -1;

	/// <summary>
	/// Turns the serialized building collider on when the component starts, so taps on the slot can
	/// be detected.
	/// </summary>
	void Start() {
        if(buildingCollider != null) {
			buildingCollider.enabled = true;
        }
    }

	bool isActivated=false;
	public bool IsActivated {
		get
		{
			return isActivated;
		}
	}

	/// <summary>
	/// Must run before any other public method: it resolves BaseController by scene object name,
	/// and the configuration has to be read before SetBuildingPrefab, which takes prefab paths from
	/// BuildingCfg.
	/// </summary>
	public void Activate() {
		BaseController = GameObject.Find("BaseController").GetComponent<BaseController>();

		// Reading .material gives this renderer its own material instance, so later shader float
		// changes on it affect only this slot.
		InactiveMaterial = GetComponent<MeshRenderer> ().material;

		ReadBuildingConfiguration ();

		isActivated = true;
        SetBuildingPrefab (Id);
		Refresh ();
    }

	/// <summary>
	/// Rebuilds the model from the slot's current record without changing any state.
	/// </summary>
	public void ResetBuildingPrefab() {
		SetBuildingPrefab (Id);
	}

	/// <summary>
	/// Clears the drone activity window for drone slots, drops the cached config levels and deletes
	/// the building model only (DeleteOnly), then reloads the configuration for the slot's new
	/// data.
	/// </summary>
	public void Reset() {
		if (BaseController.SlotList[Id].Type == BaseSlotType.TYPE_DRONE) {
			BaseController.DroneActiveStart = -1;
			BaseController.DroneActiveEnd = -1;
		}

		CurrentCfgGrindLevelFound = -100;
		CurrentCfgHealthLevelFound = -100;
		
		SetBuildingPrefab (Id, true);

		ReadBuildingConfiguration ();
		Refresh (); // refresh to update the information
	}

	/// <summary>
	/// Drives the "state" integer on each child tagged BaseBuilding: 3 while the slot is disabled,
	/// otherwise the value for the slot's state. The flag makes it act only on a change, so calling
	/// it every time health changes costs nothing when the state is the same.
	/// </summary>
	public void DisabledAnimStateUpdate()
	{
		BaseSlot slot = BaseController.SlotList [Id];

		if (!slot.IsDisabled) {
			if (DisabledAnimApplied) {


				// Same mapping SetBuildingPrefab uses: building 1, complete 2, and empty, canceled
				// or destroyed 0.
				Int32 ComputedState = 0;
				switch (slot.State) {
				case BaseSlotState.STATE_EMPTY:
					ComputedState = 0;
					break;
				case BaseSlotState.STATE_BUILDING:
					ComputedState = 1;
					break;
				case BaseSlotState.STATE_CANCELED:
					ComputedState = 0;
					break;
				case BaseSlotState.STATE_COMPLETE:
					ComputedState = 2;
					break;
				case BaseSlotState.STATE_DESTROYED:
					ComputedState = 0;
					break;
				}

				// Only the direct children of the slot object are searched, which is where
				// SetBuildingPrefab places the building.
				foreach (Transform child in slot.Object.transform)
					if (child.gameObject.tag.Equals ("BaseBuilding")) {
						child.gameObject.GetComponent<Animator> ().SetInteger ("state", ComputedState);
					}
				
				DisabledAnimApplied = false;
			}
		} else { 
			if (!DisabledAnimApplied) {
				foreach (Transform child in slot.Object.transform)
					if (child.gameObject.tag.Equals ("BaseBuilding")) {
						child.gameObject.GetComponent<Animator> ().SetInteger ("state", 3);
					}

				DisabledAnimApplied = true;
			}
		}
	}

	/// <summary>
	/// Adds or removes the disabled-building effect when the slot's IsDisabled value changes. While
	/// disabled, the health bar is hidden; when the slot is enabled again, the death callback is
	/// added back and the bar is shown again.
	/// </summary>
	public void DisabledFxAddonStateUpdate()
	{
		// A configured path of three characters or fewer is treated as no effect, and the method
		// does nothing.
		if (BaseBuildingConfig.Instance.DisabledBuildingFXAddOnPrefabPath.Length>3) {
			BaseSlot slot = BaseController.SlotList [Id];

			if (!slot.IsDisabled) {
				if (DisabledFxAddonApplied) {
					// remove the FX disabled child
					DisabledFxAddonApplied = false;

					// Removal looks for any child of the parent transform whose name contains
					// "buildingDisabled"; Destroy takes effect at the end of the frame.
					foreach (Transform child in transform.parent) 
						if (child.gameObject.name.Contains("buildingDisabled"))
							Destroy (child.gameObject);

					// The bar is shown again only if it is hidden at this point, so the death
					// callback is added once for each time the slot goes from disabled back to
					// enabled.
					HealthHandler healthHandler = slot.Object.gameObject.GetComponentInChildren<HealthHandler> ();

					if (healthHandler && healthHandler.healthBarRoot && !healthHandler.healthBarRoot.activeSelf)
					{
						healthHandler.addOnDeathCallback (BuildingOnDeath);
						healthHandler.healthBarRoot.SetActive(true);
					}
				}
			} else { // slot disabled.. the slot is the 'bottom'
				if (!DisabledFxAddonApplied) {
					// The flag is set before the prefab is loaded, so a later call does not try to
					// add the effect again even if Instantiate fails.
					DisabledFxAddonApplied = true;

					// add the fx to the parent of the slot
					GameObject ComputedFXChild = (GameObject)Instantiate (Resources.Load (BaseBuildingConfig.Instance.DisabledBuildingFXAddOnPrefabPath));
					ComputedFXChild.transform.SetParent (slot.Object.transform);
					ComputedFXChild.transform.localPosition = BaseBuildingConfig.Instance.DisabledBuildingFXAddOnPrefabPosition;

					HealthHandler healthHandler = slot.Object.gameObject.GetComponentInChildren<HealthHandler>();

					if (healthHandler && healthHandler.healthBarRoot && healthHandler.healthBarRoot.activeSelf)
					{
						healthHandler.healthBarRoot.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks up BuildingCfg in two steps. First it takes the first enabled entry whose Type equals
	/// the slot's BuildingType. Otherwise, and only for a level 0 slot, it takes the first entry
	/// for the slot's SlotType, also matching TargetBuildingType when one is given; this second
	/// step does not check Enabled. When neither step matches, BuildingCfg keeps its previous
	/// value.
	/// </summary>
	private void ReadBuildingConfiguration(BaseBuildingType TargetBuildingType = BaseBuildingType.BUILDING_NONE) {
		BaseSlot slot = BaseController.SlotList[Id];
		bool FoundAndOK = false;
		foreach (BuildingConfig OneConfigData in BaseBuildingConfig.Instance.BuildingsConfiguration) {
			if (!OneConfigData.Enabled)
				continue;

			if (slot.BuildingType == OneConfigData.Type) {
				BuildingCfg = OneConfigData;
				FoundAndOK = true;
				break;
			}
		}

		if (!FoundAndOK) {
			if (TargetBuildingType == BaseBuildingType.BUILDING_NONE) {
				foreach (BuildingConfig OneConfigData in BaseBuildingConfig.Instance.BuildingsConfiguration) {
					if (slot.Level == 0 && slot.Type == OneConfigData.SlotType) {
						BuildingCfg = OneConfigData;
						break;
					}
				}
			} else {
				foreach (BuildingConfig OneConfigData in BaseBuildingConfig.Instance.BuildingsConfiguration) {
					if (slot.Level == 0 && slot.Type == OneConfigData.SlotType && TargetBuildingType == OneConfigData.Type) {
						BuildingCfg = OneConfigData;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Updates the countdown text and fill image of a slot under construction; in any other state
	/// it does nothing.
	/// </summary>
	public void Refresh() {
		BaseSlot slot = BaseController.SlotList[Id];

		const long NOW = -1L;
		long systemTimestampAtTime = NOW;

		if (slot.State == BaseSlotState.STATE_BUILDING) {
			// NOW is -1, so this check always passes and the current system timestamp is used.
			if(systemTimestampAtTime<0)
				systemTimestampAtTime = Utils.getSystemTimestamp();

			long SecondsLeft = slot.BuildTimeEnd - systemTimestampAtTime;
			// While a pause is running, the time since PauseStart is added back, so the remaining
			// time stays fixed at BuildTimeEnd minus PauseStart until PostPauseUpdate moves the
			// end.
			if(BaseController.PauseStart!=-1)
				SecondsLeft += systemTimestampAtTime - BaseController.PauseStart;



			// Fraction of the build time still left, e.g. start 1000, end 1600, now 1300 gives 300
			// / 600 = 0.5, and the image below shows 1 - 0.5 = 0.5 filled.
			float TimeFill = SecondsLeft*1.0f / (slot.BuildTimeEnd - slot.BuildTimeStart);

			// setup build info
			TimeSpan TimeLeft = TimeSpan.FromSeconds(SecondsLeft);
			string str = string.Empty;
			// Less than one hour shows as MM:SS (3599 s is 59:59), one hour or more uses the DHMS
			// formatter, and an overdue build shows 00:00 rather than a negative time.
			if(SecondsLeft>0 && SecondsLeft<3600)
				str = string.Format (Localizer.text("BASE_BUILDING_TIME_LEFT"), string.Format("{0:D2}:{1:D2}", TimeLeft.Minutes, TimeLeft.Seconds));
			else if (SecondsLeft >= 3600)
				str = string.Format (Localizer.text("BASE_BUILDING_TIME_LEFT"), Utils.timeInSecondsToDHMS(SecondsLeft,4, true));
			else if (SecondsLeft <= 0)
				str = string.Format (Localizer.text("BASE_BUILDING_TIME_LEFT"), string.Format("{0:D2}:{1:D2}", 0, 0));	 // Fix for SPC-2315 - Countdown timer is showing a negative value when completing the building
			TimeText.text = str;
			TimeFillImage.fillAmount = (1.0f-TimeFill);
		}
		systemTimestampAtTime = NOW; // as now is not possible
	}

	// will return -1 if the building is not in the state : building...
	public long GetBuildSecondsRemaining()
	{
		BaseSlot slot = BaseController.SlotList[Id];
		if (slot.State == BaseSlotState.STATE_BUILDING) {
			// Unlike Refresh, this does not account for a running pause, and it goes negative once
			// the end time has passed.
			return slot.BuildTimeEnd - Utils.getSystemTimestamp ();
		}
		return -1;
	}

	/// <summary>
	/// Undoes a construction or upgrade in progress: the slot goes back to its previous state and
	/// part of the level's price is refunded, in proportion to the build time still left.
	/// </summary>
	public void CancelBuilding() {
		BaseSlot slot = BaseController.SlotList[Id];

		// Reloaded here because the refund below reads prices from BuildingCfg.
		ReadBuildingConfiguration ();

		// check how long the building was built, if not longer than 10 second, cancel for free
		long LocalTime = Utils.getSystemTimestamp ();
		// The first 10 seconds keep TimeFill at 1.0, which means a full refund of the price.
		long BuildTimeDelta = LocalTime - slot.BuildTimeStart;

		float TimeFill = 1.0f;
		// Example: start 0, end 1000, cancel at 250 gives 750 / 1000 = 0.75, so a 100 coin price
		// refunds 75 coins.
		if (BuildTimeDelta > 10) {
			long SecondsLeft = slot.BuildTimeEnd - LocalTime;
			TimeFill = SecondsLeft * 1.0f / (slot.BuildTimeEnd - slot.BuildTimeStart);
		}

		// LastState was stored when construction started. If that state was empty, this was a new
		// building, so its type is also taken off the already-built list.
		slot.State = slot.LastState;

		if (slot.State == BaseSlotState.STATE_EMPTY) {
			BaseController.RemoveFromAlreadyBuilt (slot.BuildingType);
			slot.BuildingType = BaseBuildingType.BUILDING_NONE;
		}

		// slot.Level has not been incremented yet at this point, so it indexes the price of the
		// level being built; the Level + 1 check keeps that index inside the array.
		if (BuildingCfg.BuildPricesAsArray.Length > 0 && slot.Level + 1 <= BuildingCfg.BuildPricesAsArray.Length) {
			if (BuildingCfg.BuildPricesAsArray [slot.Level].CoinAmount > 0) {
				// The cast truncates, so a refund that works out below 1 adds nothing.
				int amountFound = (int)(BuildingCfg.BuildPricesAsArray [slot.Level].CoinAmount*TimeFill);
				if (amountFound > 0) {
					GameData.Instance.addCoins (amountFound, "Base", true);
					BaseController.CoinAmountTextUpdate();
				}
			}

			if (BuildingCfg.BuildPricesAsArray [slot.Level].CrystalAmount > 0) {
				int amountFound = (int)(BuildingCfg.BuildPricesAsArray [slot.Level].CrystalAmount*TimeFill);
				if (amountFound > 0) {
					GameData.Instance.addCrystals (amountFound, "Base");
					BaseController.ResourceAmountTextUpdate();
				}
			}
		} else {
			Debug.LogError("Wrong Configuration of BuildPrices...");
		}

		// update CurrentCfgHealthLevelFound
		CurrentCfgHealthLevelFound = -100;

		// The model is rebuilt after the state is restored, so it matches the state the slot went
		// back to.
		SetBuildingPrefab (Id);

		// Clearing the controller's index and BuildTimeEnd before Refresh and the save means no
		// slot is recorded as under construction any more.
		BaseController.SlotBeingBuiltIndex = -1;

		slot.BuildTimeEnd = -1;
		Refresh ();

		BaseController.SaveBaseData ();

		// Reports the cancel, then sends the user attributes.
		SWRVE.SendEvent ("menu.baseCancel");
		SWRVE.SendUserAttributes ();
	}

	/// <summary>
	/// Finishes the construction of this slot. Forced means it is finished early at the current
	/// time, and the scheduled completion notification is then cancelled; otherwise the planned end
	/// time is recorded. Then the level goes up by one, trophies, the popup, the drone window, the
	/// model and the configuration are updated, and the data is saved.
	/// </summary>
	public void CompleteBuilding(bool Forced = false) {
		long localTimestamp = Utils.getSystemTimestamp ();
		BaseSlot slot = BaseController.SlotList[Id];
		slot.State = BaseSlotState.STATE_COMPLETE;
		BaseController.SlotBeingBuiltIndex = -1;

		// The completion time stored here lets GrindingUpdate split production between the old and
		// the new level.
		if (Forced) {
			BuildJustHaveCompletedAtTime = localTimestamp;
			slot.LastBuildTimeEnd = BuildJustHaveCompletedAtTime;

			PushNotificationsManager.Instance.CancelNotification(LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE);
		} else {
			BuildJustHaveCompletedAtTime = slot.BuildTimeEnd;
			slot.LastBuildTimeEnd = slot.BuildTimeEnd;
		}

		// Checked before the increment, so a first construction (level 0 to 1) clears the
		// completion time and gets no production split.
		if (slot.Level == 0) {
			BuildJustHaveCompletedAtTime = -1;
			slot.LastBuildTimeEnd = -1;
		}

		slot.BuildTimeEnd = -1;

		// slot.Level now counts completed levels, which is why SetBuildingPrefab uses Level - 1 as
		// its prefab index for complete slots.
		slot.Level++;
		slot.CurrentHealth = -1.0f;

		// Integer division rounds down to a multiple of 3: level 4 gives 3, level 7 gives 6.
		int CurrentUpgradeLevel = (slot.Level / 3)*3;	// we do a trophy for levels 0,3,6,9..	// 0,0,0,3,3,3,6,6,6,9.
		List<Trophy> trophies = GameData.Instance.getTrophies().UpgradeBaseBuildingsTrophies;
		int amount = 1;
		Dictionary<string, string> keyValuePairs = new Dictionary<string, string> { { "LEVEL", CurrentUpgradeLevel.ToString() } };
		TrophiesManager.AddListTrophyProgress(trophies, amount, keyValuePairs);

		// The light effect is created as a child of the slot and flattened to a 5 x 0.1 x 5 scale.
		if (BaseController.ControllerMode == BaseControllerMode.MODE_GAME) {
			GameObject lightEffect = GameObject.Instantiate (BaseController.BuildingCompletedLightEffectPrefab, slot.Object.transform, true);
			lightEffect.transform.SetParent (slot.Object.transform);
			lightEffect.transform.localPosition = Vector3.zero;
			lightEffect.transform.localScale = new Vector3 (5.0f, 0.1f, 5.0f); // make the light fx "smaller"
		}

		BaseController.ShowBuildingCompletePopup (BaseController.GetBuildingNameFromSlotId (slot.Id).ToUpper() + " " + string.Format(Localizer.text("BASE_BUILD_LEVEL"), slot.Level));
		// In menu mode the completed slot id is stored in the player data and saved.
		if(BaseController.ControllerMode == BaseControllerMode.MODE_MENU) {
			GameData.Instance.GetBaseBuilderData ().BuildingCompletedSlotIdForNotification = slot.Id;
			GameData.Instance.savePlayerData();
		}

		// check if it is the drone
		if (slot.Type == BaseSlotType.TYPE_DRONE) {
			// Completing a drone slot opens the activity window from now to now plus the
			// configured length; DroneUpdate and SetBuildingPrefab check this window.
			BaseController.DroneActiveStart = localTimestamp;
			BaseController.DroneActiveEnd = localTimestamp + BaseController.TimeUnitToSeconds (BaseBuildingConfig.Instance.DroneActivityTimeUnit, BaseBuildingConfig.Instance.DroneActivityTimeLength);
			BaseBuildingDroneHandler handler = gameObject.GetComponentInChildren<BaseBuildingDroneHandler>();
			if (handler != null) { 
				handler.SetState (BaseBuildingDroneState.STATE_TAKEOFF);
			}
		}

		// update CurrentCfgHealthLevelFound
		CurrentCfgGrindLevelFound = -100;
		// Both cached levels are reset, so the next health and grind updates look up the values
		// for the new level.
		CurrentCfgHealthLevelFound = -100;

		// Deselection, the configuration reload and Refresh come after the model is rebuilt, so
		// they apply to the new building object.
		SetBuildingPrefab (Id);

		if (BaseController.GetSlotIndexSelectedByPlayer () == Id) {
			SetIsSelected (false);
			BaseController.SetSlotIndexSelectedByPlayer (-1);
		}

		ReadBuildingConfiguration ();
		Refresh ();

		BaseController.SaveBaseData ();
	}

	/// <summary>
	/// Collider on the slot; Start enables it.
	/// </summary>
	[SerializeField]Collider buildingCollider;

	/// <summary>
	/// Rebuilds the building model under slot.Object from the slot's state and the controller mode.
	/// The Level parameter is not read; the level always comes from the slot record. With
	/// DeleteOnly the old model is only removed.
	/// </summary>
	void SetBuildingPrefab(int Level, bool DeleteOnly = false) {
		BaseSlot slot = BaseController.SlotList[Id];
		
		// The countdown group is hidden first and shown again further down only for a building
		// under construction in game mode.
		TimeLeftGroup.gameObject.SetActive (false);

		// Delete Building if needed
		foreach (Transform child in slot.Object.transform) 				// look in the children
			if (child.gameObject.tag.Equals ("BaseBuilding") || child.gameObject.name.Equals("buildingDisabled")) { 		// if a building is found, remove it
				// DestroyImmediate removes the old child at once; with the deferred Destroy, the
				// search for a BaseBuilding child further down could find the old model instead of
				// the new one.
				DestroyImmediate (child.gameObject);
			}

		if (DeleteOnly)
			return;

		if (SmallBuildIcon != null) {
			SmallBuildIcon.SetActive (false);
		}				

		// create object if needed
		GameObject newBuildingObject = null;
		// Under construction, the prefab at index slot.Level is used, which is the model for the
		// level being built, because Level is only incremented on completion.
		if (slot.State == BaseSlotState.STATE_BUILDING) {
			if (BaseController.ControllerMode != BaseControllerMode.MODE_SPECTATOR) {
				if (BuildingCfg.BuildingPrefabsPaths [slot.Level].Length > 3) {
					// Paths of three characters or fewer count as "no prefab", and no model is
					// created.
					newBuildingObject = (GameObject)Instantiate (Resources.Load (BuildingCfg.BuildingPrefabsPaths [slot.Level]), slot.Object.transform, true);
				}
			} else { // on spectator, slot.level will point to the next level for visit
				if (slot.Level > 0) {
					// In spectator mode slot.Level already points at the next level, so one is
					// taken off before the index is used.
					int UpdatedLevel = slot.Level - 1;
					if (BuildingCfg.BuildingPrefabsPaths [UpdatedLevel].Length > 3) {
						newBuildingObject = (GameObject)Instantiate (Resources.Load (BuildingCfg.BuildingPrefabsPaths [UpdatedLevel]), slot.Object.transform, true);
					}
				}
			}
		} else if (slot.State == BaseSlotState.STATE_COMPLETE) {
			// A complete slot's Level is one past its prefab index, e.g. level 1 uses
			// BuildingPrefabsPaths[0].
			int UpdatedLevel = slot.Level - 1;
			if (BuildingCfg.BuildingPrefabsPaths [UpdatedLevel].Length > 3) {
				if (slot.Type != BaseSlotType.TYPE_DRONE) {
					newBuildingObject = (GameObject)Instantiate (Resources.Load (BuildingCfg.BuildingPrefabsPaths [UpdatedLevel]), slot.Object.transform, true);
				} else {
					long LocalTimestamp = Utils.getSystemTimestamp ();
					// A drone model is spawned only while the activity window is still open;
					// automatic resource pickup is switched on for that time.
					if (BaseController.DroneActiveEnd > -1 && BaseController.DroneActiveEnd>LocalTimestamp) {
						BaseController.AutoResourcePickup = true;
						newBuildingObject = (GameObject)Instantiate (Resources.Load (BuildingCfg.BuildingPrefabsPaths [UpdatedLevel]), slot.Object.transform, true);
						BaseBuildingDroneHandler handler = newBuildingObject.GetComponent<BaseBuildingDroneHandler> ();
						if (handler!=null) {
							// More than 5 seconds after activation the drone is placed straight at
							// its flight height and set moving; earlier it is set to take off
							// toward that point.
							if (LocalTimestamp - BaseController.DroneActiveStart > 5) {
								Vector3 FlightDestination = BaseBuildingConfig.Instance.BaseCenter - slot.Object.gameObject.transform.position; 
								Vector3 TakeoffDestination = FlightDestination;
								TakeoffDestination.y = handler.FlightY;
								FlightDestination.y = handler.FlightY;
								handler.SetTargetPosition (TakeoffDestination);
								handler.SetPosition (FlightDestination);
								handler.SetState (BaseBuildingDroneState.STATE_MOVE);
							} else {
								Vector3 TakeoffDestination = BaseBuildingConfig.Instance.BaseCenter - slot.Object.gameObject.transform.position; 
								TakeoffDestination.y = handler.FlightY;
								handler.SetTargetPosition (TakeoffDestination);
								handler.SetState (BaseBuildingDroneState.STATE_TAKEOFF);
							}
						}
					} else {
						// we are already passed the end flight... so even second start we reset the drone into the non built state
						slot.LastState = slot.State;
						// A window that has already ended turns the drone slot back into an empty
						// level 0 slot. Level and state are stored in LastLevel and LastState, and
						// the drone window is cleared.
						slot.State = BaseSlotState.STATE_EMPTY;

						slot.LastLevel = slot.Level;
						slot.Level = 0;

						BaseController.DroneActiveStart = -1;
						BaseController.DroneActiveEnd = -1;

						BaseController.RemoveFromAlreadyBuilt (slot.BuildingType);

						BaseController.AutoResourcePickup = false;
					}
				}         
			}
		} else if(slot.State == BaseSlotState.STATE_DESTROYED) {
            // A destroyed slot uses the configured destroyed prefab when there is one.
            if (BuildingCfg.BuildingDestroyedPrefab != null)
            {
                newBuildingObject = Instantiate(BuildingCfg.BuildingDestroyedPrefab, slot.Object.transform, true);
            }
        }

		// The small build icon shows again only in game mode and when no construction is running,
		// with the icon chosen from the current and maximum level.
		if (SmallBuildIcon != null && BaseController.ControllerMode == BaseControllerMode.MODE_GAME && slot.State != BaseSlotState.STATE_BUILDING) {
			BaseBuildingSmallBuildIconHandler SmallBuildIconHandler = SmallBuildIcon.GetComponent<BaseBuildingSmallBuildIconHandler>();
			SmallBuildIconHandler.SlotId = Id;
			SmallBuildIconHandler.SetActiveIconBasedOnLevel(slot.Level,slot.MaxLevel);
			SmallBuildIcon.SetActive (true);
		}

		// configure building
		if (newBuildingObject != null) {
			// The model is placed at the slot's world position; the configured rotation is added
			// to the prefab's own rotation.
			newBuildingObject.transform.SetParent (slot.Object.transform);
			Vector3 SaveForLocalPositionTest = newBuildingObject.transform.position;
			newBuildingObject.transform.position = slot.Object.transform.position;

			if (slot.BuildingRotation != Vector3.zero) {
				var newRotation = newBuildingObject.transform.rotation;
				Vector3 newRotationEulerAngles = newRotation.eulerAngles;
				newBuildingObject.transform.rotation = Quaternion.Euler (newRotationEulerAngles + slot.BuildingRotation);
			}

			// When the configured scale is Vector3.zero it is skipped, so the prefab keeps its own
			// scale.
			if (BaseBuildingConfig.Instance.BuildingScale != Vector3.zero && slot.Type != BaseSlotType.TYPE_DRONE) // drone have a specific prefab so we dont scale it
				newBuildingObject.transform.localScale = BaseBuildingConfig.Instance.BuildingScale;

			// This and later lines expect a SkinnedMeshRenderer in the model; without one, these
			// calls throw.
			CurrenltyBuildStandardMaterial = newBuildingObject.GetComponentInChildren<SkinnedMeshRenderer>().material;

			// apply specific build material under construction
			if (slot.State == BaseSlotState.STATE_BUILDING && BaseController.ControllerMode == BaseControllerMode.MODE_GAME) {
				// In game mode a building under construction gets the in-progress material, and
				// the countdown group is shown.
				newBuildingObject.GetComponentInChildren<SkinnedMeshRenderer> ().material = BuildingCfg.BuildingInProgressMaterial;
				TimeLeftGroup.gameObject.SetActive (true);
			}

			int ComputedState = 0;
			switch (slot.State) {
			case BaseSlotState.STATE_EMPTY:
				ComputedState = 0;
				break;
			case BaseSlotState.STATE_BUILDING:
				ComputedState = 1;
				break;
			case BaseSlotState.STATE_CANCELED:
				ComputedState = 0;
				break;
			case BaseSlotState.STATE_COMPLETE:
				ComputedState = 2;
				break;
			case BaseSlotState.STATE_DESTROYED:
				ComputedState = 0;
				break;
			}

			newBuildingObject.GetComponent<Animator> ().SetInteger ("state", ComputedState);

			// setup healthHandler and death effect
			if (newBuildingObject.GetComponent<HealthHandler> () != null) {
				HealthHandler healthHandler = newBuildingObject.GetComponent<HealthHandler> ();
				// Under construction, or with no health levels configured, the building gets no
				// death or hit callbacks, its EnemyHealthBarPrefab child is hidden and its
				// HealthHandler is disabled.
				if (slot.State == BaseSlotState.STATE_BUILDING || BuildingCfg.HealthLevels == null) { // if it is in progress, don't add the event of the death, nor the on hit
					if (newBuildingObject.transform.childCount > 0) {
						foreach( Transform childData in newBuildingObject.transform) {
							// SPC-2452
							if (childData.gameObject.name.Equals ("EnemyHealthBarPrefab")) {
								childData.gameObject.SetActive (false); // look... simply hide it... if the building is always shooting at us ... it will make weird visual bug
							}
						}
					} // hide the enemy's healthBar
					if(healthHandler) healthHandler.enabled = false;
				} else {
					// A finished building with health levels reports death and hits back to this
					// handler, which passes them to ApplyDamage.
					newBuildingObject.GetComponent<HealthHandler> ().addOnDeathCallback (BuildingOnDeath);
					newBuildingObject.GetComponent<HealthHandler> ()._onHitAction += BuildingOnHit;
				}

				// For defense slots the turret's shooting and AI are turned off on the same
				// condition as the health handler.
				if (slot.Type == BaseSlotType.TYPE_DEFENSE) {
					TurretShootingHandler handlerTurretShooting = newBuildingObject.GetComponent<TurretShootingHandler> ();
					TurretAI handlerTurretAI = newBuildingObject.GetComponent<TurretAI> ();
					if (slot.State == BaseSlotState.STATE_BUILDING || BuildingCfg.HealthLevels == null) {
						handlerTurretShooting.enabled	= false;
						handlerTurretAI.enabled 		= false;
					}
				}				
			}

			// configure animation
			GameObject buildingPrefab = null;
			foreach (Transform child in slot.Object.transform) {
				if (child.tag.Equals ("BaseBuilding")) {
					buildingPrefab = child.gameObject;
					break;
				}
			}

			if (buildingPrefab != null) {
				// In game mode a BUILDING_DEFENCE_A turret shoots only when complete; its damage
				// comes from AttackLevelsAsArray[Level - 1], and 5.0 is used when the attack
				// levels don't cover the level.
				if (BaseController.ControllerMode == BaseControllerMode.MODE_GAME && slot.BuildingType == BaseBuildingType.BUILDING_DEFENCE_A) {
					TurretShootingHandler scriptToControll = buildingPrefab.GetComponentInChildren<TurretShootingHandler> ();
					TurretAI scriptToControll2 = buildingPrefab.GetComponentInChildren<TurretAI> ();
					if (scriptToControll != null && scriptToControll2 != null) {
						if(slot.State == BaseSlotState.STATE_COMPLETE) {
							scriptToControll.enabled = true;
							scriptToControll2.enabled = true;

							float attackStrength = 5.0f;
							if (BuildingCfg.AttackLevelsAsArray.Length > 0 && slot.Level <= BuildingCfg.AttackLevelsAsArray.Length) {
								attackStrength = BuildingCfg.AttackLevelsAsArray[slot.Level - 1].Strength;
							} else {
								Debug.LogError("Wrong Configuration of Attack Levels...");
							}

							scriptToControll.damageBase = attackStrength;
						} else {
							scriptToControll.enabled	= false;
							scriptToControll2.enabled 	= false;
						}
					}
				}

				// In menu mode the model is only for display: the override material is applied,
				// health and turret scripts are disabled, the health bar child is removed, and the
				// building object is reset to local zero and then deactivated.
				if(BaseController.ControllerMode == BaseControllerMode.MODE_MENU) {
					SkinnedMeshRenderer SkinnedMesh = null;
					SkinnedMesh = buildingPrefab.GetComponentInChildren<SkinnedMeshRenderer>();
					SkinnedMesh.material = BaseBuildingConfig.Instance.BaseInMenuOverrideMaterial;

					HealthHandler HealthHandler = buildingPrefab.GetComponentInChildren<HealthHandler>();
					if(HealthHandler != null) {
						HealthHandler.enabled = false;
					}

					if(slot.BuildingType == BaseBuildingType.BUILDING_DEFENCE_A) {
						TurretShootingHandler turretShootingHandler = buildingPrefab.GetComponentInChildren<TurretShootingHandler>();
						TurretAI turretAI = buildingPrefab.GetComponentInChildren<TurretAI>();
						if(turretShootingHandler != null && turretAI != null) {
							turretShootingHandler.enabled	= false;
							turretAI.enabled 				= false;
						}
					}

					foreach (Transform buildingPrefabChild in buildingPrefab.transform) {
						// SPC-2452
						if (buildingPrefabChild.gameObject.name.Equals ("EnemyHealthBarPrefab")) {
							DestroyImmediate (buildingPrefabChild.gameObject); // SPC-2387 crash : we should never destroy immediate... at all.
						}
					}

					buildingPrefab.gameObject.transform.localPosition = Vector3.zero;
					buildingPrefab.gameObject.SetActive(false);
				}
				// set shine
				if (BaseController.ControllerMode == BaseControllerMode.MODE_GAME) {
					// The shine timing on the building follows the unselected delay in game mode;
					// other modes hide the shine by setting its alpha to 0.
					buildingPrefab.GetComponentInChildren<SkinnedMeshRenderer>().material.SetFloat("_Duration2", BaseController.SlotShineNotActiveDelay);
				} else {
					buildingPrefab.GetComponentInChildren<SkinnedMeshRenderer>().material.SetFloat("_ShineAlpha", 0.0f); // hide it
				}
			}
		
			// Gives the touch handler of the new model a reference back to this slot, so taps on
			// the building can reach this handler.
			if (BaseController.ControllerMode == BaseControllerMode.MODE_GAME) {
				BaseBuildingBuildingTouchControll buildingTouchControll = newBuildingObject.gameObject.GetComponent<BaseBuildingBuildingTouchControll> ();
				if (buildingTouchControll != null) {
					buildingTouchControll.SetSlotActivityHandler (this);
					buildingTouchControll.SetParentSlotId (Id);
				}

			}
		}

		// set shine
		if (BaseController.ControllerMode == BaseControllerMode.MODE_GAME) {
			// Delay 0 is the selected look; the unselected delay comes from the controller.
			if (BaseController.GetSlotIndexSelectedByPlayer () == Id)
				gameObject.GetComponent<MeshRenderer> ().material.SetFloat ("_Duration2", 0.0f);
			else
				gameObject.GetComponent<MeshRenderer> ().material.SetFloat ("_Duration2", BaseController.SlotShineNotActiveDelay);
		} else {
			gameObject.GetComponent<MeshRenderer> ().material.SetFloat ("_ShineAlpha", 0.0f); // hide it
		}
	}

	/// <summary>
	/// Puts a finished building of the given type and level on the slot at once, without
	/// construction time (start and end are the same timestamp). Returns false when the slot is
	/// already at the configured maximum, the level asked for is above it, or the configuration
	/// matches neither the building type nor the slot type.
	/// </summary>
	public bool CreateBuilding(BaseBuildingType BuildingType, int Level) {
		BaseSlot slot = BaseController.SlotList[Id];
		ReadBuildingConfiguration (BuildingType);
		// Level may equal MaximumBuildLevel, while the slot's current level has to be below it.
		if (slot.Level < BuildingCfg.MaximumBuildLevel && Level <= BuildingCfg.MaximumBuildLevel) {					
			// A level 0 slot adds the type to the already-built list before the slot record is
			// changed.
			if (BuildingCfg.Type == slot.BuildingType || BuildingCfg.SlotType == slot.Type) {
				if(slot.Level == 0)
					BaseController.AlreadyBuilt.Add (BuildingType);

				slot.BuildingType = BuildingType;
				slot.MaxLevel = BuildingCfg.MaximumBuildLevel;

				slot.Level = Level;

				slot.BuildTimeStart = Utils.getSystemTimestamp ();
				slot.BuildTimeEnd = slot.BuildTimeStart;

				slot.LastState = slot.State;
				slot.State = BaseSlotState.STATE_COMPLETE;
				slot.Name = BuildingCfg.Type.ToString();

				// update CurrentCfgHealthLevelFound
				CurrentCfgHealthLevelFound = -100;

				SetBuildingPrefab (Id);

				BaseController.SaveBaseData ();
				return true;
			}
			return false;
		} else {
			return false;
		}
	}

	public bool StartBuilding(BaseBuildingType BuildingType = BaseBuildingType.BUILDING_NONE) {
		BaseSlot slot = BaseController.SlotList[Id];
		ReadBuildingConfiguration (BuildingType);
		
		if (slot.Level < BuildingCfg.MaximumBuildLevel && slot.State != BaseSlotState.STATE_BUILDING) {
			
			// One hour is the build time used when no build time configuration applies.
			int BuildTimeInSeconds = 60 * 60;
			if (BuildingCfg.Enabled && BuildingCfg.BuildTimes != null) {
				if (BuildingCfg.Type == slot.BuildingType || BuildingCfg.SlotType == slot.Type) {
					int CurrentCfgBuildTimeLevelFound = 0;
					// The build time lookup uses slot.Level + 1, so it takes the time for the
					// level being built, e.g. going from level 2 to 3 uses entry 3 or the closest
					// configured entry below it.
					FindBuildTimeCfgLevel (out CurrentCfgBuildTimeLevelFound, slot.Level);
					if (CurrentCfgBuildTimeLevelFound == -1) {
						BuildTimeInSeconds = 60 * 60; // we just safely return 1 hour if their is an error
					}
					if (CurrentCfgBuildTimeLevelFound >= 0) {
						// The found level is used as a 1-based index, so BuildTimesAsArray has to
						// list levels in order starting at 1.
						if (BuildingCfg.BuildTimesAsArray.Length > 0 && CurrentCfgBuildTimeLevelFound <= BuildingCfg.BuildTimesAsArray.Length) {
							BuildTimeInSeconds = BaseController.TimeUnitToSeconds (BuildingCfg.BuildTimesAsArray [CurrentCfgBuildTimeLevelFound - 1].TimeUnit, BuildingCfg.BuildTimesAsArray [CurrentCfgBuildTimeLevelFound - 1].TimeUnitsAmount);
							// With time gates turned off, the build time is 0, so the next
							// BuildingUpdate completes it.
							if(!BaseController.GetTimeGatesEnabled()) BuildTimeInSeconds = 0;
						} else {
							Debug.LogError("Wrong Configuration of BuildTimes...");
						}
					}
				}
			}
			
			slot.BuildingType 		= BuildingCfg.Type;
			slot.MaxLevel = BuildingCfg.MaximumBuildLevel;

			slot.BuildTimeStart 	= Utils.getSystemTimestamp ();
			slot.BuildTimeEnd   	= slot.BuildTimeStart + BuildTimeInSeconds;

			slot.LastState = slot.State;
			slot.State = BaseSlotState.STATE_BUILDING;
			slot.Name = BuildingCfg.Type.ToString();

			// Notification on building complete
			if(BuildTimeInSeconds>0 && slot.Level >= 1 && PushNotificationsManager.Instance!=null) {
				TimeSpan ts = TimeSpan.FromSeconds(BuildTimeInSeconds);

				String notificationText = Localizer.text ("BASE_BUILDING_UPGRADED");
				notificationText = notificationText.Replace("{X}", BaseController.GetBuildingNameFromBuildingType(BuildingCfg.Type));

				// A completion notification is scheduled only for upgrades of a built building
				// (Level at least 1) with a time above 0; Level + 1 is the level shown to the
				// player.
				PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE, ts, "Space Pioneer", string.Format(notificationText, (slot.Level+1))); // this is not real level, it's a UI level
			}

			// Clearing the cached health level makes MaxHealthRecalculation look up the value for
			// the level being built, which FindMaxHealthCfgLevel uses while construction is
			// running.
			CurrentCfgHealthLevelFound = -100;
			
			SetBuildingPrefab (Id);

			BaseController.SaveBaseData ();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The death callback applies damage equal to the slot's current health, which takes it to 0.
	/// </summary>
	void BuildingOnDeath() {
		BaseSlot slot = BaseController.SlotList[Id];
		ApplyDamage(slot.CurrentHealth);
	}

	/// <summary>
	/// Each hit is applied to the slot and reported to the controller with this slot's id.
	/// </summary>
	void BuildingOnHit(float HitAmount) {
		ApplyDamage (HitAmount);
		BaseController.BuildingGotHitMarker (Id);
	}

	/// <summary>
	/// Damage counts only for complete buildings with MaxHealth above 0 and, for defense or
	/// production slots, current health above 0; every other case does nothing. Defense health
	/// stops at 0 and the slot becomes destroyed; production at 0 or below only becomes disabled.
	/// </summary>
	public void ApplyDamage(float Damage, bool ByConsoleCommand = false) {
		BaseSlot slot = BaseController.SlotList[Id];
		if (slot.State == BaseSlotState.STATE_COMPLETE && slot.MaxHealth > 0) {
			if ((slot.Type == BaseSlotType.TYPE_DEFENSE && slot.CurrentHealth > 0) || (slot.Type == BaseSlotType.TYPE_PRODUCTION && slot.CurrentHealth > 0)) {
				slot.CurrentHealth -= Damage;
				
				if (slot.Type == BaseSlotType.TYPE_DEFENSE && slot.CurrentHealth <= 0)
					slot.CurrentHealth = 0.0f;
				
				// Any hit that leaves a production slot above 0 clears the disabled flag.
				if (slot.Type == BaseSlotType.TYPE_PRODUCTION && slot.CurrentHealth <= 0)
					slot.IsDisabled = true;
				else
					slot.IsDisabled = false;

				DisabledAnimStateUpdate ();
				DisabledFxAddonStateUpdate ();
				
				// On destroy in defense, change target to non built slot visually,
				// 	and change slot to STATE_DESTROYED and rebuildable
				if(slot.CurrentHealth <= 0 && slot.Type == BaseSlotType.TYPE_DEFENSE) {
					// A destroyed defense slot keeps its old level in LastLevel, goes to level 0
					// and leaves the already-built list, so it can be built again; the model is
					// rebuilt as the destroyed prefab.
					slot.LastState = slot.State;
					slot.State = BaseSlotState.STATE_DESTROYED;

					slot.LastLevel = slot.Level;
					slot.Level = 0;

					BaseController.RemoveFromAlreadyBuilt (slot.BuildingType);
                    
                    SetBuildingPrefab(Id);                    
				}
				
				// For console damage, the health handler is reset to the slot's values, because
				// the change did not come from the handler itself.
				if (ByConsoleCommand) {
					HealthHandler healthHandler = slot.Object.GetComponentInChildren<HealthHandler> ();
					if (healthHandler != null) {
						healthHandler.setMaxHealth ((int)slot.MaxHealth);
						healthHandler.reset ();
						healthHandler.setHealth (slot.CurrentHealth);
					}
				}
				
				BaseController.SaveBaseData ();				
			}
        }
    }

	/// <summary>
	/// Moves the build and grind end times forward by the pause length PauseEnd - PauseStart, e.g.
	/// a pause from 100 to 160 adds 60 seconds. A pause of zero or negative length changes nothing.
	/// </summary>
	public void PostPauseUpdate() {
		BaseSlot slot = BaseController.SlotList [Id];
		long LocalTimestamp = BaseController.PauseEnd - BaseController.PauseStart;
        if (LocalTimestamp > 0)
        {
            // BuildTimeEnd of -1 means no construction, and that value is kept.
            if (slot.BuildTimeEnd != -1)
                slot.BuildTimeEnd += LocalTimestamp;

            // The pause is also added to GrindPauseTotal, which GrindingUpdate subtracts once when
            // it counts completed units.
            if (slot.IsGrinding)
            {
                slot.GrindPauseTotal += LocalTimestamp;
                slot.GrindTimeEnd += LocalTimestamp;
            }
        }
	}

	/// <summary>
	/// Ends the drone's activity once its window has passed: the slot goes back to an empty level 0
	/// slot, automatic pickup stops, and a moving drone is sent to fly off.
	/// </summary>
	public void DroneUpdate()
	{
		BaseSlot slot = BaseController.SlotList [Id];

		if (slot.Type == BaseSlotType.TYPE_DRONE) {
			
			long NowTimestamp = Utils.getSystemTimestamp ();

			int DroneSecondsRemaining = 0;
			// With no active window, the remaining time stays 0, which counts as inactive.
			if (BaseController.DroneActiveStart != -1 && BaseController.DroneActiveEnd != -1) {
				DroneSecondsRemaining = (int)(BaseController.DroneActiveEnd - NowTimestamp);
			}

			if (DroneSecondsRemaining <= 0) { // dron is unactive
				// The reset needs a real window end that has been reached and a slot that still
				// holds the drone building.
				if (BaseController.DroneActiveEnd != -1 && NowTimestamp >= BaseController.DroneActiveEnd && slot.BuildingType == BaseBuildingType.BUILDING_DRONE) {
					slot.BuildingType = BaseBuildingType.BUILDING_NONE;
					slot.BuildTimeEnd = -1;
					slot.LastBuildTimeEnd = -1;
					slot.Level = 0;
					slot.State = BaseSlotState.STATE_EMPTY;
					BaseController.AutoResourcePickup = false;

					BaseBuildingDroneHandler handler = slot.Object.GetComponentInChildren<BaseBuildingDroneHandler> ();
					if (handler != null && handler.State == BaseBuildingDroneState.STATE_MOVE) {
						handler.SetState (BaseBuildingDroneState.STATE_FLYOFF);
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts down construction while no pause is running: it refreshes the timer display, or asks
	/// the controller to complete the building once the end time has been reached.
	/// </summary>
	public void BuildingUpdate()
	{
		BaseSlot slot = BaseController.SlotList [Id];
		if (slot.State == BaseSlotState.STATE_BUILDING && BaseController.PauseStart == -1) {
			
			long NowTimestamp = Utils.getSystemTimestamp ();
			int SecondsRemaining = (int)(slot.BuildTimeEnd - NowTimestamp);
			
			if (SecondsRemaining > 0) {
				Refresh ();
			} else {
				// Completion goes through the controller's CompleteBuilding, not this handler's.
				BaseController.CompleteBuilding (false);
			}
		}
	}

	/// <summary>
	/// Sends produced units either to the controller's offline processing or straight to the
	/// player, depending on BaseController.ProcessOfflineResources.
	/// </summary>
	void UnitsGrinded(BuildingResourceType GrindType, int Amount, int SlotId)
	{		
		if (BaseController.ProcessOfflineResources) {
			BaseController.AddCurrentResourceForProcessing (GrindType, Amount, SlotId);
		} else {
			BaseController.AddAmountOfResourceToPlayer (GrindType, Amount, SlotId);
		}
	}

	/// <summary>
	/// Sets the slot's maximum health from the health level found for the current level, fills
	/// CurrentHealth when it is -1, updates the disabled state and the health handler, and then
	/// refreshes. The lookup runs only while the cached level is -100, so repeat calls do not
	/// change health until a state change resets the cache.
	/// </summary>
	public void MaxHealthRecalculation() {
		BaseSlot slot = BaseController.SlotList [Id];

		if (BuildingCfg.Enabled && BuildingCfg.HealthLevels != null && BuildingCfg.Type == slot.BuildingType) {
		
			HealthHandler healthHandler = slot.Object.gameObject.GetComponentInChildren<HealthHandler>();
			// The out parameter writes the lookup result into the field itself.
			if (CurrentCfgHealthLevelFound == -100) {
				CurrentCfgHealthLevelFound = 0;
				FindMaxHealthCfgLevel(out CurrentCfgHealthLevelFound);
				if (CurrentCfgHealthLevelFound == -1) {
					slot.MaxHealth = 100.0f;	// by default
					if (slot.MaxHealth == -1) {
						slot.CurrentHealth = slot.MaxHealth;

						if (healthHandler != null) {
							healthHandler.setMaxHealth ((int)slot.MaxHealth);
							healthHandler.reset();
							healthHandler.setHealth (slot.CurrentHealth);
						}
					}
				} else if (BuildingCfg.HealthLevelsAsArray.Length > 0 && CurrentCfgHealthLevelFound <= BuildingCfg.HealthLevelsAsArray.Length) {
					slot.MaxHealth  = BuildingCfg.HealthLevelsAsArray[CurrentCfgHealthLevelFound-1].MaxHealth;
					// A CurrentHealth of -1 marks a building that has not been damaged, so it
					// starts at full health.
					if (slot.CurrentHealth == -1) {
						slot.CurrentHealth = slot.MaxHealth;
					}
					
					// A production building that is loaded at 0 or below stays disabled; the
					// animation and effect are then updated to match.
					if (slot.Type == BaseSlotType.TYPE_PRODUCTION && slot.CurrentHealth <= 0)
						slot.IsDisabled = true;
					else
						slot.IsDisabled = false;

					DisabledAnimStateUpdate ();
					DisabledFxAddonStateUpdate ();

					if(healthHandler != null) {
						healthHandler.setMaxHealth((int)slot.MaxHealth);
						healthHandler.reset();
						healthHandler.setHealth(slot.CurrentHealth);
					}
				} else {
					Debug.LogError("Wrong Configuration of Health Levels...");
				}
			}
		} else {
			// fall back
			if (slot.BuildingType != BaseBuildingType.BUILDING_NONE) {
				// When no matching health configuration exists, a built slot with MaxHealth -1
				// gets 100.
				if (slot.MaxHealth == -1) {
					slot.MaxHealth = 100.0f; // by default

					if (slot.MaxHealth == -1) {
						slot.CurrentHealth = slot.MaxHealth;

						HealthHandler healthHandler = slot.Object.gameObject.GetComponentInChildren<HealthHandler>();
						if(healthHandler!=null) {
							healthHandler.setMaxHealth((int)slot.MaxHealth);
							healthHandler.reset();
							healthHandler.setHealth(slot.CurrentHealth);
						}
					}
				}
			}
		}


		// force update 
		Refresh ();
	}


	/// <summary>
	/// Menu-mode version of grind start: it finds the grind level once and starts a new cycle on a
	/// built slot that is not grinding, but never collects resources.
	/// </summary>
	public void SimpleGrindingUpdate() {
		if (BaseController.ControllerMode == BaseControllerMode.MODE_MENU) {
			BaseSlot slot = BaseController.SlotList [Id];

			if (BuildingCfg.Enabled && BuildingCfg.GrindLevels != null && BuildingCfg.Type == slot.BuildingType && BuildingCfg.GrindType != BuildingResourceType.WASTEAMOUNT_NONE && BaseController.PauseStart == -1) {
				// Modified on SPC-2032 the production building should have no resources to be collected
				BuildJustHaveCompletedAtTime = slot.LastBuildTimeEnd;
				// The split is dropped when the grind cycle began at or after the last completion,
				// or once the tutorial has been seen.
				if (slot.GrindTimeStart >= BuildJustHaveCompletedAtTime || BaseController.GetTutorialSeen ()) { // Modified on SPC-2116 : after tutorial seen, no more mid build resources counting is required
					BuildJustHaveCompletedAtTime = -1; // no compensation resources required, as the resources creation just started to happen
				}

				long LocalTimestamp = Utils.getSystemTimestamp ();	
				// A completion since the last session whose cycle has already ended makes the
				// lookup drop one level, so that cycle is still counted at the old rate.
				if (CurrentCfgGrindLevelFound == -100) {
					CurrentCfgGrindLevelFound = 0;
					FindGrindCfgLevel (out CurrentCfgGrindLevelFound);
					// we have (much usually) completed a building since the last session
					if (BuildJustHaveCompletedAtTime > 0) {
						if (LocalTimestamp >= slot.GrindTimeEnd) {
							CurrentCfgGrindLevelFound--;
						}
					}	

					if (CurrentCfgGrindLevelFound <= -1)
						return;
				}
				// The found level is used as a 1-based index into GrindLevelsAsArray.
				if (BuildingCfg.GrindLevelsAsArray.Length > 0 && CurrentCfgGrindLevelFound <= BuildingCfg.GrindLevelsAsArray.Length) {
					if (!slot.IsGrinding) {
						if (slot.Level >= 1 && BuildJustHaveCompletedAtTime == -1) { // level one for production, key built
							slot.IsGrinding = true;
							slot.GrindTimeStart = LocalTimestamp;

							// The start and end overrides saved by GrindingUpdate are used once
							// and then reset to -1.
							if (slot.GrindStartOverride != -1) {
								slot.GrindTimeStart = slot.GrindStartOverride;
								slot.GrindStartOverride = -1;
							}

							slot.GrindTimeEnd = slot.GrindTimeStart + BaseController.TimeUnitToSeconds (BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnit, BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnitsAmount);
							if (slot.GrindEndOverride != -1) {
								slot.GrindTimeEnd = slot.GrindEndOverride;
								slot.GrindEndOverride = -1;
							}
							BaseController.SaveBaseData ();
						}
					}
				} else {
					Debug.LogError ("Wrong Configuration of BuildTimes...");
				}
			} 
		}
	}

	/// <summary>
	/// Updates the crystal progress bar under the slot; a negative value leaves the bar's progress
	/// unchanged.
	/// </summary>
	void SetCrystalsHandlerActive(bool Active, float ValueToSet = -1) {
		BaseBuildingCrystalProgressHandler crystalsHandler = BaseController.SlotList [Id].Object.gameObject.GetComponentInChildren<BaseBuildingCrystalProgressHandler>();
		if (crystalsHandler != null) {
			if (crystalsHandler.CrystalsProgressRoot.activeInHierarchy!=Active) {
				crystalsHandler.CrystalsProgressRoot.SetActive(true	);
			}
			if (Active) {
				if(ValueToSet>=0)
					crystalsHandler.SetProgress (ValueToSet);
			}
		}
	}

	/// <summary>
	/// Runs the grind cycle of a production slot: it starts a cycle, collects the output of
	/// finished cycles (splitting it between the old and new level after an upgrade), or updates
	/// the progress bar while a cycle is running. All of it is skipped while a pause is running or
	/// when the configuration has no grind type.
	/// </summary>
	public void GrindingUpdate(bool ProcessOfflineResources = false) {
		BaseSlot slot = BaseController.SlotList[Id];
		
		if (BuildingCfg.Enabled && BuildingCfg.GrindLevels != null && BuildingCfg.Type == slot.BuildingType && BuildingCfg.GrindType != BuildingResourceType.WASTEAMOUNT_NONE && BaseController.PauseStart == -1) {
			// Modified on SPC-2032 the production building should have no resources to be collected
			BuildJustHaveCompletedAtTime = slot.LastBuildTimeEnd;
			if (slot.GrindTimeStart >= BuildJustHaveCompletedAtTime || BaseController.GetTutorialSeen()) { // Modified on SPC-2116 : after tutorial seen, no more mid build resources counting is required
				BuildJustHaveCompletedAtTime = -1; // no compensation resources required, as the resources creation just started to happen
			}

			long LocalTimestamp = Utils.getSystemTimestamp ();
			// The grind level is looked up once per cache reset; with no configured level the
			// method returns before anything is collected.
			if (CurrentCfgGrindLevelFound == -100) {
				CurrentCfgGrindLevelFound = 0;
				FindGrindCfgLevel (out CurrentCfgGrindLevelFound);
				// we have (much usually) completed a building since the last session
				if (BuildJustHaveCompletedAtTime > 0) {
					// A completion since the last session whose cycle has already ended makes the
					// lookup drop one level, so that cycle is still counted at the old rate.
					if (LocalTimestamp >= slot.GrindTimeEnd) {
						CurrentCfgGrindLevelFound--;
					}
				}

				if (CurrentCfgGrindLevelFound <= -1)
					return;
			}

			// Only entries whose Level equals the cached grind level are processed.
			foreach (BuildingGrindConfig OneGrindLevel in BuildingCfg.GrindLevels) {
				if (OneGrindLevel.Level == CurrentCfgGrindLevelFound) {
					// Unlike SimpleGrindingUpdate, a new cycle here also needs the tutorial to
					// have been seen.
					if (!slot.IsGrinding && slot.Level >= 1 && BuildJustHaveCompletedAtTime == -1 && BaseController.GetTutorialSeen()) { // level one for production, key built
						slot.IsGrinding = true;
						slot.GrindTimeStart = LocalTimestamp;

						if (slot.GrindStartOverride != -1) {
							slot.GrindTimeStart = slot.GrindStartOverride;
							slot.GrindStartOverride = -1;
						}

						slot.GrindTimeEnd = slot.GrindTimeStart + BaseController.TimeUnitToSeconds (OneGrindLevel.TimeUnit, OneGrindLevel.TimeUnitsAmount);
						if (slot.GrindEndOverride != -1) {
							slot.GrindTimeEnd = slot.GrindEndOverride;
							slot.GrindEndOverride = -1;
						}
						BaseController.SaveBaseData ();
					}

					// A finished cycle with no pending split is counted in whole units of the
					// level's period.
					if (LocalTimestamp >= slot.GrindTimeEnd && slot.GrindTimeEnd != -1) {
						if (BuildJustHaveCompletedAtTime == -1) {
							int amountOfResourceCollected = 0;
							int numberOfCompleteUnitsPasse = 0;
							if (slot.GrindTimeStart > 0) {
								// Example: 600 s per unit, start 1000, now 2500, no pause gives
								// 1500 s, so 2 units; the 300 s left over become the next cycle's
								// start override at 2200.
								long totalTime = LocalTimestamp - slot.GrindTimeStart;

								if (slot.GrindPauseTotal > 0) {
									totalTime -= slot.GrindPauseTotal;
									slot.GrindPauseTotal = 0;
								}

								int numberOfSecondPerUnit = BaseController.TimeUnitToSeconds (OneGrindLevel.TimeUnit, OneGrindLevel.TimeUnitsAmount);
								long numberOfCompleteUnits = totalTime / numberOfSecondPerUnit;
								numberOfCompleteUnitsPasse = (int)numberOfCompleteUnits;
								long numberOfIncompleteUnit = totalTime - (numberOfSecondPerUnit * numberOfCompleteUnitsPasse);
								// A remainder of 1 second or less is dropped, and the next cycle
								// starts at the current time.
								if (numberOfIncompleteUnit > 1) {
									slot.GrindStartOverride = LocalTimestamp - numberOfIncompleteUnit;
								}
								amountOfResourceCollected = Mathf.FloorToInt(OneGrindLevel.AmountPerTime * numberOfCompleteUnitsPasse);
							} else {
								// A cycle without a valid start time pays out exactly one period's
								// amount.
								amountOfResourceCollected = (int)OneGrindLevel.AmountPerTime;
							}

							slot.IsGrinding = false;
							slot.GrindTimeStart = -1;
							BaseController.SaveBaseData ();

							UnitsGrinded (BuildingCfg.GrindType, amountOfResourceCollected, Id);
						} else {
							// The time is passed to be on the construction but before last close... we add the previous time as the production level will change  

							int ComputedAmountOfResourceCollected = 0;
							// Split case: the old level's per-second rate is paid from the grind
							// start up to the completion time.
							long computeResourceTotalTime = BuildJustHaveCompletedAtTime - slot.GrindTimeStart;

							ComputedAmountOfResourceCollected = (int)(BaseController.GrindAmountPerSecond(OneGrindLevel.TimeUnit, OneGrindLevel.TimeUnitsAmount, OneGrindLevel.AmountPerTime)*computeResourceTotalTime);


							// upgrade production level, and update it visually
							CurrentCfgGrindLevelFound = 0;
							// The level is looked up again without the decrement, so the new
							// level's rate pays from completion to now, and the next cycle is set
							// to start now with one full period of the new level.
							FindGrindCfgLevel (out CurrentCfgGrindLevelFound);

							int SecondsNumberNextProduction = 0;
							if (BuildingCfg.GrindLevelsAsArray.Length > 0 && CurrentCfgGrindLevelFound <= BuildingCfg.GrindLevelsAsArray.Length) {

								long totalTime = LocalTimestamp - BuildJustHaveCompletedAtTime;
								SecondsNumberNextProduction = (int)(BaseController.GrindAmountPerSecond (BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnit, BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnitsAmount, BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].AmountPerTime) * totalTime);

								slot.IsGrinding = false;

								int secondsPerUnit = BaseController.TimeUnitToSeconds (BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnit, BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnitsAmount);
								long total = LocalTimestamp;

								slot.GrindStartOverride = total;
								slot.GrindEndOverride = total + BaseController.TimeUnitToSeconds (BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnit, BuildingCfg.GrindLevelsAsArray [CurrentCfgGrindLevelFound - 1].TimeUnitsAmount);

								BuildJustHaveCompletedAtTime = -1; // stop the trigger
								slot.LastBuildTimeEnd = -1;

								// Both parts are given in one payout, and the completion time is
								// cleared so the split happens only once.
								int totalProductionSplitted = ComputedAmountOfResourceCollected + SecondsNumberNextProduction;

								UnitsGrinded (BuildingCfg.GrindType, totalProductionSplitted, Id);

								BaseController.SaveBaseData ();
							} else {
								Debug.LogError ("Wrong Configuration of BuildTimes...");
							}
						}
					} else if (LocalTimestamp > slot.GrindTimeStart && LocalTimestamp < slot.GrindTimeEnd && slot.State == BaseSlotState.STATE_COMPLETE && BuildJustHaveCompletedAtTime > 0) {
						// This condition mean that the building passed the time after it's construction... but before the last timeframe that we check on open  //  && BuildJustHaveCompletedAtTime != LocalTimestamp is not possible as construction has been completed
						// We want to compensate the construction frame correctly before the construction ended

						int ComputedAmountOfResourceCollected = 0;
						// Cycle still running when construction finished: only the time before
						// completion is paid at the old rate, and the cycle is restarted from
						// scratch.
						long computeResourceTotalTime = BuildJustHaveCompletedAtTime - slot.GrindTimeStart;

						ComputedAmountOfResourceCollected = (int)(BaseController.GrindAmountPerSecond(OneGrindLevel.TimeUnit, OneGrindLevel.TimeUnitsAmount, OneGrindLevel.AmountPerTime)*computeResourceTotalTime);

						UnitsGrinded (BuildingCfg.GrindType, ComputedAmountOfResourceCollected, Id);

						// We now start we counting as it is without the offline time
						slot.IsGrinding = false;
						slot.GrindTimeStart = -1;

						// When the construction is ended, we compensate it as usually on the next frame  CurrentCfgGrindLevelFound==-1 is required here.
						BuildJustHaveCompletedAtTime = -1; // stop the trigger
						slot.LastBuildTimeEnd = -1;

						BaseController.SaveBaseData ();
					} else {
						if (slot.GrindTimeEnd != -1) {
							// Progress is 1 minus the remaining fraction, e.g. 150 s left of 600 s
							// shows 0.75; when the level is not running, the bar's value is left
							// unchanged.
							float SecondsEllapsed = slot.GrindTimeEnd - LocalTimestamp;
							float TotalTime = BaseController.TimeUnitToSeconds (OneGrindLevel.TimeUnit, OneGrindLevel.TimeUnitsAmount) * 1.0f;

							if (LevelController.Instance.gameRunning) {
								SetCrystalsHandlerActive (true, (1.0f - SecondsEllapsed / TotalTime));
							} else {
								SetCrystalsHandlerActive (true, -1);
							}
						} else {
							SetCrystalsHandlerActive (false, -1);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores the selection and sets the shine delay to 0 when selected or to the controller's
	/// unselected delay otherwise, on both the slot's own mesh and the first skinned mesh under the
	/// slot.
	/// </summary>
	public void SetIsSelected(bool aIsSelected) {
		IsSelected = aIsSelected;

		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();

		float ShineDelay = 0.0f;
		if (IsSelected) {
			ShineDelay = 0.0f;
		} else {
			ShineDelay = BaseController.SlotShineNotActiveDelay;
		}
		mr.material.SetFloat ("_Duration2", ShineDelay);

		GameObject buildingPrefab = null;
		// The building's mesh is changed only when a child tagged BaseBuilding exists.
		foreach (Transform child in BaseController.SlotList[Id].Object.transform)				
			if (child.tag.Equals ("BaseBuilding")) {
				BaseController.SlotList[Id].Object.GetComponentInChildren<SkinnedMeshRenderer>().material.SetFloat("_Duration2", ShineDelay);
				break;
			}
	}

	public bool GetIsSelected()
	{
		return IsSelected;
	}

	void Update()
	{
	}

	/// <summary>
	/// Repair cost is a tenth of the crystal price of the closest configured price level,
	/// truncated; a result of 0 is replaced by a fixed fallback value.
	/// </summary>
	public int RepairBuildingPrice()
	{
		int resultPrice = 0;
		int CurrentCfgBuildPriceLevelFound = 0;
		BaseSlot slot = BaseController.SlotList[Id];

		// Passing Level - 1 makes the lookup look for slot.Level itself, the price of the level
		// the building already has.
		FindBuildPriceCfgLevel (out CurrentCfgBuildPriceLevelFound, slot.Level-1);
		if (BuildingCfg.BuildPricesAsArray.Length > 0 && CurrentCfgBuildPriceLevelFound <= BuildingCfg.BuildPricesAsArray.Length) {
			resultPrice = (int)(BuildingCfg.BuildPricesAsArray [CurrentCfgBuildPriceLevelFound - 1].CrystalAmount * 0.1f);
		} else {
			Debug.LogError("Wrong Configuration of BuildPrices...");
		}

		if (resultPrice == 0) {
			resultPrice = 1111;
		}

		return resultPrice;
	}

	/// <summary>
	/// Finds the highest price level at or below CurrentBuildingLevel + 1. With configured levels
	/// 1, 3 and 5 and a building level of 3, it looks for 4, does not find it, and returns 3. If
	/// the search goes down to 0 without a match, it gives -1.
	/// </summary>
	public void FindBuildPriceCfgLevel(out int CurrentCfgBuildPriceLevelFound, int CurrentBuildingLevel) {
		CurrentCfgBuildPriceLevelFound = 0;
		int newLevelToFind = CurrentBuildingLevel + 1;
		List<int> Levels = new List<int> ();
		foreach (BuildingPriceConfig OneBuildPrice in BuildingCfg.BuildPrices) {
			Levels.Add (OneBuildPrice.Level);
		}
		// The loop runs until the result is no longer 0, either because a level matched or because
		// the search went down to -1.
		while (CurrentCfgBuildPriceLevelFound==0) {
			if (Levels.Contains (newLevelToFind)) {
				CurrentCfgBuildPriceLevelFound = newLevelToFind;
			} else {
				newLevelToFind--;
				if(newLevelToFind<=0)
					CurrentCfgBuildPriceLevelFound = -1;
			}
		}
	}

	/// <summary>
	/// Same search as the price lookup, over the configured build time levels: the first configured
	/// level counting down from CurrentBuildingLevel + 1, or -1.
	/// </summary>
	public void FindBuildTimeCfgLevel(out int CurrentCfgBuildTimeLevelFound, int CurrentBuildingLevel) {
		CurrentCfgBuildTimeLevelFound = 0;
		int newLevelToFind = CurrentBuildingLevel + 1;
		List<int> Levels = new List<int> ();
		foreach (BuildingTimeConfig OneBuildTime in BuildingCfg.BuildTimes) {
			Levels.Add (OneBuildTime.Level);
		}
		while (CurrentCfgBuildTimeLevelFound==0) {
			if (Levels.Contains (newLevelToFind)) {
				CurrentCfgBuildTimeLevelFound = newLevelToFind;
			} else {
				newLevelToFind--;
				if(newLevelToFind<=0)
					CurrentCfgBuildTimeLevelFound = -1;
			}
		}
	}

	/// <summary>
	/// Searches the grind levels from the slot's current level downward, e.g. level 4 with levels 1
	/// and 3 configured gives 3; a level 0 slot gives -1.
	/// </summary>
	public void FindGrindCfgLevel(out int CurrentCfgGrindLevelFound) {
		BaseSlot slot = BaseController.SlotList[Id];
		CurrentCfgGrindLevelFound = 0;
		int newLevelToFind = slot.Level;
		List<int> Levels = new List<int> ();
		foreach (BuildingGrindConfig OneGrindTime in BuildingCfg.GrindLevels) {
			Levels.Add (OneGrindTime.Level);
		}
		while (CurrentCfgGrindLevelFound==0) {
			if (Levels.Contains (newLevelToFind)) {
				CurrentCfgGrindLevelFound = newLevelToFind;
			} else {
				newLevelToFind--;
				if(newLevelToFind<=0)
					CurrentCfgGrindLevelFound = -1;
			}
		}
	}

	/// <summary>
	/// Searches the health levels from the current level downward, like the grind lookup.
	/// </summary>
	void FindMaxHealthCfgLevel(out int CurrentCfgHealthLevelFound) {
		BaseSlot slot = BaseController.SlotList[Id];
		CurrentCfgHealthLevelFound = 0;
		int newLevelToFind = slot.Level;
		// During construction the next level's health is used, so health matches the building
		// being built.
		if (slot.State == BaseSlotState.STATE_BUILDING) { // we use the build provided if...
			newLevelToFind = slot.Level + 1;
		}
		List<int> Levels = new List<int> ();
		foreach (BuildingHealthConfig OneHealthLevel in BuildingCfg.HealthLevels) {
			Levels.Add (OneHealthLevel.Level);
		}
		while (CurrentCfgHealthLevelFound==0) {
			if (Levels.Contains (newLevelToFind)) {
				CurrentCfgHealthLevelFound = newLevelToFind;
			} else {
				newLevelToFind--;
				if(newLevelToFind<=0)
					CurrentCfgHealthLevelFound = -1;
			}
		}
	}

	/// <summary>
	/// Handles a tap on a built building. While the tutorial has not been seen and a tap type is
	/// set, only that building type reacts.
	/// </summary>
	public void SetSlotActiveFromBuilding() {
		BaseBuildingType type = BaseController.SlotList[Id].BuildingType;
		if(type==BaseBuildingType.BUILDING_NONE)
			return;
		
		if (!BaseController.GetTutorialSeen()) {
			if(BaseController.TypeToLimitTap != BaseBuildingType.BUILDING_NONE)
			{
				if(type!=BaseController.TypeToLimitTap) {
					return; // we dont continue if we are under tutorial and the click was made on the wrong building type
				}
			}
		}

		
        AddressTapOnSlot();
	}

	/// <summary>
	/// Clears the selection only if this slot is the one selected.
	/// </summary>
	public void DeactivateSelectedBuildingSlot()
	{
		if (BaseController.GetSlotIndexSelectedByPlayer () == Id) {
			BaseController.SetSlotIndexSelectedByPlayer (-1);
			BaseController.ResetSlotsSetIsSelected ();
			SetIsSelected (false); // DEACTIVATE IT
		}
	}

	/// <summary>
	/// Like DeactivateSelectedBuildingSlot, but also records this slot as the previous selection
	/// and reports the change to the controller.
	/// </summary>
	public void FakeTapOnSlotToUnselect()
	{
		if (BaseController.GetSlotIndexSelectedByPlayer () == Id) {
			BaseController.SetPreviousSlotIndexSelectedByPlayer (Id);
            BaseController.SetSlotIndexSelectedByPlayer (-1);
			BaseController.ResetSlotsSetIsSelected ();
			SetIsSelected (false); // DEACTIVATE IT
			BaseController.SetActiveSlotHaveChanged();
		} 
	}

	/// <summary>
	/// Toggles this slot's selection: another slot's selection is cleared and this one is selected,
	/// or tapping the selected slot deselects it. Taps during panning are ignored, apart from the
	/// button sound, which always plays.
	/// </summary>
	public void AddressTapOnSlot()
	{
	    AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
		// The selection change is reported to the controller at the end, in both cases.
		if (!BaseController.BaseBuildingPinchToZoomAndSlideToMove.GetIsPanning ()) { // not during de-bouncing
			if (BaseController.GetSlotIndexSelectedByPlayer () != Id) {
				BaseController.ResetSlotsSetIsSelected ();
				BaseController.SetSlotIndexSelectedByPlayer (Id);
				SetIsSelected (true); // ACTIVATE IT
			} else {
				BaseController.SetSlotIndexSelectedByPlayer (-1);
				BaseController.ResetSlotsSetIsSelected ();
				SetIsSelected (false); // DEACTIVATE IT
			}
			BaseController.SetActiveSlotHaveChanged(); // force the refresh and update of the rolloverbuttonhandler
		}
	}

	/// <summary>
	/// Unity calls this when a press and release happen over this collider. It reacts only in game
	/// mode, for empty slots, while the base is not under attack and tutorial taps are not locked.
	/// </summary>
	public void OnMouseUpAsButton()
	{
		if (BaseController.ControllerMode == BaseControllerMode.MODE_GAME 
			&& !BaseController.IsBaseUnderAttack()
			&& BaseController.SlotList[Id].BuildingType == BaseBuildingType.BUILDING_NONE
			&& !BaseController.GetIsTutorialTapLocked())
		{
			
			bool MouseUpIsNotOverGUI = false;
			// The UI check uses the single touch's finger id, or the mouse when there are no
			// touches; with two or more touches the tap is ignored.
			if (Input.touchCount == 1) {
				MouseUpIsNotOverGUI = !EventSystem.current.IsPointerOverGameObject (Input.GetTouch (0).fingerId);
			} else if(Input.touchCount == 0) {
				MouseUpIsNotOverGUI = !EventSystem.current.IsPointerOverGameObject ();
			}

			if (MouseUpIsNotOverGUI) {
				AddressTapOnSlot();

			} else {
				PointerEventData pointer = new PointerEventData(EventSystem.current);
				pointer.position = Input.mousePosition;
				List<RaycastResult> raycastResults = new List<RaycastResult>();
				EventSystem.current.RaycastAll(pointer, raycastResults);
				if (raycastResults.Count > 0) {
					foreach (var go in raycastResults) {
					}
				}
			}
		}
	}

	public void ResetSetIsSelected()
	{
		if (IsSelected) {
			SetIsSelected (false);
		}
	}

	/// <summary>
	/// True when the player is within ProximityValue of the slot's position, with the boundary
	/// counted as inside.
	/// </summary>
	public bool ProximityCheck(Vector3 PlayerPosition)
	{
		if (Vector3.Distance (PlayerPosition, this.gameObject.transform.position) <= ProximityValue) {
			return true;
		} else
			return false;
	}
}
