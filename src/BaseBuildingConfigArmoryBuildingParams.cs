using System;

/// <summary>
/// Base-building config row: what an armory (BUILDING_STANDARD_A) level gives the player in game.
/// </summary>
[Serializable]
public class BaseBuildingConfigArmoryBuildingParams
{
	public int Level;
	public float XPBoost;
	public float HPBoost;
	public int VisualTier;
}
