using System;

/// <summary>
/// Base-building config row: a strength by level - the attackers' strength at a player level, or a
/// defence building's strength at its level.
/// </summary>
[Serializable]
public class BaseAttackAndDefenceParam
{
	public int Level;
	public float Strength;
}
