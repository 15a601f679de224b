/*
 * Fills the offer header and one description line per shop item; surplus lines are hidden and
 * items beyond the array are not shown. A line with a currency icon shows its first child as that
 * icon, shifts 10 units left and lets its ContentSizeFitter size it. Without an icon the fitter is
 * off and the width is fixed at 750. Literal \N sequences become line breaks.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shop3DOfferUIHandler : MonoBehaviour
{
	public Text HeaderText;
	public Text[] DescriptionTexts;

	public void SetDisplayedOffer(ShopOffer displayedOffer)
	{
		HeaderText.text = Localizer.text(displayedOffer.Name);
		for(int i = 0; i < DescriptionTexts.Length; ++i)
		{
			bool isValid = i < displayedOffer.ShopItems.Count;
			DescriptionTexts[i].gameObject.SetActive(isValid);
			if (isValid)
			{
				DescriptionTexts[i].text = displayedOffer.ShopItems[i].GetLocalizedDescription().Replace("\\N", "\n");
				bool shouldShowIcon = displayedOffer.ShopItems[i].CurrencyIcon != null;
				DescriptionTexts[i].transform.GetChild(0).gameObject.SetActive(shouldShowIcon);
				DescriptionTexts[i].transform.localPosition = new Vector3(shouldShowIcon ? -10.0f : 0.0f, DescriptionTexts[i].transform.localPosition.y, DescriptionTexts[i].transform.localPosition.z);
				DescriptionTexts[i].GetComponent<ContentSizeFitter>().enabled = shouldShowIcon;
				if (shouldShowIcon)
				{
					DescriptionTexts[i].transform.GetChild(0).GetComponent<Image>().sprite = displayedOffer.ShopItems[i].CurrencyIcon;
				}
				else
				{
					RectTransform transfo = DescriptionTexts[i].GetComponent<RectTransform>();
					transfo.sizeDelta = new Vector2(750.0f, transfo.sizeDelta.y);
				}
			}
		}
	}//SetDisplayedOffer()
}
