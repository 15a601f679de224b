/**
 * Base building configuration.
 * 
 * Attach it to a scene singleton.
 * 
 * The script contains configuration used during the game play
 * for attacks, automatic battles, and attack rewards.
 */
using UnityEngine;
using System;

public class BaseBuildingConfig : MonoBehaviour
{
	public string StandardSlotPrefabPath;
	public string DefenceSlotPrefabPath;
	public string DroneSlotPrefabPath;
	public string EnemyCapsulePrefabPath;

	public string DisabledBuildingFXAddOnPrefabPath;
	public Vector3 DisabledBuildingFXAddOnPrefabPosition;

	public Material BaseInMenuOverrideMaterial;

	public Vector3 BaseCenter = new Vector3 (50.0f, 0.0f, 75.0f);

	public Vector3[] EnemyCapsuleSpawnPoints;
	public Vector3[] EnemyCapsuleSpawnPointsForTutorial;

	public Vector3 BasePlayerSpawnPoint = new Vector3 (40.0f, 0.0f, 40.0f);

	public ResourceAmountConfig[] MaximumResourceCapacity;

	public Vector3 BaseInMenuSlotsPositionOffset;

	/// <summary>
	/// Set by the first instance to wake. Any later copy destroys its own GameObject in Awake.
	/// </summary>
	private static BaseBuildingConfig instance;

	public Vector3 BuildingScale;

	/// <summary>
	/// Hidden in the inspector because ReadSwrveConfiguration overwrites it at startup. It falls
	/// back to 7 when SWRVE has no value.
	/// </summary>
	[HideInInspector]
	public int BaseBuildingUnlockLevel;

	[Header("Slots")]
	public SlotConfig[] SlotsConfiguration;

	[Header("Buildings")]
	public BuildingConfig[] BuildingsConfiguration;

	[Header("Building To Ingame Params")]
	public BaseBuildingConfigArmoryBuildingParams[] ArmoryIngameParams;
	public BaseBuildingConfigRobotWorkshopParams[] RobotWorkshopIngameParams;
	public BaseBuildingConfigCoinDropBonusParams[] CoinDropBonusIngameParams;

	[Header("Attacks")]
	[Tooltip("Expected Format HH:MM")]
	public string[] AttackHours;
	[Tooltip("The list must have exactly the same number of elements as Attack Hours to be used")]
	public BaseAttackEnemiesConfig[] AttackConfigOverride;
	public TimeUnit AttackTimeUnit;
	public int AttackTimeLength;
	public TimeUnit MinimumAttackGapTimeUnit;
	public int MinimumAttackGapTimeValue;

	[SerializeField][Tooltip("Maximum number of enemies in attack")]
	public AnimationCurve enemiesLimitCurve;

	[SerializeField][Tooltip("Number Of Capsules at Once")]
	public AnimationCurve capsulesDroppedAtOnceCurve;

	[SerializeField][Tooltip("Number of small enemies spawned in one wave")]
	public AnimationCurve smallEnemiesPerWaveCurve;

	[SerializeField][Tooltip("Number of large enemies spawned in one wave")]
	public AnimationCurve largeEnemiesPerWaveCurve;

	[SerializeField][Tooltip("Number of small enemies spawned close to the large one")]
	public AnimationCurve smallEnemiesPerGroupCurve;

	[SerializeField][Tooltip("Number of Enemies left to trigger Next Wave")]
	public AnimationCurve numberOfEnemiesLeftToTriggerNextWave;

	[SerializeField][Tooltip("Time interval between waves")]
	public AnimationCurve waveIntervalCurve;

	[SerializeField][Tooltip("Enemy Health Multiplier")]
	public AnimationCurve enemyHealthMultiplier;

	[SerializeField][Tooltip("Enemy Damage Multiplier")]
	public AnimationCurve enemyDamageMultiplier;

	[Header("Attack And Defence Auto Parameters")]
	public BaseAttackAndDefenceParam[] AttackParamsTable;
	public BaseAttackAndDefenceParam[] DefenceParamsTable;

	[Header("Defence Rewards")]
	public BaseAttackRewardTableElement[] RewardsTable;

