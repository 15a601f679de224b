/*
 * Draws up to four link bars between neighbouring chapters on a horizontal strip of five chapter
 * maps, from two chapters back to two ahead, each map shifted by one map width. Edge-planet
 * positions are recomputed through ChapterMapUIHandler.GetPlanetsLocalPositions and shifted by the
 * offset from SetMapElementsOffset. SetMapSize and SetMapElementsOffset have to be called before
 * SetLinksPositions. Awake pools the links as the template plus three clones.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChaptersLinksUIHandler : MonoBehaviour
{
	public RectTransform ChaptersLinkTemplate;

	private List<RectTransform> ChaptersLinks;

	private Vector2 mapElementsOffset;

	/// <summary>
	/// Only x is stored, with y held at zero, so adding it shifts a position exactly one map to the
	/// right.
	/// </summary>
	private Vector2 mapWidth;

	private void Awake()
	{
		ChaptersLinks = new List<RectTransform>();
		ChaptersLinks.Add(ChaptersLinkTemplate);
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
		Vector2[] secondPreviousEdges = GetChapterEdgePlanetsPositions(chapterNumber - 2);
		Vector2[] previousEdges = GetChapterEdgePlanetsPositions(chapterNumber - 1);
		Vector2[] currentEdges = GetChapterEdgePlanetsPositions(chapterNumber);
		Vector2[] nextEdges = GetChapterEdgePlanetsPositions(chapterNumber + 1);
		Vector2[] secondNextEdges = GetChapterEdgePlanetsPositions(chapterNumber + 2);
		bool hasSecondPrevious = secondPreviousEdges != null;
		bool hasPrevious = previousEdges != null;
		bool isPreviousDiscovered = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber - 1);
		bool isCurrentDiscovered = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber);
		bool isNextDiscovered = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber + 1);
		bool isSecondNextDiscovered = GameData.Instance.getCampaign().IsChapterDiscovered(chapterNumber + 2);
		// Link 0 joins chapters n-2 and n-1, link 1 joins n-1 and n, link 2 joins n and n+1, and
		// link 3 joins n+1 and n+2. Each shows when its later chapter is discovered, and the first
		// two also need their earlier chapter to exist.
		ChaptersLinks[0].gameObject.SetActive(hasSecondPrevious && isPreviousDiscovered);
		ChaptersLinks[1].gameObject.SetActive(hasPrevious && isCurrentDiscovered);
		ChaptersLinks[2].gameObject.SetActive(isNextDiscovered);
		ChaptersLinks[3].gameObject.SetActive(isSecondNextDiscovered);
		if (hasSecondPrevious && isPreviousDiscovered)
		{
			// Each chapter's positions are shifted by its distance from the current map, two
			// widths to the left for chapter n-2, so the link spans the gap between maps.
			setLinkPosition(0, secondPreviousEdges[1] - mapWidth - mapWidth, previousEdges[0] - mapWidth);
		}
		if (hasPrevious && isCurrentDiscovered)
		{
			setLinkPosition(1, previousEdges[1] - mapWidth, currentEdges[0]);
		}
		if (isNextDiscovered)
		{
			setLinkPosition(2, currentEdges[1], nextEdges[0] + mapWidth);
		}
		if (isSecondNextDiscovered)
		{
			setLinkPosition(3, nextEdges[1] + mapWidth, secondNextEdges[0] + mapWidth + mapWidth);
		}
	}

	private void setLinkPosition(int linkIndex, Vector2 positionA, Vector2 positionB)
	{
		Vector2 midpoint = (positionA + positionB) * 0.5f;
		float length = Vector2.Distance(positionA, positionB);
		float angle = Vector2.Angle(positionB - positionA, Vector2.right);
		if (Vector3.Cross(positionB - positionA, Vector2.right).z > 0f)
		{
			angle = 360f - angle;
		}
		// The bar is shortened by 50 units around its centred midpoint and placed at a fixed z of
		// 500.
		ChaptersLinks[linkIndex].sizeDelta = new Vector2(length - 50f, ChaptersLinks[linkIndex].sizeDelta.y);
		ChaptersLinks[linkIndex].rotation = Quaternion.Euler(0f, 0f, angle);
		ChaptersLinks[linkIndex].localPosition = new Vector3(midpoint.x, midpoint.y, 500f);
	}

	/// <summary>
	/// Returns null for chapter numbers below 1; otherwise it returns the first and last planet
	/// positions, shifted by the map elements offset.
	/// </summary>
	public Vector2[] GetChapterEdgePlanetsPositions(int chapterNumber)
	{
		if (chapterNumber < 1)
		{
			return null;
		}
		Vector2[] planetsLocalPositions = ChapterMapUIHandler.GetPlanetsLocalPositions(chapterNumber);
		Vector2 firstPosition = planetsLocalPositions[0] + mapElementsOffset;
		Vector2 lastPosition = planetsLocalPositions[planetsLocalPositions.Length - 1] + mapElementsOffset;
		return new Vector2[2] { firstPosition, lastPosition };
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
