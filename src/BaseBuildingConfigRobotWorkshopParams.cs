using System;

/// <summary>
/// Base-building config row: what a robot workshop (BUILDING_STANDARD_E) level gives the robot
/// buddy in game.
/// </summary>
[Serializable]
public class BaseBuildingConfigRobotWorkshopParams
{
	public int Level;
	public float DamageBoost;
	public float HPBoost;
	public int VisualTier;
}
