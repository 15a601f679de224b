using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base-building config of one building type: the slot kind it stands on, its levels (prefabs,
/// build prices and times, production, health, attack, storage) and the per-level arrays
/// BaseBuildingConfig caches from those lists.
/// </summary>
[Serializable]
public class BuildingConfig
{
	public bool Enabled = true;
	public BaseBuildingType Type = BaseBuildingType.BUILDING_NONE;
	public BaseSlotType SlotType = BaseSlotType.TYPE_PRODUCTION;
	public string Name;
	public string Description;
	public int MaximumBuildLevel;

	// The resource the building produces (WASTEAMOUNT_NONE: it produces nothing).
	public BuildingResourceType GrindType = BuildingResourceType.WASTEAMOUNT_NONE;

	// Resource path of the building prefab per level, index level-1; a path of 3 characters or fewer means "no prefab".
	public string[] BuildingPrefabsPaths = new string[0];
	public Material BuildingInProgressMaterial;
	public GameObject BuildingDestroyedPrefab;

	public List<BuildingLevelConfig> BuildLevels = new List<BuildingLevelConfig>();
	public List<BuildingTimeConfig> BuildTimes = new List<BuildingTimeConfig>();
	public List<BuildingPriceConfig> BuildPrices = new List<BuildingPriceConfig>();
	public List<BuildingGrindConfig> GrindLevels = new List<BuildingGrindConfig>();
	public List<BuildingHealthConfig> HealthLevels = new List<BuildingHealthConfig>();
	public List<BuildingAttackConfig> AttackLevels = new List<BuildingAttackConfig>();
	public List<BuildingStorageConfig> StorageLevels = new List<BuildingStorageConfig>();

	// Filled by BaseBuildingConfig from the lists above, indexed by level-1.
	[NonSerialized] public BuildingLevelConfig[] BuildLevelsAsArray = new BuildingLevelConfig[0];
	[NonSerialized] public BuildingTimeConfig[] BuildTimesAsArray = new BuildingTimeConfig[0];
	[NonSerialized] public BuildingPriceConfig[] BuildPricesAsArray = new BuildingPriceConfig[0];
	[NonSerialized] public BuildingGrindConfig[] GrindLevelsAsArray = new BuildingGrindConfig[0];
	[NonSerialized] public BuildingHealthConfig[] HealthLevelsAsArray = new BuildingHealthConfig[0];
	[NonSerialized] public BuildingAttackConfig[] AttackLevelsAsArray = new BuildingAttackConfig[0];
	[NonSerialized] public BuildingStorageConfig[] StorageLevelsAsArray = new BuildingStorageConfig[0];
}
