using System;

/// <summary>
/// Base-building config row: what defending the base once is worth at a player level (coins and
/// crystals).
/// </summary>
[Serializable]
public class BaseAttackRewardTableElement
{
	public int PlayerLevel;
	public int SC;
	public int Resource;
}
