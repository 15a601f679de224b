/*
 * On start, writes the linked shop item's coin amount into this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopOfferCurrencyAmount : MonoBehaviour
{
    public ShopItem ShopItem;

    public virtual void Start()
    {
        GetComponent<Text>().text = ShopItem.CoinsAmount.ToString();
    }
}
