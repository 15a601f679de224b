using System;

/// <summary>
/// Base-building config row: the coin drop bonus of a coin mint (BUILDING_STANDARD_C) level.
/// </summary>
[Serializable]
public class BaseBuildingConfigCoinDropBonusParams
{
	public int Level;
	public float CoinDropBonus;
}
