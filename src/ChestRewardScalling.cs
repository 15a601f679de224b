/*
 * Serializable record of five integers grouping chest reward amounts with a level and a planet
 * number.
 */
using UnityEngine;
using System;

[Serializable()]
public class ChestRewardScalling
{
    public int PioneerLevel;
    public int PlanetNumber;
    public int DisplayedCardsAmount;
    public int CoinsAmount;
    public int TotalTokenAmount;
}
