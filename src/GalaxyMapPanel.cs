/*
 * Wires the galaxy map screen together: it opens on the chapter of the player's relevant mission
 * and keeps the header, navigation dots, background, spaceship marker and chapter links in step
 * with ChaptersScrollView's events. ChapterGoingToChange updates the dots and background as a page
 * tween starts, and ChapterChanged updates the rest once it ends. Planet taps open the details
 * popup or the next-planet hint.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalaxyMapPanel : MonoBehaviour
{
    public Text ChapterHeaderText;

    public ChaptersScrollView ChaptersScrollView;
    public ChaptersNavigationDots NavigationDots;

    public PlanetDetailsPopup PlanetDetailsPopup;
    public NextPlanetToPlayHint NextPlanetToPlayHint;
    public GalaxySpaceshipUIHandler GalaxySpaceship;
    public ChaptersLinksUIHandler ChaptersLinks;
    public GalaxyBackground GalaxyBackground;

    private void Start()
    {
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
        int lastPlayedMission = GameData.Instance.LastMissionNumberPlayedThisSession;
        // After a session mission that was not a first-time completion, the map opens on that
        // mission's chapter; otherwise it opens on the player's current mission.
        bool playerFinishedMission = !GameData.Instance.CompletedCurrentLevelFirstTime && lastPlayedMission != -1;
        int currentPlayerMission = playerFinishedMission ? lastPlayedMission : campaign.GetPlayerCurrentMissionNumber();
        int currentMissionChapter = GameData.Instance.getCampaign().GetMissionChapterNumber(currentPlayerMission);

        // These values rely on ChaptersScrollView.Awake having already computed them.
        ChaptersLinks.SetMapElementsOffset(ChaptersScrollView.GetMapElementsOffset());
        ChaptersLinks.SetMapSize(ChaptersScrollView.GetMapSize());
        // OnEnable runs before Start, so the subscriptions are in place and the ChapterChanged
        // event raised here reaches onChapterChanged.
        forceSetChapter(currentMissionChapter);
    }

    private void forceSetChapter(int chapterNumber)
    {
        ChaptersScrollView.ForceSetCurrentChapter(chapterNumber);
        NavigationDots.SetChapter(chapterNumber);
        GalaxyBackground.SetChapter(chapterNumber);
    }

    private void OnEnable()
    {
        ChaptersScrollView.ChapterChanged += onChapterChanged;
        ChaptersScrollView.ChapterGoingToChange += onChapterGoingToChange;
        ChaptersScrollView.PlanetSelected += onPlanetSelected;
        ChaptersScrollView.UnavailablePlanetSelected += onUnavailablePlanetSelected;
        // Sent on every enable, not only the first.
        SWRVE.SendEvent("menu.enterGalaxyMap");
        SWRVE.SendUserAttributes(false);
    }

    private void showPlanetDetailsPopup(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
    {
        PlanetDetailsPopup.gameObject.SetActive(true);
        PlanetDetailsPopup.SetMission(mission, missionNumber, bossFightConfig);
    }

    private void onPlanetSelected(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
    {
        showPlanetDetailsPopup(mission, missionNumber, bossFightConfig);
    }

    private void onChapterGoingToChange(int chapterNumber)
    {
        NavigationDots.SetChapter(chapterNumber);
        GalaxyBackground.SetChapter(chapterNumber);
    }

    private void onChapterChanged(int chapterNumber)
    {
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
        ChapterHeaderText.text = Localizer.text("CHAPTER") + " " + chapterNumber;
        Debug.Log("dbg-GalaxyMapPanel-OnChapterChanged=="+chapterNumber);
        ChapterHeaderText.transform.localScale = Vector3.one;
        // Stopping any running punch and resetting the scale first keeps rapid chapter changes
        // from compounding the scale.
        iTween.Stop(ChapterHeaderText.gameObject);
        iTween.PunchScale(ChapterHeaderText.gameObject, new Vector3(0.2f,0.2f,0.2f), 0.25f);
        // The ship follows the player's current mission, not the chapter shown; when that planet
        // is outside the three loaded chapters, the zero vector hides the ship.
        GalaxySpaceship.ForceSetPosition(ChaptersScrollView.Get3DPlanetPosition(campaign.GetPlayerCurrentMissionNumber()));
        ChaptersLinks.SetLinksPositions(chapterNumber);
    }

    private void onUnavailablePlanetSelected()
    {
        NextPlanetToPlayHint.Show();
    }

    public void SetSimplifiedApperance()
    {
        ChaptersScrollView.SetSimplifiedApperance();
        ChaptersLinks.SetSimplifiedApperance();
        GalaxySpaceship.gameObject.SetActive(false);
    }
}
