/*
 * Fills a token widget from the specs looked up for the id: rarity text, the amount shown as a
 * percentage, and colours. The glow is shown for every id except POINTS. Text colours are the
 * medium colour lightened by 0.25 per channel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventTokenHandler : MonoBehaviour {
	public Image FrameImage;
	public Image HighliteImage;
	public Text AmountText;
	public Text RarityText;
	public GameObject Glow;

	public void SetUp(PriceListIds TokenId, int Amount)
	{
		PriceListSpecs tokenSpecs = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(TokenId);
		RarityText.text = tokenSpecs.getRarityString();
		AmountText.text = Amount + "%";
		Glow.SetActive(false);
		if (TokenId != PriceListIds.POINTS)
		{
			Glow.SetActive(true);
		}

		FrameImage.color = tokenSpecs.mediumColor;
		AmountText.color = (tokenSpecs.mediumColor + new Color(0.25f, 0.25f, 0.25f));
		RarityText.color = (tokenSpecs.mediumColor + new Color(0.25f, 0.25f, 0.25f));
		HighliteImage.color = tokenSpecs.lightColor;
		Glow.GetComponent<Image>().color = tokenSpecs.lightColor;
	}
}
