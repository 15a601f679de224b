using System;

/// <summary>
/// Base-building config row: what building a level costs in coins and crystals.
/// </summary>
[Serializable]
public class BuildingPriceConfig
{
	public int Level;
	public int CoinAmount;
	public int CrystalAmount;
}
