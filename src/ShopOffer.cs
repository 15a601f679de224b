/*
 * Serializable data for one shop offer, bundling shop items under a name and prefab name, with two
 * fields hidden from the Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

[Serializable]
public class ShopOffer
{
    [HideInInspector]
    public string TransactionIdSuffix;
    public suffix ProductSuffix;
    public string Name;
    [HideInInspector]
    public int DiscountPercentage;
    public string Rendered3DPrefabName;
    public List<ShopItem> ShopItems = new List<ShopItem>();
}
