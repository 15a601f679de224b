/*
 * Sets a currency icon and amount label: only the exact ID "HC" gets the HC sprite, and any other
 * ID falls back to the SC sprite; a null ID throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyDisplay : MonoBehaviour
{
    public Sprite HCSprite;
    public Sprite SCSprite;
    public Text AmountText;
    public Image Icon;

    public void SetDisplayedCurrency(string currencyID, int currencyAmount)
    {
        if (currencyID.Equals("HC"))
        {
            Icon.sprite = HCSprite;
        }
        else
        {
            Icon.sprite = SCSprite;
        }

        AmountText.text = currencyAmount.ToString();
    }
}
