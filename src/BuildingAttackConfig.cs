using System;

/// <summary>
/// Base-building config row: a defence building level's shot strength.
/// </summary>
[Serializable]
public class BuildingAttackConfig
{
	public int Level;
	public float Strength = 5f;
}
