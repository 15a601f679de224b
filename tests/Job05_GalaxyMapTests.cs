/*
 * Builds the main menu's galaxy map in code, wiring every field its handlers read, and then drives
 * it in two tests that each start on a fresh player profile. The first test opens the whole panel.
 * It swipes between chapter pages, presses a locked planet and then a playable one, plays from the
 * popup, and waits for the Game scene to load. The second test drives a single chapter page
 * directly while it raises completed missions and stars, and then checks the chapters and boss
 * fights the campaign generates past its defined ones. GalaxyMap keeps the panel root inactive
 * while it builds and activates it only at the end, so Unity runs Awake and OnEnable only after
 * all references are assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Job 5: the galaxy map panel with its chapter pages, planets and planet popup, joined to the engine
/// stand-in as the main menu scene holds them, over the campaign the game loads (Config/GalaxyCampaign).
/// </summary>
public class Job05_GalaxyMapTests
{
    /// <summary>
    /// Passing false to SetParent keeps the child's local position, rotation and scale under its
    /// new parent; a null parent leaves the object at the scene root.
    /// </summary>
    static GameObject Obj(string name, Transform parent, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Makes a child that holds a single component of type T and returns that component, for fields
    /// that want the component itself.
    /// </summary>
    static T Comp<T>(string name, Transform parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

    /// <summary>The chapter page: a planet template and a link template as the scene holds them.</summary>
    static ChapterMapUIHandler ChapterMap()
    {
        // The page is 1600 by 600, the same size as the scroll view and its three containers in
        // GalaxyMap.
        var map = Obj("ChapterMap", null, typeof(RectTransform), typeof(ChapterMapUIHandler));
        map.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 600);
        var handler = map.GetComponent<ChapterMapUIHandler>();

        var planet = Obj("PlanetTemplate", map.transform, typeof(RectTransform), typeof(PlanetUIHandler)).GetComponent<PlanetUIHandler>();
        planet.PlanetNumberText = Comp<Text>("Number", planet.transform);
        planet.PlanetMeshContainer = Obj("Meshes", planet.transform);
        planet.IconBoss = Obj("IconBoss", planet.transform);
        planet.IconXeldar = Obj("IconXeldar", planet.transform);
        planet.AvailableGlow = Obj("Glow", planet.transform);
        planet.StarsContainer = Obj("Stars", planet.transform);
        planet.PlanetRotator = Comp<CFX2_AutoRotate>("Rotator", planet.transform);
        planet.PlanetSelectButton = Comp<Button>("Button", planet.transform);
        planet.MissionStars = new List<MissionStarUIHandler>();
        // Three star slots with StarIndex 0 to 2, kept in list order, because the second test
        // reads MissionStars[0] and [1] on planet 2 by position.
        for (int i = 0; i < 3; i++)
        {
            var star = Comp<MissionStarUIHandler>("Star" + i, planet.StarsContainer.transform);
            star.StarIndex = i;
            star.CompletedStar = Obj("Completed", star.transform);
            star.EmptyStar = Obj("Empty", star.transform);
            planet.MissionStars.Add(star);
        }
        // The handler receives only the template object; the tests reach each numbered planet
        // through GetPlanetHandler and never through this object.
        handler.PlanetTemplate = planet.gameObject;

        var link = Obj("LinkTemplate", map.transform, typeof(RectTransform), typeof(PlanetLinkUIHandler)).GetComponent<PlanetLinkUIHandler>();
        link.LineImage = Comp<Image>("Line", link.transform);
        handler.PlanetLinkTemplate = link.gameObject;

        // The locked-chapter panel, whose needed-stars text the tests expect to read "0/6" on
        // chapter 2 before any stars are earned.
        var locked = Comp<LockedChapterInfo>("Locked", map.transform);
        locked.LockedNeededStarsText = Comp<Text>("Needed", locked.transform);
        locked.LockedStarsParent = Obj("StarsParent", locked.transform);
        locked.LockedDescriptionText = Comp<Text>("Description", locked.transform);
        handler.LockedChapterInfo = locked;
        return handler;
    }

    static PlanetDetailsPopup Popup()
    {
        // The popup starts inactive; the first test treats its becoming active as proof that a
        // playable planet was pressed.
        var go = Obj("PlanetDetailsPopup", null, typeof(PlanetDetailsPopup));
        go.SetActive(false);
        var popup = go.GetComponent<PlanetDetailsPopup>();
        popup.HeaderText = Comp<Text>("Header", go.transform);
        popup.HintHeaderText = Comp<Text>("HintHeader", go.transform);
        popup.HintDescriptionText = Comp<Text>("HintDescription", go.transform);
        popup.PlayButtonSprite = Obj("Play", go.transform);
        popup.PlanetDetails3DPreview = Comp<PlanetDetails3DPreview>("Preview", go.transform);
        popup.Hints3DPreview = Comp<Hints3DPreview>("Hints", go.transform);
        popup.Hints3DPreview.ObjectsParent = popup.Hints3DPreview.transform;
        popup.CheckInternetConnection = Comp<CheckInternetConnection>("Check", go.transform);
        popup.MissionStars = new List<MissionStarUIHandler>();
        // The menu's state manager is only asked for SWIM errors here.
        var menu = Obj("MenuStateManager", null);
        // Left inactive, so Unity never runs Awake or Start on the manager; the popup only holds a
        // reference to it.
        menu.SetActive(false);
        popup.MenuStateManager = menu.AddComponent<MenuStateManager>();
        return popup;
    }

    /// <summary>
    /// The default size matches the chapter page, so containers and content line up with it.
    /// </summary>
    static RectTransform Rect(string name, Transform parent, float width = 1600, float height = 600)
    {
        var rect = Obj(name, parent, typeof(RectTransform)).GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    /// <summary>The main menu's galaxy map panel with its scroll view of chapter pages.</summary>
    static GalaxyMapPanel GalaxyMap()
    {
        GalaxyMapPanel panel = null;
        // Everything is built inside one EngineLoop.Batch call, and the panel leaves the lambda
        // through the captured variable.
        EngineLoop.Batch(() =>
        {
            var go = Obj("GalaxyMapPanel", null, typeof(RectTransform));
            go.SetActive(false);
            panel = go.AddComponent<GalaxyMapPanel>();
            panel.ChapterHeaderText = Comp<Text>("ChapterHeader", go.transform);

            var scroll = Obj("ChaptersScrollView", go.transform, typeof(RectTransform), typeof(ScrollRect)).AddComponent<ChaptersScrollView>();
            scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 600);
            scroll.ScrollRect = scroll.GetComponent<ScrollRect>();
            scroll.ScrollContent = Rect("Content", scroll.transform);
            scroll.ChapterContainerLeft = Rect("Left", scroll.ScrollContent);
            scroll.ChapterContainerCenter = Rect("Center", scroll.ScrollContent);
            scroll.ChapterContainerRight = Rect("Right", scroll.ScrollContent);
            // Ordered left, centre, right; the tests expect the chapter on show in the centre
            // container, and ScrollContent back at x 0 once chapter 1 is shown again.
            scroll.ChapterMapContainers = new List<RectTransform> { scroll.ChapterContainerLeft, scroll.ChapterContainerCenter, scroll.ChapterContainerRight };
            var template = ChapterMap();
            // The page template sits inside the centre container.
            template.transform.SetParent(scroll.ChapterContainerCenter, false);
            scroll.ChapterUIControlTemplate = template.gameObject;
            panel.ChaptersScrollView = scroll;

            var dots = Comp<ChaptersNavigationDots>("NavigationDots", go.transform);
            dots.DotsParent = dots.transform;
            dots.DotTemplate = Comp<Image>("Dot", dots.transform);
            // The dot template's NavigationDot points at the template's own Image as its circle
            // icon.
            dots.DotTemplate.gameObject.AddComponent<NavigationDot>().CircleIcon = dots.DotTemplate;
            dots.DotsLeftArrow = Obj("LeftArrow", dots.transform);
            dots.DotsRightArrow = Obj("RightArrow", dots.transform);
            dots.NavigationDots = Obj("Dots", dots.transform);
            dots.NavigationEndless = Obj("Endless", dots.transform);
            panel.NavigationDots = dots;

            var background = Comp<GalaxyBackground>("Background", go.transform);
            background.MeshRendererBack = Comp<MeshRenderer>("Back", background.transform);
            background.MeshRendererFront = Comp<MeshRenderer>("Front", background.transform);
            panel.GalaxyBackground = background;

            var links = Comp<ChaptersLinksUIHandler>("ChaptersLinks", go.transform);
            links.ChaptersLinkTemplate = Rect("ChapterLink", links.transform, 100, 10);
            panel.ChaptersLinks = links;

            var ship = Comp<GalaxySpaceshipUIHandler>("Spaceship", go.transform);
            ship.ShipContainer = Obj("Ship", ship.transform).transform;
            ship.RotationArm = Obj("Arm", ship.transform).transform;
            panel.GalaxySpaceship = ship;

            var hint = Comp<NextPlanetToPlayHint>("NextPlanetHint", go.transform);
            hint.HintText = Comp<Text>("Text", hint.transform);
            hint.CanvasGroup = hint.gameObject.AddComponent<CanvasGroup>();
            // Hidden at start; the first test expects it to appear after a locked planet is
            // pressed.
            hint.gameObject.SetActive(false);
            panel.NextPlanetToPlayHint = hint;

            // The popup is a separate root object, so activating the panel on the next line leaves
            // the popup inactive.
            panel.PlanetDetailsPopup = Popup();
            go.SetActive(true);
        });
        return panel;
    }

    [Fact]
    public void GalaxyMapOpensOnThePlayersChapterAndItsFirstPlanetStartsTheGameScene()
    {
        // A new profile folder gives a fresh player: the campaign has 2 defined chapters, and the
        // current mission is number 1.
        GameRun.Start(GameRun.NewProfileFolder());
        var campaign = GameData.Instance.getCampaign();
        Assert.Equal(2, campaign.GetDefinedChaptersAmount());
        Assert.Equal(1, campaign.GetPlayerCurrentMissionNumber());

        var panel = GalaxyMap();
        // Two frames let the panel's start-up fill the header, dots and background.
        EngineLoop.RunFrames(2);
        // Only the trailing chapter number of the header is checked.
        Assert.EndsWith(" 1", panel.ChapterHeaderText.text);
        Assert.False(panel.NavigationDots.DotsLeftArrow.activeSelf);
        Assert.True(panel.NavigationDots.NavigationDots.activeSelf);
        Assert.True(panel.GalaxyBackground.MeshRendererBack.enabled);

        // A swipe to the next chapter shows chapter 2, locked until six stars; the first chapter
        // has no chapter before it.
        var scroll = panel.ChaptersScrollView;
        // Each swipe gets 15 frames before the header is read.
        scroll.StartScroll(1);
        EngineLoop.RunFrames(15);
        Assert.EndsWith(" 2", panel.ChapterHeaderText.text);
        Assert.True(panel.NavigationDots.DotsLeftArrow.activeSelf);
        var page = scroll.ChapterContainerCenter.GetComponentInChildren<ChapterMapUIHandler>();
        Assert.Equal("0/6", page.LockedChapterInfo.LockedNeededStarsText.text);
        Assert.False(page.GetPlanetHandler(1).PlanetNumberText.gameObject.activeSelf); // undiscovered: no numbers
        scroll.StartScroll(-1);
        EngineLoop.RunFrames(15);
        // The second swipe back starts from chapter 1, which has no chapter before it, so the
        // header must still end in " 1".
        scroll.StartScroll(-1);
        EngineLoop.RunFrames(15);
        Assert.EndsWith(" 1", panel.ChapterHeaderText.text);

        // The centre page shows chapter 1: eight planets, the first one playable.
        var map = scroll.ChapterContainerCenter.GetComponentInChildren<ChapterMapUIHandler>();
        // Once chapter 1 is back in the centre, the content sits at x 0.
        Assert.Equal(0f, scroll.ScrollContent.anchoredPosition.x);
        var first = map.GetPlanetHandler(1);
        var second = map.GetPlanetHandler(2);
        Assert.True(first.AvailableGlow.activeSelf);
        Assert.False(second.AvailableGlow.activeSelf);
        Assert.Equal("1", first.PlanetNumberText.text);
        Assert.True(map.GetPlanetHandler(8).IconXeldar.activeSelf); // last planet of chapter 1: Xeldar's fight
        Assert.False(map.GetPlanetHandler(7).IconXeldar.activeSelf || map.GetPlanetHandler(7).IconBoss.activeSelf);
        // The ship waits at the player's current planet.
        Assert.True(panel.GalaxySpaceship.gameObject.activeSelf);
        // The ship is placed exactly on the first planet's mesh container, the planet of current
        // mission 1.
        Assert.Equal(first.PlanetMeshContainer.transform.position, panel.GalaxySpaceship.transform.position);

        // A locked planet of the current chapter shows where to play instead.
        second.PlanetButtonPressed();
        // Pressing planet 2, which is not yet reachable, shows the next-planet hint and leaves the
        // popup closed.
        Assert.True(panel.NextPlanetToPlayHint.gameObject.activeSelf);
        Assert.False(panel.PlanetDetailsPopup.gameObject.activeSelf);

        first.PlanetButtonPressed();
        var popup = panel.PlanetDetailsPopup;
        Assert.True(popup.gameObject.activeSelf);
        Assert.EndsWith(" 1: 木卫七", popup.HeaderText.text); // the named planet, localized
        // Playing sets the session to level 0, the campaign's first mission, the desert planet and
        // a 14 by 14 map; the session level is zero-based while planet numbers start at 1.
        popup.ButtonPlayPressed();
        Assert.Equal(0, GameData.Instance.getSessionLevel());
        Assert.Same(campaign.GetFirstMission(), GameData.Instance.GetCurrentMission());
        Assert.Equal(PlanetIds.PLANET_DESERT, GameData.Instance.getSessionPlanet());
        Assert.Equal(new Vector2(14, 14), GameData.Instance.getSessionMapSize());
        // RunUntil stops after 120 iterations whether or not the scene has loaded, so the next
        // line asserts that it did.
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 120);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NextChapterOpensWithEnoughStarsAndGeneratedChaptersFollowTheDefinedOnes()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var campaign = GameData.Instance.getCampaign();

        // This test drives a bare chapter page without the panel, calling Initialize before any
        // SetChapter.
        var map = ChapterMap();
        map.Initialize();
        map.SetChapter(2);
        Assert.True(map.LockedChapterInfo.gameObject.activeSelf);
        Assert.Equal("0/6", map.LockedChapterInfo.LockedNeededStarsText.text);
        Assert.False(map.GetPlanetHandler(1).AvailableGlow.activeSelf);

        // Chapter 1 finished with six stars (a star earned twice counts once) opens chapter 2.
        for (int mission = 0; mission < 8; mission++) GameData.Instance.setLevelAsCompleted(mission);
        // Worked count: star 0 on missions 0 to 3, each set twice, gives 4; star 1 on mission 0
        // makes 5 (one short), and star 2 on mission 0 makes 6, the number chapter 2 needs.
        foreach (int mission in new[] { 0, 1, 2, 3 }) { GameData.Instance.setMissionStar(mission, 0); GameData.Instance.setMissionStar(mission, 0); }
        GameData.Instance.setMissionStar(0, 1);
        Assert.Equal(5, GameData.Instance.getStarsCount());
        Assert.Equal(8, campaign.GetPlayerCurrentMissionNumber()); // one star short: still the last planet of chapter 1
        GameData.Instance.setMissionStar(0, 2);
        Assert.Equal(6, GameData.Instance.getStarsCount());
        Assert.Equal(9, campaign.GetPlayerCurrentMissionNumber());
        // SetChapter is called again so the page reads the new star total.
        map.SetChapter(2);
        Assert.False(map.LockedChapterInfo.gameObject.activeSelf);
        Assert.True(map.GetPlanetHandler(1).AvailableGlow.activeSelf);
        Assert.False(map.GetPlanetHandler(2).AvailableGlow.activeSelf);
        map.SetChapter(1);
        var firstStars = map.GetPlanetHandler(1).MissionStars;
        // Mission 0 now has stars 0, 1 and 2, and mission 1 only star 0.
        Assert.All(firstStars, star => Assert.True(star.CompletedStar.activeSelf));
        Assert.True(map.GetPlanetHandler(2).MissionStars[0].CompletedStar.activeSelf);
        Assert.False(map.GetPlanetHandler(2).MissionStars[1].CompletedStar.activeSelf);

        // A boss planet is played on the boss map size, with its chapter's boss fight.
        GameData.Instance.setSessionDataForLevel(7, campaign.GetChapter(1).Missions[7], campaign.GetBossFightConfig(8));
        Assert.True(GameData.Instance.isBossLevel());
        Assert.Equal(new Vector2(12, 12), GameData.Instance.getSessionMapSize());

        // Past the 16 defined missions the generator makes 8-mission chapters ending in a boss.
        Assert.Equal(3, campaign.GetMissionChapterNumber(17));
        Assert.Equal(4, campaign.GetMissionChapterNumber(25));
        Assert.Equal(17, campaign.GetChapterFirstPlanetNumber(3));
        Assert.Equal(25, campaign.GetChapterFirstPlanetNumber(4));
        Chapter generated = campaign.GetChapter(3);
        Assert.Equal(8, generated.Missions.Count);
        Assert.True(generated.Missions[7].IsBossFight());
        // Planet 24 is the eighth and last of chapter 3 (17 to 24), so it is the boss; planet 23
        // is not.
        Assert.True(campaign.IsBossFight(24));
        Assert.False(campaign.IsBossFight(23));
        // Asking for the same chapter again returns the same object.
        Assert.Same(generated, campaign.GetChapter(3));
        // Planet 19 is the third planet of chapter 3, so it matches Missions[2].
        Assert.Equal(generated.Missions[2].PlanetType, campaign.GetPlanetType(19));
        // Generated boss fights take one action from each group, against an enemy of the planet.
        BossFightConfig boss = campaign.GetBossFightConfig(24);
        Assert.Null(campaign.GetBossFightConfig(23));
        // The generated boss has exactly three action containers, in frag, pistols, laser order.
        Assert.Collection(boss.ActionContainers, a => Assert.IsType<FragShotAction>(a.BossAction),
            a => Assert.IsType<PistolsShotAction>(a.BossAction), a => Assert.IsType<LaserShotAction>(a.BossAction));
        Assert.Contains(boss.EnemyType, EnemyConfig.getEnemyIdsOnPlanet(campaign.GetPlanetType(24)));
        // Chapter 3 needs 12 stars, against 6 for chapter 2.
        Assert.Equal(12, campaign.GetAmountOfStarsToUnlockChapter(3));
    }
}
