/*
 * Runs the main menu scene: on start it chooses at most one tutorial or one startup popup, then
 * keeps watching input, Facebook and server state every frame. Startup popups go through a single
 * coroutine that picks a shop offer, a rate-us popup or a level-up reward, in that order. Currency
 * shortages, tutorial completion and logins from another device arrive as callbacks that this
 * component registers with shared singletons and releases again on disable. Facebook login toggles
 * pass a connection check, a server-error check and a one-second tap lock. A successful login then
 * registers with the SWIM login service, which can report a profile conflict that the player
 * resolves by keeping the remote profile or logging out.
 */
using Swim.Social;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuStateManager : MonoBehaviour
{
    /// <summary>
    /// Master switch for NotEnoughCurrency; when false, gem and coin shortage events are ignored
    /// entirely.
    /// </summary>
    public bool notEnoughCurrencyActive = true;

    public PopupHandler PopupScreen;
    public MenuPanel mainPanel;
    public MenuNavigationBar navigationBar;
    public NavigationButton playButton;

    // Tutorials:
    public TutorialAbilityUpgrade TutorialAbilityUpgrade;
    public TutorialGearUpgrade TutorialUpgradeGear;
    public TutorialDailyReward TutorialDailyReward;
    public GameObject TutorialXeldarEscape;
    public FreeChestsHandler FreeChestsHandler;

    public ShopOfferPopupHandler ShopOfferPopup;
    public GameObject RateUsPopup;
    public GameObject UpdateGamePopup;
    public LevelUpRewardPanel LevelUpPopup;
    public GameObject PanelRestoreInfo;

    public GameObject endlessModePopup;

    public ShopPanelHandler ShopPanelHandler;
    public NavigationButton ShopButton;

    public MenuPanel liveEventsPanel;
    public NavigationButton liveEventsButton;

    //Popup to not enough currency
    public NotEnoughCurrencyPopup NotEnoughCurrencyPopUp;

    //Trophies info popup
    public GameObject TrophyInfoPopup;

    /// <summary>
    /// Path under a Resources folder, loaded with Resources.Load in Start when the galaxy reset
    /// popup is due.
    /// </summary>
    public string galaxyResetPopupPrefabPath;

    /// <summary>
    /// Fetched from this same GameObject in Start; the panel switching, the Escape handling and the
    /// shop methods all depend on it being set.
    /// </summary>
    private MenuPanelsManager _panelsManager;

    /// <summary>
    /// Login state seen on the last accepted change; Update compares it with FBManager.IsLoggedIn
    /// to detect a login or logout.
    /// </summary>
    private bool previousFBLoggedIn;
    /// <summary>
    /// Set when this component starts a Facebook login, so only that login continues into SWIM
    /// registration in Update.
    /// </summary>
    private bool loginWithFBToSWIM;
    /// <summary>
    /// Armed by BeginRegisteringWithFBAndSWIM and cleared by the first UserLogout, so the logout
    /// and its analytics event happen once per registration attempt.
    /// </summary>
    private bool logoutSemaphore;
    /// <summary>
    /// Seconds left before another Facebook toggle is accepted; set to 1 per accepted tap and
    /// counted down in Update.
    /// </summary>
    private float fbLoginLogoutDoubleTapPreventTime;

    /// <summary>
    /// Set once LoginFromAnotherDevice has been pointed at this component, so the callback is
    /// assigned only once.
    /// </summary>
    private bool checkinFromAnotherDeviceHandlingOn;
    private bool swimPlayerBanCheckHandled; // If a popup to notify player that his profile if banned is ready to be showed

    /// <summary>
    /// Handle to the running popup coroutine, kept so a new request can stop the old one first.
    /// </summary>
    private Coroutine _showPopupsIfPossibleCoroutine;
    /// <summary>
    /// Kept as the IEnumerator passed to StartCoroutine so the same object can be handed to
    /// StopCoroutine when the timer restarts.
    /// </summary>
    private IEnumerator notEnoughCoroutine;
    /// <summary>
    /// Banner ads are hidden, time scale is reset to 1 and unused assets are released. The method
    /// then shows one item from an if-else chain: galaxy reset popup, endless mode popup, the four
    /// tutorials in fixed order, or the regular popups once the tutorial is complete. Example: with
    /// 30 defined missions the last index is 29, so session level 29 completed for the first time
    /// opens the endless mode popup.
    /// </summary>
    protected virtual void Start()
    {
        Debug.Log("lordetec--MenuStateManager--Start");
        MyAdvertisementManager.OnHideBannerAds();
        Input.multiTouchEnabled = false;
        Time.timeScale = 1f;
        Resources.UnloadUnusedAssets();
        _panelsManager = GetComponent<MenuPanelsManager>();

        // Clears any back-button action left over from a previous scene, so Escape starts with no
        // handler.
        GameData.Instance.setAndroidBackButtonAction(null);

        // Before the tutorial is complete the background connection check stays disabled.
        if (!GameData.Instance.isTutorialCompleted())
            GetComponent<CheckInternetConnection>().enabled = false;

        //TUTORIALS
        int maxMapPartIndex = GameData.Instance.getCampaign().GetTotalDefinedMissions() - 1;
        bool isLastLevelCompleted = GameData.Instance.getSessionLevel() == maxMapPartIndex && GameData.Instance.CompletedCurrentLevelFirstTime;
        if (GameData.Instance.getShouldShowGalaxyResetPopup())
        {
            GameObject panelPrefab = Resources.Load(galaxyResetPopupPrefabPath) as GameObject;
            // The galaxy reset popup is created under the same parent as the update popup, so it
            // shares that canvas layer.
            GameObject panel = Instantiate(panelPrefab, UpdateGamePopup.transform.parent) as GameObject;
            panel.SetActive(true);
        }
        else if (isLastLevelCompleted)
        {
            endlessModePopup.SetActive(true);
        }
        else if (!GameData.Instance.tutorialAbilityUpgradeCompleted)
        {
            TutorialAbilityUpgrade.gameObject.SetActive(true);
        }
        else if (!GameData.Instance.tutorialGearUpgradeCompleted)
        {
            TutorialUpgradeGear.gameObject.SetActive(true);
        }
        else if (!GameData.Instance.tutorialXeldarEscapedCompleted)
        {
            TutorialXeldarEscape.gameObject.SetActive(true);
        }
        else if (!GameData.Instance.tutorialDailyRewardsCompleted)
        {
            // The daily-reward tutorial needs the free chests set up first; FreeChestsHandler is
            // not null-checked on this path.
            FreeChestsHandler.InitFreeChests();
            TutorialDailyReward.gameObject.SetActive(true);        
        }
        else if (canShowPopups())
        {
            showPopupsIfPossible();
        }

        // Runs only after the daily-reward tutorial is done, so it never repeats the
        // initialization done in the branch above in the same Start.
        if (GameData.Instance.tutorialDailyRewardsCompleted && FreeChestsHandler != null)
        {
            FreeChestsHandler.InitFreeChests();
        }

        //POPUPS
        previousFBLoggedIn = FBManager.IsLoggedIn;

        // check to report the internet connection swrve event
        if (SWRVE.GetResourceAttribute<bool>("SWIM", "DisableInternetConnectionPopup", false))
        {
            GetComponent<CheckInternetConnection>().checkConnectionInTheBackground = false;
            GetComponent<CheckInternetConnection>().showNoConnectionPopup = false;
        }

        SWRVE.SendEvent("menu.enterMain", null);
        SWRVE.SendUserAttributes(true);

        // Is showing right after tutorial:
        ShowUpdatePopupIfNeeded();

        // In a live event session the menu opens on the live events panel through the black-screen
        // transition.
        if (GameData.Instance.isLiveEventSession())
        {
            changePanel(liveEventsPanel, liveEventsButton);
        }

        Utils.FixTapSwipeProblem();
    }

    /// <summary>
    /// The branches are tried in order and at most one popup opens. For a shop offer, the coroutine
    /// polls once per frame until ShopManager exists and reports initialized, and only then
    /// configures the offer popup. The rate-us and level-up checks run only when there is no offer.
    /// </summary>
    private IEnumerator showPopupsIfPossibleCoroutine()
    {
        if (canShowPopups())
        {
            ShopOffer offerToDisplay = getShopOfferToDisplay();
            if (offerToDisplay != null)
            {
                Debug.Log("lordetec--showPopupsIfPossibleCoroutine--getShopOfferToDisplay");
                while (ShopManager.Instance == null || !ShopManager.Instance.IsInitialized())
                    yield return new WaitForEndOfFrame();
                ShopOfferPopup.transform.localScale = new Vector3(1, 1, 1);
                ShopOfferPopup.SetDisplayedOffer(offerToDisplay);
                ShopOfferPopup.MainObject.SetActive(false);
            }
            else if (shouldShowRateUsPopup())
            {
                RateUsPopup.SetActive(true);
            }
            else if(shouldShowLevelUpPopup())
            {
                LevelUpPopup.Show();
            }
        }
    }

    /// <summary>
    /// Stops any earlier run before starting a new one, so Start and TutorialCompleted never leave
    /// two popup coroutines running together.
    /// </summary>
    private void showPopupsIfPossible()
    {
        if (_showPopupsIfPossibleCoroutine != null)
        {
            StopCoroutine(_showPopupsIfPossibleCoroutine);
        }

        _showPopupsIfPossibleCoroutine = StartCoroutine(showPopupsIfPossibleCoroutine());
    }

    /// <summary>
    /// Popups are allowed only once the tutorial is complete.
    /// </summary>
    public bool canShowPopups()
    {
        return GameData.Instance.isTutorialCompleted();
    }

    void ShowUpdatePopupIfNeeded()
    {
        // Shown only when an update is required and the tutorial is complete; TutorialCompleted
        // calls this again, so the popup still appears right after the tutorial.
        if (GameData.Instance.shouldGameAskForUpdate() && GameData.Instance.isTutorialCompleted())
            UpdateGamePopup.gameObject.SetActive(true);
    }

    /// <summary>
    /// Covers the screen and waits 1 second of real time, which ignores Time.timeScale. It then
    /// switches panel and button, and waits to the end of the frame so the new panel has drawn
    /// before the black screen is removed.
    /// </summary>
    private IEnumerator changePanelCoroutine(MenuPanel panel, NavigationButton button)
    {
        TransitionManager.Instance.setBlackScreen(true);
        yield return new WaitForSecondsRealtime(1f);
        _panelsManager.ChangeActivePanel(panel);
        navigationBar.ChangeActiveButton(button);
        yield return new WaitForEndOfFrame();
        TransitionManager.Instance.setBlackScreen(false);
    }

    private void changePanel(MenuPanel panel, NavigationButton button)
    {
        StartCoroutine(changePanelCoroutine(panel,  button));
    }

    /// <summary>
    /// Subscribes to GameData events and raises both menu-entrance counters by one on every enable;
    /// getShopOfferToDisplay reads these counters for the horde and boss fight offers. The shop's
    /// chest opening panel is pointed at this menu's panel when the ShopManager already exists.
    /// </summary>
    private void OnEnable()
    {
        GameData.Instance.TutorialCompleted += TutorialCompleted;
        GameData.Instance.NotEnoughGems += NotEnoughGems;
        GameData.Instance.NotEnoughCoins += NotEnoughCoins;
        GameData.Instance.SetMenuEntrancesCounterOffer1(GameData.Instance.GetMenuEntrancesCounterOffer1() + 1);
        GameData.Instance.SetMenuEntrancesCounterOffer2(GameData.Instance.GetMenuEntrancesCounterOffer2() + 1);

        if (ShopManager.Instance)
        {
            ShopManager.Instance.ChestOpeningPanel = ShopPanelHandler.chestOpeningPanel;
        }
    }

    /// <summary>
    /// Unsubscribes only while the GameData instance still exists, so teardown does not touch a
    /// destroyed singleton.
    /// </summary>
    private void OnDisable()
    {
        if (GameData.Instance)
        {
            GameData.Instance.TutorialCompleted -= TutorialCompleted;
            GameData.Instance.NotEnoughGems -= NotEnoughGems;
            GameData.Instance.NotEnoughCoins -= NotEnoughCoins;
        }
    }

    void NotEnoughGems(int lackOfGems)
    {
        NotEnoughCurrency(lackOfGems, GameCurrency.GEMS);
    }

    void NotEnoughCoins(int lackOfCoins)
    {
        NotEnoughCurrency(lackOfCoins, GameCurrency.COINS);
    }

    /// <summary>
    /// Works in two steps. When the popup's showPopup is false, the active flag is set and a timer
    /// is started that clears it after timeToDeactivate seconds, replacing any earlier timer. When
    /// showPopup is true, the popup opens with the missing amount and the flag is cleared.
    /// </summary>
    void NotEnoughCurrency(int lackOfCoins, GameCurrency currency)
    {
        if (notEnoughCurrencyActive)
        {
            if (NotEnoughCurrencyPopUp.showPopup)
            {
                NotEnoughCurrencyPopUp.ShowCurrencyPopup(lackOfCoins, currency);

                NotEnoughCurrencyPopUp.SetActivePopUpFlag(false);
            }
            else
            {
                NotEnoughCurrencyPopUp.SetActivePopUpFlag(true);

                if (notEnoughCoroutine != null)
                {
                    StopCoroutine(notEnoughCoroutine);
                }
                notEnoughCoroutine = DeactivePopup();
                StartCoroutine(notEnoughCoroutine);
            }
        }
    }


    /// <summary>
    /// Waits in scaled time, so a paused time scale also delays the reset of the flag.
    /// </summary>
    IEnumerator DeactivePopup()
    {
        yield return new WaitForSeconds(NotEnoughCurrencyPopUp.timeToDeactivate);
        NotEnoughCurrencyPopUp.SetActivePopUpFlag(false);
    }

    #region swim
    /// <summary>
    /// Invoked by the GameData TutorialCompleted event: the update popup and the regular popups get
    /// their chance as soon as the tutorial ends, not only on the next menu start.
    /// </summary>
    private void TutorialCompleted()
    {
        ShowUpdatePopupIfNeeded();
        showPopupsIfPossible();
    }

    /// <summary>
    /// Queued analytics events are sent first, because the game opens the store page and
    /// force-quits right after.
    /// </summary>
    public void OnUpdateGameClick()
    {
        SWRVE.SendEvent("menu.gotoGameUpdate", null);
        SwrveComponent.Instance.SDK.SendQueuedEvents();
        Application.OpenURL(GameData.GetStoreGameURL());
        Utils.ForceQuit();
    }
    #endregion

    #region Logging from another device
    /// <summary>
    /// Acts only while the MainMenu scene is active. Any open popup is closed first, so the new one
    /// replaces it. Reconnect restarts the login service and then reloads MainMenu through
    /// AfterRestart; Exit quits the application.
    /// </summary>
    private void CheckInFromAnotherDeviceDelegate()
    {
        if(SceneManager.GetActiveScene().name == "MainMenu")
        {
            if (PopupScreen.IsOpened())
                PopupScreen.ClosePopup();
            PopupScreen.ShowPopup(Localizer.text("OTHER_ACCOUNT_LOGIN"), Localizer.text("OTHER_ACCOUNT_LOGIN_POPUP"), "OTHER_ACCOUNT_LOGGEDIN", Localizer.text("RECONNECT"), Localizer.text("EXIT"), null, null, false, false, false, () => { SWIMManager.Instance.LoginService.Restart(AfterRestart); }, () => { Utils.ForceQuit(); });
        }
    }  

    private void AfterRestart()
    {
        TransitionManager.Instance.transitionTo("MainMenu");
    }
    #endregion

    /**
     * Check if player gets the level up bonus;
     */
    private bool shouldShowLevelUpPopup()
    {
        // player level index:
        //..., 0, 1, 2, ...
        int playerLevelRewardGiven = GameData.Instance.getPlayerLevelRewardGiven() + 1;
        // Worked case: reward given for level index 2 gives 3, so a player at level 3 or higher
        // qualifies, unless the debug switch disables the popup.
        int playerLevel = GameData.Instance.getPlayerLevel();

        return playerLevelRewardGiven <= playerLevel && ! GameData.Instance.DebugDisableLevelUpPopup;
    }
    
    // check the shop offers in order:
    // first discard the outdated shop offers
    // then check if the special offer can be shown and return it,
    // then check if the custom offer can be shown and return it,
    // then check the live events, horde and boss fight offers,
    // finally return null if no banner/popup should be shown
    private ShopOffer getShopOfferToDisplay()
    {
        // Both generated offers are created before either is checked. The later candidates are
        // fixed list entries 18, 20 and 21. Horde and boss fight offers also need their live event
        // available and both of the named weapons still locked. Each counter check resets its
        // counter only when that check actually runs.
        ShopOffersManager.Instance.DiscardOldShopOffers();

        PioneerSkills skills = GameData.Instance.getSkills();

        ShopOffer specialOffer = ShopOffersManager.Instance.GenerateSpecialOffer();
        ShopOffer customOffer = ShopOffersManager.Instance.GenerateCustomOffer();
        if (canOfferBeShownAsPopup(specialOffer)) return specialOffer;
        if (canOfferBeShownAsPopup(customOffer)) return customOffer;

        if (checkOfferAvailability(GameData.Instance.GetLiveEventsOfferCounter(), SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "EventsOfferFrequency1", 3),
            ShopOffersManager.Instance.ShopOffersList[18], GameData.Instance.SetLiveEventsOfferCounter))
            return ShopOffersManager.Instance.ShopOffersList[18];

        if (LiveEventsController.Instance.isLiveEventAvailable(LiveEventType.HORDE.ToString()) && skills.LaserGun.IsLocked() && skills.EnergyShotgun.IsLocked()
            && checkOfferAvailability(GameData.Instance.GetMenuEntrancesCounterOffer1(), SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "CompleteHordeOfferFrequency", 4),
            ShopOffersManager.Instance.ShopOffersList[20],
            GameData.Instance.SetMenuEntrancesCounterOffer1))
            return ShopOffersManager.Instance.ShopOffersList[20];

        if (LiveEventsController.Instance.isLiveEventAvailable(LiveEventType.BOSSFIGHT.ToString()) && skills.Flamethrower.IsLocked() && skills.MachineGun.IsLocked()
            && checkOfferAvailability(GameData.Instance.GetMenuEntrancesCounterOffer2(), SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "CompleteBossesOfferFrequency", 5),
            ShopOffersManager.Instance.ShopOffersList[21],
            GameData.Instance.SetMenuEntrancesCounterOffer2))
            return ShopOffersManager.Instance.ShopOffersList[21];

        return null;
    }

    /// <summary>
    /// On success the interval is subtracted, not the counter zeroed, so any surplus carries over,
    /// and the player data is saved at once. Example: counter 7, interval 3 sets the counter to 4
    /// and returns true; counter 2 returns false and nothing changes.
    /// </summary>
    private bool checkOfferAvailability(int counter, int interval, ShopOffer offer, Action<int> counterSetter)
    {
        if (counter >= interval)
        {
            counterSetter(counter - interval);
            GameData.Instance.savePlayerData();
            return true;
        }
        return false;
    }

    // Check if the shop offer can be displayed as a pop-up.
    private bool canOfferBeShownAsPopup(ShopOffer offer)
    {
        // Only these seven list entries can ever appear as a popup; any other offer returns false
        // before its fields are read.
        List<ShopOffer> validOffers = new List<ShopOffer>
        {
            ShopOffersManager.Instance.ShopOffersList[0],
            ShopOffersManager.Instance.ShopOffersList[2],
            ShopOffersManager.Instance.ShopOffersList[5],
            ShopOffersManager.Instance.ShopOffersList[6],
            ShopOffersManager.Instance.ShopOffersList[8],
            ShopOffersManager.Instance.ShopOffersList[9],
            ShopOffersManager.Instance.ShopOffersList[10]
        };

        if ((!validOffers.Contains(offer))) return false;

        bool minMissionReached;
        bool isNotPurchased;
        bool isNotRestored;
        bool alreadyShown;

        // First throws if no list entry has this suffix, which makes the whole check depend on
        // both welcome-offer suffixes being present.
        if (offer == ShopOffersManager.Instance.ShopOffersList.First(x => x.ProductSuffix == suffix.wel_off_1)) // first welcome offer
        {
            // ShownAfterMission is 1-based and the highest completed level is compared 0-based, by
            // exact equality. Example: the default 4 gives 3, so the offer qualifies only while
            // the highest completed level is exactly 3.
            int offerIsAvailableAfterMissionId = SWRVE.GetResourceAttribute<int>("WelcomeOffer", "ShownAfterMission", 4) - 1;
            minMissionReached = GameData.Instance.getHighestCompletedLevel() == offerIsAvailableAfterMissionId ;
        }
        else if (offer == ShopOffersManager.Instance.ShopOffersList.First(x => x.ProductSuffix == suffix.wel_off_3)) // third welcome offer
        {
            // Same rule for the third welcome offer: the default 8 gives index 7, and the offer
            // qualifies only at exactly that level.
            int offerIsAvailableAfterMissionId = SWRVE.GetResourceAttribute<int>("WelcomeOffer3", "ShownAfterMission", 8) - 1;
            minMissionReached = GameData.Instance.getHighestCompletedLevel() == offerIsAvailableAfterMissionId;
        }
        else
        {
            minMissionReached = true;
        }

        isNotPurchased = !GameData.Instance.GetVerifiedPurchasesIds().Contains(offer.TransactionIdSuffix);
        isNotRestored = !GameData.Instance.GetRestoredPurchasesIds().Contains(offer.TransactionIdSuffix);
        // True when the offer's id is not among the seen popups, so despite its name this flag
        // means not yet shown.
        alreadyShown = !GameData.Instance.GetSeenOfferPopups().Contains(offer.TransactionIdSuffix);

        return isNotPurchased && isNotRestored && alreadyShown && minMissionReached;
    }

    /**
     * Should the rate us popup appear?
     */
    private bool shouldShowRateUsPopup()
    {
        int rateUsShownAfterMissionNr = SWRVE.GetResourceAttribute<int>("RateUs", "ShownAfterMission", 5);
        int highestCompletedMission = GameData.Instance.getHighestCompletedLevel();
        bool sawRateUsPopup = GameData.Instance.SawRateUsPopup;
        return false;
    }

    /// <summary>
    /// The popup stays open after a button click, so the randomize button can keep filling in
    /// names. The input allows at most 12 characters. On end of edit, a name shorter than 3
    /// characters after trimming is replaced with the placeholder text; otherwise the trimmed text
    /// is kept.
    /// </summary>
    public void ShowPopupChooseName()
    {
        PopupScreen.AutoCloseOnButtonClick = false;
        PopupScreen.mainInputField.characterLimit = 12;
        PopupScreen.mainInputField.onEndEdit.AddListener(delegate(string str)
        {
            if (str.Trim().Length < 3)
            {
                PopupScreen.mainInputField.text = PopupScreen.mainInputFieldPlaceholder.text;
            }
            else
            {
                PopupScreen.mainInputField.text = str.Trim();
            }
        });
        PopupScreen.ShowPopup(Localizer.Instance.getLocalizedText("POPUP_NAME_CALL"), Localizer.Instance.getLocalizedText("POPUP_NAME_INSERT"), "ChangeNamePopup", Localizer.Instance.getLocalizedText("POPUP_NAME_ACCEPT"),
            Localizer.Instance.getLocalizedText("POPUP_NAME_RANDOMIZE"), String.Empty, GameData.Instance.getPlayerName(), false, false, true, () => { PopupScreen.setNewPlayerName(); }, () => { PopupScreen.generateRandomName(); });

        PopupScreen.CloseButton.SetActive(true);
    }
    private void RetryCheckConnection()
    {
        StartCoroutine(RetryCheckConnectionRoutine());
    }

    /// <summary>
    /// Waits 0.1 seconds of real time, then runs the whole toggle again, including the connection
    /// check.
    /// </summary>
    private IEnumerator RetryCheckConnectionRoutine()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        ToggleFacebookLoginLogout();
    }

    /// <summary>
    /// When offline after the tutorial, the connection popup is offered with a retry; if showPopup
    /// returns true the toggle stops there. Otherwise a pending server error stops it. Only then
    /// does the one-second tap lock apply: log out when logged in, or log in and mark the login for
    /// SWIM registration.
    /// </summary>
    public void ToggleFacebookLoginLogout()
    {
        if(!InternetConnectionManager.Instance.isConnected() && GameData.Instance.isTutorialCompleted())
        {
            if (GetComponent<CheckInternetConnection>().showPopup(RetryCheckConnection))
                return;
        }
        else
        {
            if (!CheckSwimErrors())
                return;
        }
        
        if (fbLoginLogoutDoubleTapPreventTime > 0) return;
        fbLoginLogoutDoubleTapPreventTime = 1;
        if (FBManager.IsLoggedIn)
        {
            FBManager.FBlogout();
        }
        else
        {
            loginWithFBToSWIM = true;
            FBManager.FBlogin();
        }
    }

    public void ShowRestoreNotification()
    {
        PanelRestoreInfo.SetActive(true);
    }

    /// <summary>
    /// Each frame the method handles, in order: Escape, Facebook state changes, a requested
    /// Facebook logout, the tap-lock countdown, and the one-time SWIM callback and ban checks.
    /// </summary>
    void Update()
    {
        // Escape is ignored while the shared popup is visible; it first goes to any registered
        // back-button action, which reports whether it handled the press.
        if (Input.GetKeyDown(KeyCode.Escape) && !PopupScreen.gameObject.activeSelf)
        {
            if (GameData.Instance.executeAndroidBackButtonAction())
            {
                //back pressed was handled by some other game item, do nothing,
            }
            else
            {
                if (GameData.Instance.isTutorialCompleted())
                {
                    // On the main panel, a back action that closes the popup is registered and the
                    // Java exit method is called with the current Unity activity. The action is
                    // then cleared again. On any other panel, Escape returns to the main panel and
                    // the play button.
                    if (_panelsManager.currentActivePanel == mainPanel)
                    {
                        Debug.Log("lordetec--MenuStateManager--Escape");
                        GameData.Instance.setAndroidBackButtonAction(() => { PopupScreen.ClosePopup(); GameData.Instance.setAndroidBackButtonAction(null); });
                        AndroidJavaObject javaClass = new AndroidJavaClass("org.roid.sharp.ILBridge");
                        javaClass.CallStatic("exit", new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"));
                        GameData.Instance.setAndroidBackButtonAction(null);
                    }
                    else
                    {
                        _panelsManager.ChangeActivePanel(mainPanel);
                        navigationBar.ChangeActiveButton(playButton);
                    }
                }
            }
        }

        if (previousFBLoggedIn != FBManager.IsLoggedIn)
        {
            // First condition is for logon
            // Second condition is for logoff - FBManager.IsLoggedIn returns true even after logoff itself.
            if (FBManager.IsLoggedIn == false || (FBManager.IsLoggedIn && !string.IsNullOrEmpty(GameData.Instance.GetPlayerFaceBookID())))
            {
                previousFBLoggedIn = FBManager.IsLoggedIn;
                PlayerPanelHandler playerPanelHandler = FindObjectOfType<PlayerPanelHandler>();
                if (playerPanelHandler != null) playerPanelHandler.UpdateLoginToFacebookButtonText();
                // Registration with SWIM runs only for a login that ToggleFacebookLoginLogout
                // started, and loginWithFBToSWIM is cleared first so it runs once.
                if (loginWithFBToSWIM)
                {
                    if (FBManager.IsLoggedIn)
                    {
                        loginWithFBToSWIM = false;
                        BeginRegisteringWithFBAndSWIM();
                    }
                }
            }
        }

        // should user be logged out from SWIM - must be performed here since popup window closing on Android platform
        // when Log in window is shown after token has expired.
        // If code is performed from ConnectionService.cs -> ConflictHandling -> Facebook token expired, Android crashed, does not matter weather
        // FBManager is started or ended from this class. However Unity editor did not have any issues.
        if (SWIMManager.Instance != null && SWIMManager.Instance.ShouldUserLogoutFromFacebook)
        {
            FBManager.FBlogout();
            SWIMManager.Instance.ShouldUserLogoutFromFacebook = false;
        }

        // this prevents users from tapping Facebook login/logout twice.
        if (fbLoginLogoutDoubleTapPreventTime >= 0)
        {
            fbLoginLogoutDoubleTapPreventTime -= Time.unscaledDeltaTime;
        }

        if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService != null)
        {
            // The ConnectionService may appear later than Start, so the callback is attached on
            // the first frame it exists.
            if (!checkinFromAnotherDeviceHandlingOn)
            {
                SWIMManager.Instance.ConnectionService.LoginFromAnotherDevice = CheckInFromAnotherDeviceDelegate;
                checkinFromAnotherDeviceHandlingOn = true;
            }

            // The ban popup is requested once; swimPlayerBanCheckHandled is set even if the popup
            // was skipped because another popup was active.
            if (SWIMManager.Instance.ConnectionService.SwimPlayerIsBanned && !swimPlayerBanCheckHandled)
            {
                SwimPlayerBanCheckPopup();
                swimPlayerBanCheckHandled = true;
            }
        }
    }

    void SwimPlayerBanCheckPopup()
    {
        // Create popup here that instructs a user on how to contact admins

        if (!PopupScreen.gameObject.activeInHierarchy)
        {
            // The popup cannot be dismissed by Android back or its back button. OK closes it, and
            // the report button sends the ban report with error code 2.403.90.
            ErrorReporting ER = PopupScreen.GetComponent<ErrorReporting>();
            PopupScreen.DisableAndroidBackButton();
            PopupScreen.ShowPopup(Localizer.text("INFO"), Localizer.text("PLAYER_BANNED") + "\n(error: 2.403.90)", "BAN_REPORT", Localizer.text("OK"), string.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, () => { PopupScreen.ClosePopup(); }, null, () => { ER.ReportIssue("2.403.90", SWIMManager.Instance.ConnectionService.SwimPlayerBannedReport); });
            PopupScreen.AutoCloseOnButtonClick = false;
            PopupScreen.BackButton.gameObject.SetActive(false);
        }
    }

    //Not Ideal, but it is what it is
    void BeginRegisteringWithFBAndSWIM() 
    {
        logoutSemaphore = true;
        SWIMManager.Instance.LoginService.LoginErrorOccured = LoginErrorOccured;
        SWIMManager.Instance.LoginService.ConflictOccured = ConflictOccured;
        SWIMManager.Instance.LoginService.LoginWithFacebook(LoginType.Initial, GameData.Instance.GetPlayerFaceBookID());  
    }

    private void LoginErrorOccured() 
    {
        FBManager.FBlogout();
    }

    /// <summary>
    /// Yes retries the Facebook login as continue-with-remote-profile: success downloads the remote
    /// profile and an error logs out. Log out calls UserLogout directly. Only the yes choice sends
    /// its analytics event here.
    /// </summary>
    private void ConflictOccured()
    {
        PopupScreen.ShowPopup(Localizer.text("FACEBOOK"), Localizer.text("FACEBOOK_CONTINUE_PROGRESS"), "FACEBOOK_PROGRESS_POPUP",
            Localizer.text("YES"), Localizer.text("LOG_OUT"), null, null, false, false, false,
            () => { SWIMManager.Instance.LoginService.LoginSuccessfull = DownloadRemoteProfileAction;
                SWIMManager.Instance.LoginService.LoginErrorOccured = UserLogout;
                SWIMManager.Instance.LoginService.LoginWithFacebook(LoginType.ContinueWithRemoteProfile, GameData.Instance.GetPlayerFaceBookID());
                SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
                eventBuilder.AddParam("choice", "yes");
                SWRVE.SendEvent("profile.syncpopup", eventBuilder);
            }, UserLogout);
       
    }

    private static void UploadToRemoteProfileAction()
    {
        string base64Profile = GameData.Instance.getPlayerDataAsBase64();
        SWIMManager.Instance.UploadProfileToRemote(base64Profile, () =>
        {
        }, () =>
        {
        });
    }

    /// <summary>
    /// A non-empty remote profile replaces the local data. The name and language strings are then
    /// refreshed and MainMenu reloads to apply it. An empty profile means nothing is stored
    /// remotely, so the local data is uploaded and the name is synced instead.
    /// </summary>
    private static void DownloadRemoteProfileAction()
    {
        SWIMManager.Instance.DownloadRemoteProfile((profile) =>
        {
            if (!String.IsNullOrEmpty(profile))
            {
                GameData.Instance.setPlayerDataFromBase64(profile);
                SWIMManager.Instance.ChangeName(GameData.Instance.getPlayerName());
                Localizer.Instance.loadStrings(GameData.Instance.GetPlayerLanguage());
                TransitionManager.Instance.transitionTo("MainMenu");
            }
            else
            {
                profile = GameData.Instance.getPlayerDataAsBase64();
                SWIMManager.Instance.UploadProfileToRemote(profile, () =>
                {
                }, () =>
                {
                });
                SWIMManager.Instance.ChangeName(GameData.Instance.getPlayerName());
            }
        }, () =>
        {
        });
    }

    /// <summary>
    /// Only the first call after BeginRegisteringWithFBAndSWIM acts, so the error path and the
    /// popup's logout button do not log out twice or send two events.
    /// </summary>
    private void UserLogout() 
    {
        if (logoutSemaphore)
        {            
            logoutSemaphore = false;
            FBManager.FBlogout();
            SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
            eventBuilder.AddParam("choice", "logout");
            SWRVE.SendEvent("profile.syncpopup", eventBuilder);
        }
    }

    #region Shop  
    /// <summary>
    /// Both overloads switch the navigation bar and panel to the shop first, then let the shop
    /// handler open at the given tile or currency.
    /// </summary>
    public void OpenShop(RectTransform shopTile)
    {
        changeNavigationButtonAndPanelToShop();
        ShopPanelHandler.OpenShop(shopTile);
    }

    public void OpenShop(GameCurrency currency)
    {
        changeNavigationButtonAndPanelToShop();
        ShopPanelHandler.OpenShop(currency);
    }

    private void changeNavigationButtonAndPanelToShop()
    {
        navigationBar.ChangeActiveButton(ShopButton);
        _panelsManager.ChangeActivePanel(ShopPanelHandler.GetComponent<MenuPanel>());
    }

    #endregion

    /// <summary>
    /// Returns true when there is nothing to show. A message is shown only when the tutorial is
    /// complete and no popup is already active. Otherwise it shows a non-dismissable popup, clears
    /// ServerErrorMessage so the same error is not shown again, and returns false, which
    /// ToggleFacebookLoginLogout treats as stop.
    /// </summary>
    public bool CheckSwimErrors()
    {
        if(SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService != null && !String.IsNullOrEmpty(SWIMManager.Instance.ConnectionService.ServerErrorMessage) 
            && GameData.Instance.isTutorialCompleted() && !PopupScreen.gameObject.activeInHierarchy)
        {
            // Maintenance errors offer only Exit and a report with code 2.510.0; the server's own
            // message replaces the localized text when present.
            if(SWIMManager.Instance.ConnectionService.ErrorIsMaitananceMessage)
            {
                Debug.Log("lordetec--MenuStateManager--CheckSwimErrors--服务器维护中");
                String msg = Localizer.text("SWRVE_MAINTENANCE");
                if (!String.IsNullOrEmpty(SWIMManager.Instance.ConnectionService.ServerErrorMessage))
                {
                    msg = SWIMManager.Instance.ConnectionService.ServerErrorMessage;
                }
                ErrorReporting ER = PopupScreen.GetComponent<ErrorReporting>();
                PopupScreen.DisableAndroidBackButton();
                PopupScreen.ShowPopup(Localizer.text("INFO"), msg + "\n(error: 2.510.0)", "SWIM_MAITANANCE", Localizer.text("EXIT"), String.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, () => { Utils.ForceQuit(); }, null, () => { ER.ReportIssue("2.510.0", String.Empty); });
                PopupScreen.AutoCloseOnButtonClick = false;
                PopupScreen.BackButton.gameObject.SetActive(false);
            }
            else
            {
                // Any other server error is shown as a connection failure with code 2.100.0. Retry
                // starts a SWIM reconnect, and the report button files the issue.
                ErrorReporting ER = PopupScreen.GetComponent<ErrorReporting>();
                Debug.Log("lordetec--MenuStateManager--CheckSwimErrors");
                PopupScreen.DisableAndroidBackButton();
                PopupScreen.ShowPopup(Localizer.text("INFO"), Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 2.100.0)", "SWIM_MAITANANCE", Localizer.text("SYS_NO_CONNECTION_RETRY"), Localizer.text("EXIT"), Localizer.text("REPORT_ISSUE"), null, false, true, false, () => { SWIMManager.Instance.StartReconnect(); }, null, () => { ER.ReportIssue("2.100.0", String.Empty); });
                PopupScreen.AutoCloseOnButtonClick = false;
                PopupScreen.BackButton.gameObject.SetActive(false);
            }
            SWIMManager.Instance.ConnectionService.ServerErrorMessage = null;
            return false;
        }
        return true;
    }
}
