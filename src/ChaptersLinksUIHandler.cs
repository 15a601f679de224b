using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws up to four links between neighbouring chapters, from the last planet of one chapter to the
/// first planet of the next, across the side-by-side map pages.
/// </summary>
public class ChaptersLinksUIHandler : MonoBehaviour
{
	public RectTransform ChaptersLinkTemplate;

	private List<RectTransform> ChaptersLinks;

	private Vector2 mapElementsOffset;

	private Vector2 mapWidth;

	private void Awake()
	{
		ChaptersLinks = new List<RectTransform>();
		ChaptersLinks.Add(ChaptersLinkTemplate);
		// The template is the first link, so three copies are made to reach four links.
		for (int i = 0; i < 4; i++)
		{
			if (i < 3)
			{
				ChaptersLinks.Add(Object.Instantiate(ChaptersLinkTemplate, ChaptersLinkTemplate.parent));
			}
			ChaptersLinks[i].name = "ChapterLink" + (i + 1);
		}
	}

	public void SetLinksPositions(int chapterNumber)
	{
		// Edge positions are computed for the current chapter and two chapters on each side.
		// Chapters below 1 yield null.
		Vector2[] chapterEdgePlanetsPositions = GetChapterEdgePlanetsPositions(chapterNumber - 2);
		Vector2[] chapterEdgePlanetsPositions2 = GetChapterEdgePlanetsPositions(chapterNumber - 1);
		Vector2[] chapterEdgePlanetsPositions3 = GetChapterEdgePlanetsPositions(chapterNumber);
		Vector2[] chapterEdgePlanetsPositions4 = GetChapterEdgePlanetsPositions(chapterNumber + 1);
		Vector2[] chapterEdgePlanetsPositions5 = GetChapterEdgePlanetsPositions(chapterNumber + 2);
		bool flag = chapterEdgePlanetsPositions != null;
		bool flag2 = chapterEdgePlanetsPositions2 != null;
		bool flag3 = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber - 1);
		bool flag4 = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber);
		bool flag5 = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber + 1);
		bool flag6 = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber + 2);
		ChaptersLinks[0].gameObject.SetActive(flag && flag3);
		ChaptersLinks[1].gameObject.SetActive(flag2 && flag4);
		// Links ahead of the current chapter depend only on discovery, so discovering a chapter
		// must imply that it exists.
		ChaptersLinks[2].gameObject.SetActive(flag5);
		ChaptersLinks[3].gameObject.SetActive(flag6);
		if (flag && flag3)
		{
			// Each page sits one map width apart, so earlier chapters are shifted left and later
			// ones right by whole widths.
			setLinkPosition(0, chapterEdgePlanetsPositions[1] - mapWidth - mapWidth, chapterEdgePlanetsPositions2[0] - mapWidth);
		}
		if (flag2 && flag4)
		{
			setLinkPosition(1, chapterEdgePlanetsPositions2[1] - mapWidth, chapterEdgePlanetsPositions3[0]);
		}
		if (flag5)
		{
			setLinkPosition(2, chapterEdgePlanetsPositions3[1], chapterEdgePlanetsPositions4[0] + mapWidth);
		}
		if (flag6)
		{
			setLinkPosition(3, chapterEdgePlanetsPositions4[1] + mapWidth, chapterEdgePlanetsPositions5[0] + mapWidth + mapWidth);
		}
	}

	private void setLinkPosition(int linkIndex, Vector2 positionA, Vector2 positionB)
	{
		Vector2 vector = (positionA + positionB) * 0.5f;
		float num = Vector2.Distance(positionA, positionB);
		float num2 = Vector2.Angle(positionB - positionA, Vector2.right);
		if (Vector3.Cross(positionB - positionA, Vector2.right).z > 0f)
		{
			num2 = 360f - num2;
		}
		// The 50 units trimmed from the link keep it off the planet icons. The z of 500 pushes it
		// behind the other map elements.
		ChaptersLinks[linkIndex].sizeDelta = new Vector2(num - 50f, ChaptersLinks[linkIndex].sizeDelta.y);
		ChaptersLinks[linkIndex].rotation = Quaternion.Euler(0f, 0f, num2);
		ChaptersLinks[linkIndex].localPosition = new Vector3(vector.x, vector.y, 500f);
	}

	public Vector2[] GetChapterEdgePlanetsPositions(int chapterNumber)
	{
		if (chapterNumber < 1)
		{
			return null;
		}
		Vector2[] planetsLocalPositions = ChapterMapUIHandler.GetPlanetsLocalPositions(chapterNumber);
		// Returns the first and last planet positions, shifted into the shared parent's space.
		Vector2 vector = planetsLocalPositions[0] + mapElementsOffset;
		Vector2 vector2 = planetsLocalPositions[planetsLocalPositions.Length - 1] + mapElementsOffset;
		return new Vector2[2] { vector, vector2 };
	}

	public void SetMapElementsOffset(Vector2 elementsOffset)
	{
		mapElementsOffset = elementsOffset;
	}

	public void SetMapSize(Vector2 size)
	{
		mapWidth = new Vector2(size.x, 0f);
	}

	public void SetSimplifiedApperance()
	{
		for (int i = 0; i < ChaptersLinks.Count; i++)
		{
			ChaptersLinks[i].gameObject.SetActive(false);
		}
	}
}
