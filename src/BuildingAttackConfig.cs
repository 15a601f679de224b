// Base-building config row: a defence building level's shot strength.
using System;

[Serializable]
public class BuildingAttackConfig
{
	public int Level;
	public float Strength = 5f;
}
