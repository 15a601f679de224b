/*
 * Shows chapters as a horizontally swipeable strip of three map slots (previous, current, next)
 * and pages between them one chapter at a time. Awake sizes the slots to the view width and sets
 * up three ChapterMapUIHandler maps, forwarding their planet taps as this component's own events.
 * A drag end or StartScroll picks a direction, and startScrollAnimation tweens ScrollContent by
 * one slot width while the ScrollRect is disabled. scrollAnimEnd then snaps the content back to
 * zero and rotates the maps between slots, so only the map that left view gets a new chapter.
 * currentChapter is the shared state read by the edge checks, the reparenting and the 3D planet
 * lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChaptersScrollView : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// Disabled while a page tween runs, so its enabled flag also tells OnEndDrag and StartScroll
    /// whether a tween is in progress.
    /// </summary>
    public ScrollRect ScrollRect;
    public RectTransform ScrollContent;

    public RectTransform ChapterContainerLeft;
    public RectTransform ChapterContainerCenter;
    public RectTransform ChapterContainerRight;
    /// <summary>
    /// Indices 0, 1 and 2 hold the previous, current and next chapter maps; reparenting and
    /// Get3DPlanetPosition expect each container to hold its map as child 0.
    /// </summary>
    public List<RectTransform> ChapterMapContainers;

    public GameObject ChapterUIControlTemplate;

    private List<ChapterMapUIHandler> chaptersUIControls;
    private RectTransform rectTransform;

    private float dragBeginX;

    /// <summary>
    /// 1-based chapter shown in the middle slot; it starts at 0, so the first
    /// ForceSetCurrentChapter call with any chapter above 0 takes effect.
    /// </summary>
    private int currentChapter;
    /// <summary>
    /// -1 means the previous chapter, 1 the next, and 0 a snap back to the current one;
    /// scrollAnimEnd reads it again after the tween.
    /// </summary>
    private int scrollDirection;
    private float scrollTime = 0.25f;
    private iTween.EaseType scrollEase = iTween.EaseType.easeOutCubic;

    private Vector2 mapElementsOffset;
    private Vector2 mapSize;

	public void Awake()
	{
        rectTransform = GetComponent<RectTransform>();
        // Each slot is one view width wide and sits at -width, 0 and +width, so shifting
        // ScrollContent by one width centres a neighbour.
        float scrollWidth = rectTransform.rect.width;
        ChapterContainerLeft.sizeDelta = new Vector2(scrollWidth, ChapterContainerCenter.sizeDelta.y);
        ChapterContainerCenter.sizeDelta = new Vector2(scrollWidth, ChapterContainerCenter.sizeDelta.y);
        ChapterContainerRight.sizeDelta = new Vector2(scrollWidth, ChapterContainerCenter.sizeDelta.y);

        ChapterContainerLeft.anchoredPosition = new Vector2(-scrollWidth, 0);
        ChapterContainerCenter.anchoredPosition = new Vector2(0, 0);
        ChapterContainerRight.anchoredPosition = new Vector2(scrollWidth, 0);

        chaptersUIControls = new List<ChapterMapUIHandler>();
        chaptersUIControls.Add(Instantiate(ChapterUIControlTemplate, ChapterMapContainers[0], false).GetComponent<ChapterMapUIHandler>());
        // The middle map is the template object itself, not a copy, while the outer two are
        // instantiated into slots 0 and 2.
        chaptersUIControls.Add(ChapterUIControlTemplate.GetComponent<ChapterMapUIHandler>());
        chaptersUIControls.Add(Instantiate(ChapterUIControlTemplate, ChapterMapContainers[2], false).GetComponent<ChapterMapUIHandler>());

        for (int i = 0; i < chaptersUIControls.Count; i++)
        {
            chaptersUIControls[i].name = "ChapterMap";
            chaptersUIControls[i].Initialize();
            // Every map's taps funnel into this component's events; the ad call runs on each
            // planet tap before listeners are told.
            chaptersUIControls[i].PlanetSelected += (Mission mission, int missionNumber, BossFightConfig bossFightConfig) =>
            {
                Debug.Log("dbg--PlanetDetailsPopup--Mission弹出星球提示框:"+mission.PlanetName);
                MyAdvertisementManager.OnShowInnerAds(2);
                if (PlanetSelected != null) {  PlanetSelected(mission, missionNumber, bossFightConfig); }
            };
            chaptersUIControls[i].UnavailablePlanetSelected += () =>
            {
                if (UnavailablePlanetSelected != null) { UnavailablePlanetSelected(); }
            };
        }

        // Measured once from the middle map; GalaxyMapPanel passes this value and mapSize on to
        // the chapter links.
        mapElementsOffset = chaptersUIControls[1].GetMapElementsRelativeOffset(ScrollContent);
        mapSize = rectTransform.rect.size;
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        dragBeginX = eventData.position.x;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (ScrollRect.enabled)
        {
            float deltaTreshold = 3;

            scrollDirection = 0;
            // Dragging right by more than half the screen, or moving right faster than 3 units on
            // the last frame, goes to the previous chapter; the mirrored case goes to the next
            // one. Example: with Screen.width 1080, a drag from 900 to 300 gives 600 > 540, so the
            // direction is 1. If neither case applies, the direction stays 0 and the content eases
            // back.
            if (((dragBeginX - eventData.position.x < -Screen.width * 0.5f) || (eventData.delta.x > deltaTreshold)) && (!isEdgeChapter(-1))) 
            {
                scrollDirection = -1; 
            }
            else if (((dragBeginX - eventData.position.x > Screen.width * 0.5f) || (eventData.delta.x < -deltaTreshold)) && (!isEdgeChapter(1))) { scrollDirection = 1; }

            startScrollAnimation();
        }
    }

    public Vector2 GetMapElementsOffset()
    {
        return mapElementsOffset;
    }

    public Vector2 GetMapSize()
    {
        return mapSize;
    }

    public void ForceSetCurrentChapter(int chapter)
    {
        // Calling again with the same chapter does nothing and raises no event. The side maps get
        // chapter - 1 and chapter + 1, so chapter 1 puts 0 on the left, which isFirstChapterEdge
        // keeps out of reach.
        if (chapter != currentChapter)
        {
            currentChapter = chapter;
            chaptersUIControls[0].SetChapter(chapter - 1);
            chaptersUIControls[1].SetChapter(chapter);
            chaptersUIControls[2].SetChapter(chapter + 1);

            if (ChapterChanged != null) { ChapterChanged(currentChapter); }
        }
    }

    private void startScrollAnimation()
    {
        // Direction 0 is never an edge, so a snap-back still runs the tween and still raises
        // ChapterGoingToChange with the unchanged chapter.
        if (!isEdgeChapter(scrollDirection))
        {
            float scrollPosition = 0;
            if (ChapterGoingToChange != null) { ChapterGoingToChange(currentChapter + scrollDirection); }

            // Moving forward slides the content to the left slot's x (-width), so the right map
            // ends up centred; moving backward mirrors this.
            if (scrollDirection > 0) { scrollPosition = ChapterContainerLeft.anchoredPosition.x; }
            else if (scrollDirection < 0) { scrollPosition = ChapterContainerRight.anchoredPosition.x; }

            // Stays off until scrollAnimEnd, so drags cannot fight the tween and further OnEndDrag
            // and StartScroll calls are ignored.
            ScrollRect.enabled = false;
            iTween.ValueTo(gameObject, iTween.Hash("from", ScrollContent.anchoredPosition.x,
                                                   "to", scrollPosition,
                                                   "easetype", scrollEase,
                                                   "time", scrollTime,
                                                   "onupdate", "updateScrollAnimPosition",
                                                   "oncomplete", "scrollAnimEnd"));
        }
    }

    public void StartScroll(int direction)
    {
        bool isEdgeChapter = this.isEdgeChapter(direction);
        if (ScrollRect.enabled && !isEdgeChapter)
        {
            scrollDirection = direction;
            startScrollAnimation();
        }
    }

    /// <summary>
    /// Unlike StartScroll, this does not require ScrollRect.enabled; the edge check in
    /// startScrollAnimation still applies.
    /// </summary>
    public void ForceStartScroll(int direction)
    {
        scrollDirection = direction;
        startScrollAnimation();
    }

    private bool isEdgeChapter(int direction)
    {
        return isFirstChapterEdge(direction) || isEndlessChapterEdge(direction);
    }

    private bool isEndlessChapterEdge(int direction)
    {
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
        bool isDiscoveredChapter = campaign.IsChapterDiscovered(currentChapter);
        // (currentChapter - 1) >= count holds for any generated chapter: with 5 authored chapters,
        // chapter 6 gives 5 >= 5. Paging forward from such a chapter is blocked while that chapter
        // is not discovered.
        bool isEndlessChapter = (currentChapter - 1) >= campaign.GetDefinedChaptersAmount();
        return direction == 1 && isEndlessChapter && !isDiscoveredChapter;
    }

    private bool isFirstChapterEdge(int direction)
    {
        return direction == -1 && currentChapter == 1;
    }

    /// <summary>
    /// iTween calls this by name on completion. currentChapter is updated before reparenting
    /// because the recycled map is set to currentChapter ± 1. The content reset and the map
    /// rotation happen in the same step, so the view does not jump.
    /// </summary>
    private void scrollAnimEnd()
    {
        currentChapter += scrollDirection;
        ScrollRect.enabled = true;
        ScrollContent.anchoredPosition = new Vector2(0, 0);
        reparentAndUpdateChaptersView();

        if (scrollDirection != 0)
        {
            if (ChapterChanged != null) { ChapterChanged(currentChapter); }
        }
    }

    private void reparentAndUpdateChaptersView()
    {
        if (scrollDirection > 0)
        {
            // Rotates the maps one slot left: the old left map is held aside, middle moves to
            // left, right moves to middle, and the held map goes to the right slot and is pointed
            // at the new next chapter. Only that one map is reloaded.
            Transform firstChapterMapView = ChapterMapContainers[0].GetChild(0);
            ChapterMapContainers[1].GetChild(0).SetParent(ChapterMapContainers[0], false);
            ChapterMapContainers[2].GetChild(0).SetParent(ChapterMapContainers[1], false);
            firstChapterMapView.SetParent(ChapterMapContainers[2], false);

            firstChapterMapView.GetComponent<ChapterMapUIHandler>().SetChapter(currentChapter + 1);
        }
        else if (scrollDirection < 0)
        {
            // Mirror of the forward case: the old right map is recycled into the left slot as the
            // new previous chapter.
            Transform lastChapterMapView = ChapterMapContainers[2].GetChild(0);
            ChapterMapContainers[1].GetChild(0).SetParent(ChapterMapContainers[2], false);
            ChapterMapContainers[0].GetChild(0).SetParent(ChapterMapContainers[1], false);
            lastChapterMapView.SetParent(ChapterMapContainers[0], false);

            lastChapterMapView.GetComponent<ChapterMapUIHandler>().SetChapter(currentChapter - 1);
        }
    }
    
    /// <summary>
    /// iTween calls this by name with each eased x value.
    /// </summary>
    private void updateScrollAnimPosition(float position)
    {
        ScrollContent.anchoredPosition = new Vector2(position, 0);
    }

    public Vector3 Get3DPlanetPosition(int planetNumber)
    {
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
        int planetChapter = campaign.GetMissionChapterNumber(planetNumber);
        int chapterFirstPlanetNumber = campaign.GetChapterFirstPlanetNumber(planetChapter);
        // 1-based index within its chapter: if the chapter's first planet is 11, planet 13 gives
        // 3.
        int relativePlanetNumber = planetNumber - chapterFirstPlanetNumber + 1;

        if (planetChapter == currentChapter || planetChapter == currentChapter - 1 || planetChapter == currentChapter +1)
        {
            // Maps chapter offsets -1, 0 and 1 to slots 0, 1 and 2; with current chapter 4, a
            // planet in chapter 5 gives slot 2.
            int containerIndex = (planetChapter - currentChapter + 1);
            return ChapterMapContainers[containerIndex].GetChild(0).GetComponent<ChapterMapUIHandler>().GetPlanetHandler(relativePlanetNumber).PlanetMeshContainer.transform.position;
        }

        // The zero vector means the planet is not in any of the three loaded chapters;
        // GalaxySpaceshipUIHandler hides itself on exactly this value.
        return new Vector3(0, 0, 0);
    }

    public void SetSimplifiedApperance()
    {
        for (int i = 0; i < chaptersUIControls.Count; i++)
        {
            chaptersUIControls[i].SetSimplifiedApperance();
        }
    }

    /// <summary>
    /// Affects only tweens started after this call.
    /// </summary>
    public void SetScrollEaseParameters(float scrollTime, iTween.EaseType easeType)
    {
        this.scrollTime = scrollTime;
        this.scrollEase = easeType;
    }

    public event System.Action<int> ChapterChanged;

    public event System.Action<int> ChapterGoingToChange;

    public event System.Action<Mission, int, BossFightConfig> PlanetSelected;

    public event System.Action UnavailablePlanetSelected;
}
