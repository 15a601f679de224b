// Base-building config row: one build level a building can reach.
using System;

[Serializable]
public class BuildingLevelConfig
{
	public int Level;
}
