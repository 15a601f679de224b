/*
 * Lays out one chapter of the campaign map as a row of planet buttons joined by link bars.
 * Initialize must run first: it builds pools of eight planet handlers and seven links from the
 * templates. It also forwards every planet's selection events through this class's own events, and
 * caches this object's rect in a static field that the layout math reads. SetChapter then
 * activates one planet per mission at the positions from GetPlanetsLocalPositions and assigns
 * missions with campaign-wide planet numbers. When the chapter is discovered, it also stretches
 * and rotates a link between each neighbouring pair. The static layout function is seeded per
 * chapter, so other components can recompute the same positions without this instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChapterMapUIHandler : MonoBehaviour
{
	public GameObject PlanetTemplate;

	public GameObject PlanetLinkTemplate;

	public LockedChapterInfo LockedChapterInfo;

	private Chapter currentChapter;

	private List<PlanetUIHandler> planetsUIHandlers;

	private List<PlanetLinkUIHandler> planetLinks;

	/// <summary>
	/// Static, so GetPlanetsLocalPositions can run without an instance; it holds the rect captured
	/// by the most recent Initialize, and layouts use zero sizes until that has happened.
	/// </summary>
	private static Rect planetsBounds;

	public event Action<Mission, int, BossFightConfig> PlanetSelected;

	public event Action UnavailablePlanetSelected;

	public void Initialize()
	{
		// The template itself is the first pooled entry, so the loop creates poolSize - 1 clones
		// while still naming all poolSize entries "Planet 1" to "Planet 8".
		int poolSize = 8;
		planetsUIHandlers = new List<PlanetUIHandler>();
		planetsUIHandlers.Add(PlanetTemplate.GetComponent<PlanetUIHandler>());
		for (int i = 0; i < poolSize; i++)
		{
			if (i < poolSize - 1)
			{
				GameObject planetObject = UnityEngine.Object.Instantiate(PlanetTemplate, base.transform, false);
				planetsUIHandlers.Add(planetObject.GetComponent<PlanetUIHandler>());
			}
			planetsUIHandlers[i].name = "Planet " + (i + 1);
		}
		for (int j = 0; j < planetsUIHandlers.Count; j++)
		{
			// Forwarding through this class's events lets listeners subscribe once here instead of
			// on every pooled planet. Checking for null at call time covers the case of no
			// subscriber.
			planetsUIHandlers[j].PlanetSelected += delegate(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
			{
				if (this.PlanetSelected != null)
				{
					this.PlanetSelected(mission, missionNumber, bossFightConfig);
				}
			};
			planetsUIHandlers[j].UnavailablePlanetSelected += delegate
			{
				if (this.UnavailablePlanetSelected != null)
				{
					this.UnavailablePlanetSelected();
				}
			};
		}
		planetLinks = new List<PlanetLinkUIHandler>();
		planetLinks.Add(PlanetLinkTemplate.GetComponent<PlanetLinkUIHandler>());
		// Links pool one fewer than planets, the template plus six clones, because each link joins
		// two neighbours; all start hidden until SetChapter places them.
		for (int k = 0; k < poolSize - 1; k++)
		{
			if (k < poolSize - 2)
			{
				GameObject linkObject = UnityEngine.Object.Instantiate(PlanetLinkTemplate.gameObject, base.transform, false);
				planetLinks.Add(linkObject.GetComponent<PlanetLinkUIHandler>());
			}
			planetLinks[k].name = "PlanetLink " + (k + 1);
			planetLinks[k].gameObject.SetActive(false);
		}
		// Moving the locked-chapter info after the newly created clones in sibling order makes it
		// draw on top of them.
		LockedChapterInfo.transform.SetAsLastSibling();
		planetsBounds = base.GetComponent<RectTransform>().rect;
	}

	public void SetChapter(int chapterNumber)
	{
		// A chapter number of zero or below only hides the whole map object.
		bool hasChapter = chapterNumber > 0;
		if (hasChapter)
		{
			GalaxyCampaign campaign = GameData.Instance.getCampaign();
			currentChapter = campaign.GetChapter(chapterNumber);
			int missionsCount = currentChapter.Missions.Count;
			int chapterFirstPlanetNumber = campaign.GetChapterFirstPlanetNumber(chapterNumber);
			bool isDiscovered = campaign.IsChapterDiscovered(chapterNumber);
			Vector2[] planetsLocalPositions = GetPlanetsLocalPositions(chapterNumber);
			for (int i = 0; i < planetsUIHandlers.Count; i++)
			{
				// Pooled planets beyond this chapter's mission count are hidden rather than
				// destroyed.
				planetsUIHandlers[i].gameObject.SetActive(i < missionsCount);
				if (i < missionsCount)
				{
					planetsUIHandlers[i].transform.localPosition = planetsLocalPositions[i];
					planetsUIHandlers[i].SetMission(currentChapter.Missions[i], chapterFirstPlanetNumber + i, campaign.GetBossFightConfig(chapterFirstPlanetNumber + i));
				}
			}
			for (int j = 0; j < planetLinks.Count; j++)
			{
				// Link j joins planet j and planet j + 1, so a chapter of n missions shows n - 1
				// links, and only when it is discovered.
				bool showLink = j < missionsCount - 1 && isDiscovered;
				planetLinks[j].gameObject.SetActive(showLink);
				if (showLink)
				{
					Vector2 startPosition = planetsUIHandlers[j].transform.localPosition;
					Vector2 endPosition = planetsUIHandlers[j + 1].transform.localPosition;
					Vector3 localPosition = planetLinks[j].transform.localPosition;
					Vector3 midpoint = (startPosition + endPosition) * 0.5f;
					// The midpoint keeps the link's existing z so its depth ordering is unchanged.
					midpoint.z = localPosition.z;
					planetLinks[j].transform.localPosition = midpoint;
					float linkLength = Vector2.Distance(startPosition, endPosition);
					// Vector2.Angle is unsigned (0–180). The cross product's z equals minus the y
					// offset, so when the end lies below the start the angle is mirrored into
					// 180–360. For example, a straight-down offset gives 90, which becomes 270.
					float linkAngle = Vector2.Angle(endPosition - startPosition, Vector2.right);
					if (Vector3.Cross(endPosition - startPosition, Vector2.right).z > 0f)
					{
						linkAngle = 360f - linkAngle;
					}
					// Since the link is centred on the midpoint, shortening it by 120 units leaves
					// 60 uncovered at each end near the planets.
					planetLinks[j].GetRectTransform().sizeDelta = new Vector2(linkLength - 120f, planetLinks[j].GetRectTransform().sizeDelta.y);
					planetLinks[j].GetRectTransform().rotation = Quaternion.Euler(0f, 0f, linkAngle);
					// The link's end mission is the later planet's campaign-wide number.
					planetLinks[j].SetEndMission(chapterFirstPlanetNumber + j + 1);
				}
			}
			LockedChapterInfo.SetChapter(chapterNumber);
		}
		base.gameObject.SetActive(hasChapter);
	}

	/// <summary>
	/// The horizontal spread grows linearly from 70% of the rect width at 3 missions to the full
	/// width at 8. For example, with width 1000 and 5 missions, spread = 700 + 300 * 2/5 = 820,
	/// spacing is 205, and x runs -410, -205, 0, 205, 410. Heights are random within plus or minus
	/// half the rect height.
	/// </summary>
	public static Vector2[] GetPlanetsLocalPositions(int chapterNumber)
	{
		int chapterMissionsCount = GameData.Instance.getCampaign().GetChapterMissionsCount(chapterNumber);
		Vector2[] positions = new Vector2[chapterMissionsCount];
		float minSpread = planetsBounds.width * 0.7f;
		float width = planetsBounds.width;
		int minMissionsCount = 3;
		int maxMissionsCount = 8;
		float spread = minSpread + (width - minSpread) * ((float)(chapterMissionsCount - minMissionsCount) / (float)(maxMissionsCount - minMissionsCount));
		float spacing = spread / (float)(chapterMissionsCount - 1);
		float halfSpread = spread * 0.5f;
		float maxHeightOffset = planetsBounds.height * 0.5f;
		float heightSum = 0f;
		for (int i = 0; i < positions.Length; i++)
		{
			// Reseeding Unity's shared generator from the chapter number and index makes each
			// planet's height the same every time the chapter is laid out.
			UnityEngine.Random.InitState(chapterNumber + i * 1234);
			float height = UnityEngine.Random.Range(-1f * maxHeightOffset, maxHeightOffset);
			positions[i] = new Vector2(spacing * (float)i - halfSpread, height);
			heightSum += height;
		}
		// Subtracting the mean height centres the planets vertically around zero as a group.
		float heightCorrection = -1f * heightSum / (float)chapterMissionsCount;
		for (int j = 0; j < positions.Length; j++)
		{
			positions[j] += new Vector2(0f, heightCorrection);
		}
		return positions;
	}

	/// <summary>
	/// Sums only the localPosition of each transform while walking up the parents until
	/// targetParent, ignoring their rotation and scale, and gives up after 10 levels.
	/// </summary>
	public Vector3 GetMapElementsRelativeOffset(Transform targetParent)
	{
		Transform current = base.transform;
		int stepsLeft = 10;
		Vector3 offset = Vector3.zero;
		while (current != targetParent && stepsLeft > 0)
		{
			offset += current.localPosition;
			current = current.parent;
			stepsLeft--;
		}
		return offset;
	}

	/// <summary>
	/// planetNumber is a 1-based index into the pool, so 1 returns the template's own handler.
	/// </summary>
	public PlanetUIHandler GetPlanetHandler(int planetNumber)
	{
		return planetsUIHandlers[planetNumber - 1];
	}

	/// <summary>
	/// Hides every link and the locked-chapter info, and passes the simplified look on to each
	/// pooled planet.
	/// </summary>
	public void SetSimplifiedApperance()
	{
		for (int i = 0; i < planetLinks.Count; i++)
		{
			planetLinks[i].gameObject.SetActive(false);
		}
		for (int j = 0; j < planetsUIHandlers.Count; j++)
		{
			planetsUIHandlers[j].SetSimplifiedApperance();
		}
		LockedChapterInfo.gameObject.SetActive(false);
	}
	private string ChinesizaitonPlanetName(string name)
	{

		if (name.Equals("Elara"))
		{
			name = "木卫七";
		}
		else if (name.Equals("Navia"))
		{
			name = "纳维亚";
		}
		else if (name.Equals("Kiviuq"))
		{
            name = "土卫二十四";
        }
		else if (name.Equals("Hevelius"))
        {
            name = "赫维留";
		}
		else if (name.Equals("Copernicus"))
        {
            name = "哥白尼";
		}
		else if (name.Equals("Galileo"))
        {
            name = "伽利略";
        }
		else if (name.Equals("Ptolemeaus"))
        {
            name = "托勒密";
        }
		else if (name.Equals("Kepler"))
        {
            name = "开普勒";
        }
		else if (name.Equals("Newton"))
        {
            name = "牛顿";
        }
		else if (name.Equals("Aoede"))
        {
            name = "木卫四十一";
        }
		else if (name.Equals("Jarilo"))
        {
            name = "亚利洛";
        }
		else if (name.Equals("Ansari"))
        {
            name = "安萨里";
        }
		else if (name.Equals("Nafis"))
        {
            name = "纳菲斯";
        }
		else if (name.Equals("Shatir"))
        {
            name = "沙蒂尔";
        }
		else if (name.Equals("Athari"))
        {
            name = "雅达利";
        }
		else if (name.Equals("Chongzhi"))
        {
            name = "冲之";
        }
		else if (name.Equals("Zacuto"))
        {
            name = "天课";
        }
		else if (name.Equals("Wolszczan"))
        {
            name = "沃尔兹森";
        }
		else if (name.Equals("Jenkins"))
        {
            name = "詹金斯";
        }
		else if (name.Equals("Perun"))
        {
            name = "佩伦";
        }
		else if (name.Equals("Mokosh"))
        {
            name = "曼科斯";
        }
		else if (name.Equals("Gauss"))
        {
            name = "高斯";
        }
		else if (name.Equals("Flamsteed"))
        {
            name = "弗兰斯蒂德";
        }
		else if (name.Equals("Dunlop"))
        {
            name = "邓洛普";
        }
		else if (name.Equals("Coggia"))
        {
            name = "克戈亚";
        }
		else if (name.Equals("Zorica"))
        {
            name = "左瑞卡";
        }
		else if (name.Equals("Danica"))
        {
            name = "丹尼卡";
        }
		else if (name.Equals("Kupala"))
        {
            name = "卡帕拉";
        }
		else if (name.Equals("Kempf"))
        {
            name = "肯普夫";
        }
		else if (name.Equals("Kidinnu"))
        {
            name = "基丁努";
        }
		else if (name.Equals("Palisa"))
        {
            name = "帕丽莎";
        }
		else if (name.Equals("Shen Kuo"))
        {
            name = "沈括";
        }
		else if (name.Equals("Ulloa"))
        {
            name = "洛亚";
        }
		else if (name.Equals("Geller"))
        {
            name = "勒尔";
        }
		else if (name.Equals("Svantevit"))
        {
            name = "萨泰里";
        }
		else if (name.Equals("Chernobog"))
        {
            name = "切尔诺伯格";
        }
		else if (name.Equals("Callous"))
        {
            name = "凯乐斯";
        }
		else if (name.Equals("Sinziana"))
        {
            name = "辛扎纳";
        }
		else if (name.Equals("Bromberg"))
        {
            name = "布朗伯格";
        }
		else if (name.Equals("Uban"))
        {
            name = "乌班";
        }
		else if (name.Equals("Oltarus"))
        {
            name = "奥特斯";
        }
		else if (name.Equals("Kappa"))
        {
            name = "卡帕";
        }
		else if (name.Equals("Fox"))
        {
            name = "福克斯";
        }
		else if (name.Equals("Molyneux"))
        {
            name = "慕尼丽丝";
        }
		else if (name.Equals("Schweizer"))
        {
            name = "施韦策尔";
        }
		else if (name.Equals("Averroes"))
        {
            name = "阿威罗伊";
        }
		else if (name.Equals("Chernykh"))
        {
            name = "切尔内赫";
        }
		else if (name.Equals("Eudoxus"))
        {
            name = "欧多克斯";
        }
		else if (name.Equals("Cruls"))
        {
            name = "科瑞恩";
        }
		else if (name.Equals("Adams"))
        {
            name = "阿达姆";
        }
		else if (name.Equals("Tebutt"))
        {
            name = "特布特";
        }
		else if (name.Equals("Uto"))
        {
            name = "乌托尔";
        }
		else if (name.Equals("Johri"))
        {
            name = "约里";
        }
		else if (name.Equals("Kapteyn"))
        {
            name = "卡普坦";
        }
		else if (name.Equals("Sreca"))
        {
            name = "斯热卡";
        }
		else if (name.Equals("Vaucoleurs"))
        {
            name = "沃德威尔";
        }
		else if (name.Equals("Yuzhe"))
        {
            name = "雨泽";
        }
		else if (name.Equals("Brashear"))
        {
            name = "布拉希尔";
        }
		else if (name.Equals("Void"))
        {
            name = "沃一德";
        }
		else if (name.Equals("Pollux"))
        {
            name = "波利克斯";
        }
		else if (name.Equals("Kastor"))
        {
            name = "卡斯托尔";
        }
		else if (name.Equals("Xeldaria"))
        {
            name = "塞尔达里亚";
        }
        return name;
	}
}
