using System;

/// <summary>
/// Base-building config row: a building level's production - AmountPerTime of the building's
/// resource every TimeUnitsAmount units of TimeUnit.
/// </summary>
[Serializable]
public class BuildingGrindConfig
{
	public int Level;
	public TimeUnit TimeUnit = TimeUnit.TIMEUNIT_MINUTE;
	public int TimeUnitsAmount = 1;
	public float AmountPerTime;
}
