using System;

/// <summary>
/// Base-building config row: one build level a building can reach.
/// </summary>
[Serializable]
public class BuildingLevelConfig
{
	public int Level;
}
