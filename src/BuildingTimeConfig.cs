using System;

/// <summary>
/// Base-building config row: how long building a level takes (TimeUnitsAmount units of TimeUnit).
/// </summary>
[Serializable]
public class BuildingTimeConfig
{
	public int Level;
	public TimeUnit TimeUnit = TimeUnit.TIMEUNIT_MINUTE;
	public int TimeUnitsAmount;
}
