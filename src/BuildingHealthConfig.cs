using System;

/// <summary>
/// Base-building config row: a building level's maximum health.
/// </summary>
[Serializable]
public class BuildingHealthConfig
{
	public int Level;
	public float MaxHealth = 100f;
}
