/*
 * Awake builds one navigation dot per defined campaign chapter, the template plus clones.
 * SetChapter highlights the current chapter's dot and hides the left arrow on chapter 1. Beyond
 * the defined chapters, it swaps the dot strip for the endless indicator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChaptersNavigationDots : MonoBehaviour
{
	public Image DotTemplate;

	public Transform DotsParent;

	public GameObject DotsLeftArrow;

	public GameObject DotsRightArrow;

	public GameObject NavigationDots;

	public GameObject NavigationEndless;

	private List<NavigationDot> dots;

	public void Awake()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		dots = new List<NavigationDot>();
		dots.Add(DotTemplate.GetComponent<NavigationDot>());
		int definedChaptersAmount = campaign.GetDefinedChaptersAmount();
		for (int i = 0; i < definedChaptersAmount - 1; i++)
		{
			dots.Add(Object.Instantiate(DotTemplate, DotsParent).GetComponent<NavigationDot>());
		}
		for (int j = 0; j < dots.Count; j++)
		{
			dots[j].name = "Dot " + (j + 1);
		}
	}

	public void SetChapter(int chapterNumber)
	{
		// Chapters past the last dot are clamped to it. For example, with 5 dots, chapter 7
		// highlights dot 5.
		int highlightedDotNumber = Mathf.Min(chapterNumber, dots.Count);
		for (int i = 0; i < dots.Count; i++)
		{
			dots[i].SetActive(highlightedDotNumber == i + 1);
		}
		bool isDefinedChapter = chapterNumber <= GameData.Instance.getCampaign().GetDefinedChaptersAmount();
		NavigationDots.SetActive(isDefinedChapter);
		NavigationEndless.SetActive(!isDefinedChapter);
		DotsLeftArrow.SetActive(chapterNumber != 1);
	}
}
