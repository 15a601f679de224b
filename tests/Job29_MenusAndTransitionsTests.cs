/*
 * Exercises menu navigation, scene transitions and Android back-key handling end to end. Each test
 * calls GameRun.Start first. It then builds the needed GameObjects and components by hand,
 * advances time only through EngineLoop, and asserts on panel activity, popup state and scene
 * names. The panel manager, deeplink command, transition manager, popups and back-button handling
 * share state through singletons such as TransitionManager.Instance,
 * AndroidBackButtonManager.Instance and GameData.Instance. Every back press goes through
 * PressBack, and panels and popups come from the Panel and Popup builders at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Job29_MenusAndTransitionsTests
{
    [Fact]
    public void DeeplinkSwitchesMenuPanelsAndATransitionLoadsTheNextScene()
    {
        GameRun.Start();
        var menu = new GameObject("Menu");
        MenuPanel main = Panel("MainPanel"), skills = Panel("SkillsPanel"), shop = Panel("ShopPanel");
        var panels = menu.AddComponent<MenuPanelsManager>();
        panels.MenuPanels = new List<MenuPanel> { main, skills, shop };
        panels.InitialMenuPanel = main;
        var deeplink = menu.AddComponent<Deeplink>();
        deeplink.panelsManager = panels;
        deeplink.skillsPanel = skills;
        // Two frames are stepped before asserting, so by then the initial panel is expected to be
        // active and fully opaque.
        EngineLoop.RunFrames(2);
        Assert.True(main.gameObject.activeSelf);
        Assert.Equal(1f, main.GetComponent<CanvasGroup>().alpha);

        // The console command is expected to switch panels at once: the checks that follow step no
        // frames, yet the skills panel is already current, active and at alpha 1 within two
        // decimals.
        GameRun.Type("deeplink menuskills");
        Assert.Same(skills, panels.currentActivePanel);
        Assert.True(skills.gameObject.activeSelf);
        Assert.False(main.gameObject.activeSelf);
        Assert.Equal(1f, skills.GetComponent<CanvasGroup>().alpha, 2);

        TransitionManager.Instance.transitionTo("Game");
        Assert.True(TransitionManager.Instance.isTransitioning());
        // A second transitionTo while the first is still running is expected to be ignored: the
        // run waits for the scene named Game, not BaseBuilding, within 120 frames.
        TransitionManager.Instance.transitionTo("BaseBuilding");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 120));
        // Unity's overloaded == makes a destroyed GameObject compare equal to null, so this checks
        // that the scene load destroyed the menu object.
        Assert.True(menu == null);
        // Thirty more frames let the fade finish: the transition flag clears, the fade image
        // reaches alpha 0 and the listener volume is back at 1.
        EngineLoop.RunFrames(30);
        Assert.False(TransitionManager.Instance.isTransitioning());
        Assert.Equal(0f, TransitionManager.Instance.fadeImage.color.a, 2);
        Assert.Equal(1f, AudioListener.volume, 2);
    }

    [Fact]
    public void BackKeyGoesToTheBoundBackActionFirstThenClosesThePopup()
    {
        GameRun.Start();
        // The back-button manager is created first; later steps reach it through
        // AndroidBackButtonManager.Instance.
        new GameObject("AndroidBackButtonManager").AddComponent<AndroidBackButtonManager>();
        var popup = Popup<PopupHandler>();
        bool ok = false, back = false;
        // The IDs INFO, EXIT and YES are expected to resolve to Info, Exit and Yes. A non-null
        // back callback shows the back button, the additional button stays hidden, and the popup
        // object takes the name QuitPopup while open.
        popup.ShowPopupBasedOnLocalisationIDs("INFO", "EXIT", "QuitPopup", "YES", "NO", null, null,
            false, false, false, () => ok = true, () => back = true);
        Assert.Equal("Info", popup.HeaderText.text);
        Assert.Equal("Exit", popup.PopupText.text);
        Assert.Equal("Yes", popup.OkButtonText.text);
        Assert.True(popup.BackButton.gameObject.activeSelf);
        Assert.False(popup.AdditionalButton.gameObject.activeSelf);
        Assert.Equal("QuitPopup", popup.name);

        // With nothing bound, Escape runs the popup's back callback rather than ok, closes the
        // popup and resets its name to Popup.
        PressBack();
        Assert.True(back);
        Assert.False(ok);
        Assert.False(popup.IsOpened());
        Assert.Equal("Popup", popup.name);

        int bound = 0;
        // A bound back action takes priority over the popup: one press runs it exactly once and
        // leaves the OK-only popup open.
        AndroidBackButtonManager.Instance.SetAndroidBackButton(() => bound++);
        popup.ShowPopup("H", "T", "OkOnly", "OK", null, null, null, true, false, false, () => ok = true);
        PressBack();
        Assert.Equal(1, bound);
        Assert.True(popup.IsOpened());

        // Clearing the binding with null lets the next press reach the popup, which has no back
        // callback, so ok runs and the popup closes.
        AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
        PressBack();
        Assert.True(ok);
        Assert.False(popup.IsOpened());

        AndroidBackButtonManager.Instance.SetAndroidBackButton(() => bound++);
        // Loading MainMenu is expected to drop the action bound just before, so executing it
        // afterwards reports false.
        SceneManager.LoadScene("MainMenu");
        EngineLoop.RunFrames(2);
        Assert.False(GameData.Instance.executeAndroidBackButtonAction());
    }

    [Fact]
    public void BackKeyClosesAPopupShownAfterOneThatHeldTheBackButton()
    {
        GameRun.Start();
        new GameObject("AndroidBackButtonManager").AddComponent<AndroidBackButtonManager>();
        var popup = Popup<PopupHandler>();
        popup.DisableAndroidBackButton(); // the no-connection popup closes only through its OK
        popup.ShowPopup("H", "T", "NoConnection", "OK", null, null, null, true, false, false, () => popup.ClosePopup());
        PressBack();
        Assert.True(popup.IsOpened());
        popup.OnOkClick();

        bool back = false;
        // Showing a new popup is expected to bring back handling back, so the same press now runs
        // the back callback and closes it.
        popup.ShowPopup("H", "T", "QuitPopup", "YES", "NO", null, null, false, false, false, null, () => back = true);
        PressBack();
        Assert.True(back);
        Assert.False(popup.IsOpened());
    }

    [Fact]
    public void InTheMenuBackReturnsToTheMainPanelAfterTheTutorial()
    {
        GameRun.Start();
        GameRun.Type("disableleveluppopup");
        // These commands suppress the level-up popup and skip the tutorial; the run must then
        // reach MainMenu within 120 frames with the tutorial marked complete.
        GameRun.Type("skiptut");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 120));
        Assert.True(GameData.Instance.isTutorialCompleted());

        var menu = new GameObject("MenuStateManager");
        // The object stays inactive while every field is wired, because Unity runs the components'
        // Awake and OnEnable only when it is activated below.
        menu.SetActive(false);
        var state = menu.AddComponent<MenuStateManager>();
        var panels = menu.AddComponent<MenuPanelsManager>();
        menu.AddComponent<CheckInternetConnection>();
        MenuPanel main = Panel("MainPanel"), shop = Panel("ShopPanel");
        panels.MenuPanels = new List<MenuPanel> { main, shop };
        panels.InitialMenuPanel = main;
        var bar = new GameObject("NavigationBar").AddComponent<MenuNavigationBar>();
        bar.Ribbon = new GameObject("Ribbon", typeof(RectTransform)).GetComponent<RectTransform>();
        NavigationButton play = new GameObject("Play").AddComponent<NavigationButton>(), shopButton = new GameObject("Shop").AddComponent<NavigationButton>();
        bar.NavigationButtons = new List<NavigationButton> { play, shopButton };
        state.PopupScreen = Popup<PopupHandler>();
        state.mainPanel = main;
        state.navigationBar = bar;
        state.playButton = play;
        state.UpdateGamePopup = new GameObject("UpdateGamePopup");
        state.UpdateGamePopup.SetActive(false);
        menu.SetActive(true);
        EngineLoop.RunFrames(2);
        Assert.Same(main, panels.currentActivePanel);
        // Entering the main panel is expected to queue an analytics event named menu.enterMain.
        Assert.Contains(SwrveComponent.Instance.SDK.QueuedEvents, e => e.Name == "menu.enterMain");

        panels.ChangeActivePanel(shop);
        bar.ChangeActiveButton(shopButton);
        Assert.False(main.gameObject.activeSelf);
        // After the panel and bar are moved to the shop by hand, one back press returns to the
        // main panel and hides the shop.
        PressBack();
        Assert.Same(main, panels.currentActivePanel);
        Assert.True(main.gameObject.activeSelf);
        Assert.False(shop.gameObject.activeSelf);

        int bound = 0;
        panels.ChangeActivePanel(shop);
        // An action bound through GameData overrides that: the press runs it once and the shop
        // panel stays current.
        GameData.Instance.setAndroidBackButtonAction(() => bound++);
        PressBack();
        Assert.Equal(1, bound);
        Assert.Same(shop, panels.currentActivePanel);
    }

    /// <summary>
    /// Escape is held for one frame and released in the next, so key-down and key-up land in
    /// separate frames and each call counts as a single press, as the bound++ counts confirm.
    /// </summary>
    static void PressBack()
    {
        Input.SetKey(KeyCode.Escape, true);
        EngineLoop.RunFrames(1);
        Input.SetKey(KeyCode.Escape, false);
        EngineLoop.RunFrames(1);
    }

    /// <summary>
    /// MenuPanel is added while the object is inactive and the object is activated afterwards, so
    /// the component's enable-time code runs with the CanvasGroup already in place.
    /// </summary>
    static MenuPanel Panel(string name)
    {
        var go = new GameObject(name, typeof(CanvasGroup));
        go.SetActive(false);
        go.AddComponent<MenuPanel>();
        go.SetActive(true);
        return go.GetComponent<MenuPanel>();
    }

    /// <summary>The host's popup, built as a scene load builds it (also used by the Job28 and Job31 tests).</summary>
    internal static T Popup<T>() where T : PopupHandler
    {
        T popup = null;
        // The popup is built inside EngineLoop.Batch and handed out through the lambda into the
        // local.
        EngineLoop.Batch(() => popup = FirstScene.Popup<T>(null));
        return popup;
    }
}