	[SerializeField][Tooltip("Defence XP Reward Curve")]
	public AnimationCurve DefenceXpRewardCurve;

	[Header("Other")]
	public TimeUnit DroneActivityTimeUnit;
	public int DroneActivityTimeLength;

	public int TutorialStandardSlotId = -1;
	public int TutorialDefenceSlotId = -1;

	public float ActiveDefenceRewardMultiplier = 2.0f;

	/// <summary>
	/// Returns null until some instance has run Awake.
	/// </summary>
	public static BaseBuildingConfig Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// The instance is assigned before the SWRVE read and the caching, because both reach
	/// BuildingsConfiguration through Instance. The SWRVE overrides run first, so the level arrays
	/// built by CacheBuildingConfigs are filled from lists that are already updated.
	/// </summary>
	void Awake()
	{
		if (instance != null && instance != this)
		{
			// Destroys the whole duplicate GameObject, not just this component.
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			ReadSwrveConfiguration();
			CacheBuildingConfigs();

			// Fires on every level change, but it schedules the one-day notification only when the
			// new level equals BaseBuildingUnlockLevel exactly.
			GameData.Instance.PlayerLevelChanged += () =>
			{
				if (GameData.Instance.getPlayerLevel() == BaseBuildingUnlockLevel)
				{
					PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_UNLOCKED, TimeSpan.FromDays(1), "Space Pioneer", Localizer.text("MESSAGE_27"));
				}
			};
		}
	}

	/// <summary>
	/// Matches substrings in the order listed, and the first hit wins. For example,
	/// "BuildCost_CoinsMint" gives BUILDING_STANDARD_C. A name with none of the substrings gives
	/// BUILDING_NONE, which both readers treat as "skip".
	/// </summary>
	private BaseBuildingType GetSwrveToBuildType(string SwrveBuildingName)
	{
		if (SwrveBuildingName.Contains("ArmorWorkshop"))
		{
			return BaseBuildingType.BUILDING_STANDARD_A;
		}
		if (SwrveBuildingName.Contains("CrystalsGenerator"))
		{
			return BaseBuildingType.BUILDING_STANDARD_B;
		}
		if (SwrveBuildingName.Contains("CoinsMint"))
		{
			return BaseBuildingType.BUILDING_STANDARD_C;
		}
		if (SwrveBuildingName.Contains("ResearchLab"))
		{
			return BaseBuildingType.BUILDING_STANDARD_D;
		}
		if (SwrveBuildingName.Contains("RobotWorkshop"))
		{
			return BaseBuildingType.BUILDING_STANDARD_E;
		}
		if (SwrveBuildingName.Contains("CrystalsStorage"))
		{
			return BaseBuildingType.BUILDING_STANDARD_F;
		}

		return BaseBuildingType.BUILDING_NONE;
	}

	/// <summary>
	/// Reads per-level crystal costs from the SWRVE "BaseBuilding" resource. The default is a
	/// one-element array, and any array of one element or fewer changes nothing. A building is
	/// updated only if its type matches and its BuildPrices count equals the array length; entry y
	/// goes to the price with Level y+1. Example: [100, 250, 600] with multiplier 1.5 sets levels 1
	/// to 3 to 150, 375 and 900.
	/// </summary>
	private void ReadBuildCostForSwrveBuildingAttribute(string AttributeName, float Multiplier)
	{
		BaseBuildingType buildingType = GetSwrveToBuildType(AttributeName);

		if (buildingType == BaseBuildingType.BUILDING_NONE)
		{
			return;
		}

		int[] readAttributes = SWRVE.GetResourceAttributeArray("BaseBuilding", AttributeName, new int[1]);
		if (readAttributes.Length <= 1)
		{
			return;
		}

		for (int i = 0; i < Instance.BuildingsConfiguration.Length; i++)
		{
			BuildingConfig currConfig = Instance.BuildingsConfiguration[i];
			if (currConfig.Type != buildingType)
			{
				continue;
			}
			if (currConfig.BuildPrices.Count != readAttributes.Length)
			{
				continue;
			}

			for (int y = 0; y < readAttributes.Length; y++)
			{
				for (int j = 0; j < currConfig.BuildPrices.Count; j++)
				{
					if (currConfig.BuildPrices[j].Level == y + 1)
					{
						currConfig.BuildPrices[j].CrystalAmount = Mathf.RoundToInt((float)readAttributes[y] * Multiplier);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each entry has the form "&lt;amount&gt;_&lt;unit&gt;", where the unit is S, M, H or D. Any
	/// other unit letter falls back to minutes. An entry that doesn't split into exactly two parts,
	/// or whose amount is not a positive integer, is skipped and leaves that level's time
	/// unchanged. Like the cost reader, it requires the building's BuildPrices count to match the
	/// entry count.
	/// </summary>
	private void ReadBuildTimeForSwrveBuildingAttribute(string AttributeName, float Multiplier)
	{
		BaseBuildingType buildingType = GetSwrveToBuildType(AttributeName);

		if (buildingType == BaseBuildingType.BUILDING_NONE)
		{
			return;
		}

		string[] readAttributes = SWRVE.GetResourceAttributeArray("BaseBuilding", AttributeName, new string[1] { string.Empty });
		if (readAttributes.Length <= 1)
		{
			return;
		}

		for (int i = 0; i < Instance.BuildingsConfiguration.Length; i++)
		{
			BuildingConfig currConfig = Instance.BuildingsConfiguration[i];
			if (currConfig.Type != buildingType)
			{
				continue;
			}

			if (currConfig.BuildPrices.Count != readAttributes.Length)
			{
				continue;
			}

			for(int y = 0; y < readAttributes.Length; y++)
			{
				TimeUnit readTimeUnit = TimeUnit.TIMEUNIT_MINUTE;

				string[] readData = readAttributes[y].Split('_');
				if (readData.Length != 2)
				{
					continue;
				}
				if (readData[1] == "S")
				{
					readTimeUnit = TimeUnit.TIMEUNIT_SECOND;
				}
				else if (readData[1] == "M")
				{
					readTimeUnit = TimeUnit.TIMEUNIT_MINUTE;
				}
				else if (readData[1] == "H")
				{
					readTimeUnit = TimeUnit.TIMEUNIT_HOUR;
				}
				else if (readData[1] == "D")
				{
					readTimeUnit = TimeUnit.TIMEUNIT_DAY;
				}

				// This initial value is always replaced by TryParse.
				int readValue = 1;
				if (!int.TryParse(readData[0], out readValue) || readValue <= 0)
				{
					continue;
				}

				for (int j = 0; j < currConfig.BuildTimes.Count; j++)
				{
					if (currConfig.BuildTimes[j].Level == y + 1)
					{
						currConfig.BuildTimes[j].TimeUnit = readTimeUnit;
						// Mathf.RoundToInt rounds halves to even. For example, "45_S" with
						// multiplier 0.5 gives 22.5, which becomes 22 seconds, while "30_M" gives
						// 15 minutes.
						currConfig.BuildTimes[j].TimeUnitsAmount = Mathf.RoundToInt((float)readValue * Multiplier);
					}
				}
			}
		}
	}

	/// <summary>
	/// Attribute names are formed as "BuildCost_" or "BuildTime_" plus a building name. Both
	/// multipliers default to 1.0, so a missing multiplier leaves the SWRVE values unscaled.
	/// </summary>
	private void ReadSwrveConfiguration()
	{
		BaseBuildingUnlockLevel = SWRVE.GetResourceAttribute<int>("BaseBuilding", "BaseBuildingUnlockLevel", 7);

		string[] buildingNames = { "ArmorWorkshop", "CrystalsGenerator", "CoinsMint", "RobotWorkshop", "CrystalsStorage" };

		float buildCostMultipler = SWRVE.GetResourceAttribute<float>("BaseBuilding", "BuildCost_Multiplier", 1.0f);
		foreach (string currBuilding in buildingNames)
		{
			ReadBuildCostForSwrveBuildingAttribute("BuildCost_" + currBuilding, buildCostMultipler);
		}

		float buildTimeMultipler = SWRVE.GetResourceAttribute<float>("BaseBuilding", "BuildTime_Multiplier", 1.0f);
		foreach (string currBuilding in buildingNames)
		{
			ReadBuildTimeForSwrveBuildingAttribute("BuildTime_" + currBuilding, buildTimeMultipler);
		}
	}

	/// <summary>
	/// Copies each enabled building's level lists into arrays indexed by Level - 1, so later
	/// lookups by level are direct. For example, list levels {2, 1, 3} become [L1, L2, L3]. Levels
	/// must run from 1 to the list count with no repeats. A Level of 0 or above the count throws,
	/// and a repeated level overwrites one slot and leaves another null. Disabled buildings get no
	/// arrays.
	/// </summary>
	private void CacheBuildingConfigs()
	{
		int configIndex = 0;
		// foreach gives no index, so configIndex tracks the position, and the arrays are written
		// through the Instance array element.
		foreach (BuildingConfig building in Instance.BuildingsConfiguration)
		{
			if (building.Enabled)
			{
				Instance.BuildingsConfiguration[configIndex].BuildLevelsAsArray = new BuildingLevelConfig[building.BuildLevels.Count];
				foreach (var buildingLevel in building.BuildLevels)
				{
					Instance.BuildingsConfiguration[configIndex].BuildLevelsAsArray[buildingLevel.Level - 1] = buildingLevel;
				}

				Instance.BuildingsConfiguration[configIndex].BuildTimesAsArray = new BuildingTimeConfig[building.BuildTimes.Count];
				foreach (var buildingTime in building.BuildTimes)
				{
					Instance.BuildingsConfiguration[configIndex].BuildTimesAsArray[buildingTime.Level - 1] = buildingTime;
				}

				Instance.BuildingsConfiguration[configIndex].BuildPricesAsArray = new BuildingPriceConfig[building.BuildPrices.Count];
				foreach (var buildingPrice in building.BuildPrices)
				{
					Instance.BuildingsConfiguration[configIndex].BuildPricesAsArray[buildingPrice.Level - 1] = buildingPrice;
				}

				Instance.BuildingsConfiguration[configIndex].GrindLevelsAsArray = new BuildingGrindConfig[building.GrindLevels.Count];
				foreach (var buildingGrind in building.GrindLevels)
				{
					Instance.BuildingsConfiguration[configIndex].GrindLevelsAsArray[buildingGrind.Level - 1] = buildingGrind;
				}

				Instance.BuildingsConfiguration[configIndex].HealthLevelsAsArray = new BuildingHealthConfig[building.HealthLevels.Count];
				foreach (var buildingHealth in building.HealthLevels)
				{
					Instance.BuildingsConfiguration[configIndex].HealthLevelsAsArray[buildingHealth.Level - 1] = buildingHealth;
				}

				Instance.BuildingsConfiguration[configIndex].AttackLevelsAsArray = new BuildingAttackConfig[building.AttackLevels.Count];
				foreach (var buildingAttack in building.AttackLevels)
				{
					Instance.BuildingsConfiguration[configIndex].AttackLevelsAsArray[buildingAttack.Level - 1] = buildingAttack;
				}

				Instance.BuildingsConfiguration[configIndex].StorageLevelsAsArray = new BuildingStorageConfig[building.StorageLevels.Count];
				foreach (var buildingStorage in building.StorageLevels)
				{
					Instance.BuildingsConfiguration[configIndex].StorageLevelsAsArray[buildingStorage.Level - 1] = buildingStorage;
				}
			}
			// Incremented outside the Enabled check, so the index stays aligned with the array
			// even when disabled entries are skipped.
			++configIndex;
		}
	}

	void OnDrawGizmos()
	{
	}

	/// <summary>
	/// A simulated attack uses the tutorial points only when that array is non-empty. Otherwise it
	/// uses the regular spawn points.
	/// </summary>
	public Vector3[] GetEnemySpawnPoints(bool Simulated)
	{
		if (Simulated)
		{
			if (EnemyCapsuleSpawnPointsForTutorial.Length > 0)
			{
				return EnemyCapsuleSpawnPointsForTutorial;
			}
		}
		return EnemyCapsuleSpawnPoints;
	}
}
