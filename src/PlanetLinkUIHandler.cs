/*
 * Draws the link line leading to a mission fully opaque when that mission's level is available,
 * and at 0.2 alpha otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlanetLinkUIHandler : MonoBehaviour
{
	public Image LineImage;

	private RectTransform rectTransform;

	protected void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	public void SetEndMission(int missionNumber)
	{
        GalaxyCampaign galaxyCampaign = GameData.Instance.getCampaign();
		// Turns the one-based mission number into a zero-based level index; only alpha changes,
		// the other color channels are kept.
		bool level = GameData.Instance.isLevelAvailable(missionNumber - 1);
		Color color = LineImage.color;
		if (level)
		{
			color.a = 1f;
		}
		else
		{
			color.a = 0.2f;
		}
		LineImage.color = color;
	}

	public RectTransform GetRectTransform()
	{
		return this.rectTransform;
	}
}
