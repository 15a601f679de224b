using System;

/// <summary>
/// From PlayerLevel on (until the next entry's level), a dropped coin is small, medium or large with
/// odds in proportion to these weights.
/// </summary>
[Serializable]
public class CoinsValueAtPlayerLevel
{
    public int PlayerLevel;
    public int SmallCoinFrequency;
    public int MediumCoinFrequency;
    public int LargeCoinFrequency;
}
