/*
 * Displays one live event as a UI tile. SetEvent stores the event and the panel handler, loads the
 * first reward chest with a non-empty name, and registers that chest with the panel's chest
 * switcher before filling the texts, the unlock requirement and the play button. While the tile is
 * enabled and has a PlayButton, a coroutine refreshes the countdown and the button state every
 * half second; once the end timestamp passes, it requests messages and destroys the tile. The
 * background comes from a render-camera scene chosen by event level or by
 * AdditionalRenderTextureIndexToUse. It shows either the live camera preview or, for finished
 * events, a leaderboard whose id is fetched with retries. The environment and enemy prefabs it
 * loads asynchronously are destroyed together with the tile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsTileHandler : MonoBehaviour
{
    [Header("Text Elements Settings")]
    public Text TypeTitleText;
    public Text ChestNameText;
    public Text DamageBonusesText;

    [Header("Play Button Settings")]
    public GameObject PlayButton;
    public Image PlayButtonBackgroundColorImage;
    public Image PlayButtonTopColorImage;
    public Color ActiveButtonBackgroundColor;
    public Color ActiveButtonForegroundColor;
    public Color DisabledButtonBackgroundColor;
    public Color DisabledButtonForegroundColor;
    public DisableableButton DisablealbeButtonHandler;
    [Tooltip("Reference Play Text Elememt for Button With Cost and with No cost situtation")]
    public Text[] PlayButtonTexts;
    public Text PlayButtonEntryFeeText;
    public Text PlayButtonTimerText;
    /// <summary>
    /// Index into PlayButtonTexts of the label shown when the event is playable. It stays at its
    /// default 0 unless the event has an entrance fee, in which case it becomes 1. Index 2 is the
    /// disabled-state label, so the array needs at least three entries.
    /// </summary>
    private int CurrentlyActiveButtonIndex;
    public Image PlayButtonEntryFeeCurrencyImage;

    public LiveEventsInfoPanelHandler InfoPanel;

    [Header("Requirements Elements")]
    [Tooltip("In case we want not to show the panel at all")]
    public bool DoNotShowRequirementsPanel = false;
    public GameObject RequirementIconRootRef;
    public Image RequirementIconImageRef;
    public Image RequirementIconBackgroundImageRef;
    public Text RequirementTextLine1Ref;
    public Text RequirementTextLine2Ref;
    public Text RequirementTextLine3Ref;
    public Color RequirementLevelColor;

    [Header("Panels")]
    public GameObject RequirementsPanelRoot;
    public GameObject RewardsPanelRoot;
    public GameObject LeaderboardsHoverInfoTextRef;

    public RewardProgressBar RewardProgressBarHandler;
    public GameObject LeaderboardsWrapper;


    [Header("Background Scene Elements")]
    public UnityEngine.UI.RawImage BackgroundRawImageTextureRef;

    [Header("Other")]
    public GameObject InfoButton;
    public Text[] RewardRankPoints;

    public GameObject LeaderboardsPrefab;

    /// <summary>
    /// Null until SetEvent runs. The timer coroutine started in OnEnable checks it and does nothing
    /// before then.
    /// </summary>
    protected LiveEvent _liveEvent;
    protected DelayedButton PlayButtonHandler;
    private LeaderboardHandler leaderboardsPanel;
    private bool InfoPanelIsOpen = false;

    public LiveEventsPanelHandler LiveEventsPanelHandlerReference;

    public ScrollRectExtended LeaderboardLocalScrollRectExtendedRef;
    public ScrollRectExtended LeaderboardGlobalScrollRectExtendedRef;
    protected TokenCurrencyChest RewardChest;
    protected int ChestIndex;
    /// <summary>
    /// Set only when this tile opened the shared info panel. OnDestroy uses it to decide whether to
    /// close that panel.
    /// </summary>
    LiveEventsInfoPanelHandler MyInfoPanelRef;

    protected LiveEventsAllBackgroundsHandler LiveEventsAllBackgroundsHandlerRef;
    protected bool RequirementsWasMet;
    protected LiveEventsBackgroundHandler LiveEventsBackgroundHandlerRef;

    private GameObject EnvironmentObject;
    private GameObject EnemiesObject;
    private GameObject CameraObject;

    /// <summary>
    /// -1 means the event's eventLevel picks the background, the enemies prefab path and the map
    /// config. Any other value replaces that index, and the map config loaded is numbered index+1,
    /// so 0 loads the one ending in "01".
    /// </summary>
    public int AdditionalRenderTextureIndexToUse = -1;

    /// <summary>
    /// Set just before Destroy, whose effect is deferred until the end of the frame, so callers can
    /// see that removal is already pending.
    /// </summary>
    private bool IsToBeDestroyed = false;
    /// <summary>
    /// Keeps the argument of SetUpTileComponents so that SetUpCameraAndBackground, which takes no
    /// parameters, can force the event to be treated as unfinished.
    /// </summary>
    private bool DoNotCheckLiveEventsCompletionStatusForCamera = false;
    public GameObject LoadingIndicator;
    /// <summary>
    /// Kept so OnDisable can stop the loop. OnEnable starts a fresh one each time the tile is
    /// enabled.
    /// </summary>
    private Coroutine timerUpdateRoutine;

    public bool GetIsToBeDestroyed()
    {
        return IsToBeDestroyed;
    }

    public void Awake()
    {
        // If no backgrounds handler exists in the scene, SetUpCameraAndBackground skips all
        // camera, leaderboard and environment setup.
        LiveEventsAllBackgroundsHandlerRef = FindObjectOfType<LiveEventsAllBackgroundsHandler>();
    }

    /// <summary>
    /// Creates the leaderboard prefab only once, under LeaderboardsWrapper, and moves it to the
    /// first sibling slot. It then gives both inner scroll views the ScrollRect above the tile
    /// container and sets their PreventHorizontalScrolling flag.
    /// </summary>
    private void ActivateLeaderboards()
    {
        if (leaderboardsPanel == null)
        {
            var prefabGO = Instantiate(LeaderboardsPrefab, LeaderboardsWrapper.transform);
            this.leaderboardsPanel = prefabGO.GetComponent<LeaderboardHandler>();
            prefabGO.transform.SetAsFirstSibling();

            this.leaderboardsPanel.GlobalScrollRectExtended.PreventHorizontalScrolling = true;
            this.leaderboardsPanel.GlobalScrollRectExtended.SetHorizontalScrollingSrollRectReference(LiveEventsPanelHandlerReference.tileContainer.GetComponentInParent<ScrollRect>());
            this.leaderboardsPanel.LocalScrollRectExtended.PreventHorizontalScrolling = true;
            this.leaderboardsPanel.LocalScrollRectExtended.SetHorizontalScrollingSrollRectReference(LiveEventsPanelHandlerReference.tileContainer.GetComponentInParent<ScrollRect>());
        }
    }

    /// <summary>
    /// The order matters. RewardChest must be loaded before SetupChest reads its name, and
    /// RequirementsWasMet is computed in SetUpTileComponents before the immediate timer update, so
    /// the first button state appears without waiting for a coroutine tick.
    /// </summary>
    public virtual void SetEvent(LiveEvent liveEvent, LiveEventsPanelHandler LiveEventsPanelHandlerReferenceToSet)
    {
        _liveEvent = liveEvent;
        LiveEventsPanelHandlerReference = LiveEventsPanelHandlerReferenceToSet;

        //The chest for UI popup
        foreach (LiveEventReward eventChest in _liveEvent.rewards)
        {
            // Only the first reward with a non-empty chestName is used, loaded from Resources
            // under Config/TokenCurrencyChests; later rewards are ignored.
            if (eventChest.chestName.Length > 0)
            {
                RewardChest = Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/" + eventChest.chestName);
                break;
            }
        }
        SetupChest();
        SetUpTileComponents();
        UpdateTimerAndPlayButtonActivity();
    }

    /// <summary>
    /// Keeps the index returned by the chest switcher so ClickInfo can pass it to the info panel.
    /// Subclasses may replace this step.
    /// </summary>
    protected virtual void SetupChest()
    {
        ChestIndex = LiveEventsPanelHandlerReference.ChestsSwitcherHandler.SetChestByName(RewardChest.name, true);
    }

    /// <summary>
    /// Resets every play label to hidden with the play text, then shows only the one at
    /// CurrentlyActiveButtonIndex. Requirements are evaluated before the camera setup because
    /// SetUpCameraAndBackground reads RequirementsWasMet.
    /// </summary>
    protected virtual void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false)
    {
        TypeTitleText.text = _liveEvent.eventType;

        //Reset Buttons Texts
        for (int i = 0; i < PlayButtonTexts.Length; i++)
        {
            PlayButtonTexts[i].gameObject.SetActive(false);
            PlayButtonTexts[i].text = Localizer.text("LIVE_EVENTS_TILE_PLAY");
        }
        if (_liveEvent.entranceFeeCost > 0)
        {
            CurrentlyActiveButtonIndex = 1;
            // For example, a cost of 50 is inserted into the localized entry fee format.
            // Currencies other than coins and gems leave the icon sprite unchanged.
            PlayButtonEntryFeeText.text = string.Format(Localizer.text("LIVE_EVENTS_TILE_ENTRY_FEE"), _liveEvent.entranceFeeCost);
            if (_liveEvent.entranceFeeCurrency == GameCurrency.COINS)
            {
                PlayButtonEntryFeeCurrencyImage.sprite = LiveEventsPanelHandlerReference.CoinsCurrencySprite;
            }
            else if (_liveEvent.entranceFeeCurrency == GameCurrency.GEMS)
            {
                PlayButtonEntryFeeCurrencyImage.sprite = LiveEventsPanelHandlerReference.GemsCurrencySprite;
            }
        }

        // Guards against an index beyond the array. The disabled path further down still indexes
        // up to 2 without a guard.
        if (CurrentlyActiveButtonIndex < PlayButtonTexts.Length)
        {
            PlayButtonTexts[CurrentlyActiveButtonIndex].gameObject.SetActive(true);
        }

        DoNotCheckLiveEventsCompletionStatusForCamera = DoNotCheckLiveEventsCompletionStatus;
        SetUpUnlockRequirements();
        SetUpCameraAndBackground();
    }

    /// <summary>
    /// Computes RequirementsWasMet and shows the requirement panel only when it is false. Only the
    /// weapon requirement is checked; when it fails, the required weapon's first upgrade skill
    /// supplies the icon and the name.
    /// </summary>
    protected virtual void SetUpUnlockRequirements()
    {
        if (DoNotShowRequirementsPanel)
        {
            // In this branch RequirementsPanelRoot may be null. The normal path at the end uses it
            // without a check.
            RequirementsWasMet = true;
            if (RequirementsPanelRoot != null)
            {
                RequirementsPanelRoot.SetActive(!RequirementsWasMet);
            }
            return;
        }

        RequirementIconRootRef.SetActive(false);
        if (RequirementTextLine3Ref != null)
        {
            RequirementTextLine3Ref.text = string.Empty;
        }
        
        // Starts as met, so only a failed weapon check can clear it.
        RequirementsWasMet = true;
        bool WeaponRequirementMet = LiveEventsController.Instance.isWeaponRequirementsMet(_liveEvent);
        if (RequirementsWasMet && !WeaponRequirementMet)
        {
            RequirementsWasMet = false;

            WeaponSpecs weaponSpec = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(_liveEvent.requiredWeaponId);
            string Name = weaponSpec.WeaponUpgradeSkills[0].GetName();
            RequirementIconRootRef.SetActive(true);
            RequirementIconImageRef.sprite = weaponSpec.WeaponUpgradeSkills[0].Icon;
            RequirementTextLine1Ref.text = weaponSpec.WeaponUpgradeSkills[0].GetName();

            if (_liveEvent.requiredWeaponLevel > 1)
            {
                // With requiredWeaponLevel 5 and a pure red colour, this gives "<prefix>
                // <color=#FF0000FF>5</color>", because ToHtmlStringRGBA yields eight hex digits
                // RRGGBBAA.
                RequirementTextLine2Ref.text = string.Format("{0} <color=#{1}>{2}</color>", Localizer.text("LEVEL_PREFIX"), ColorUtility.ToHtmlStringRGBA(RequirementLevelColor), _liveEvent.requiredWeaponLevel);
            }
            else
            {
                RequirementTextLine2Ref.text = Localizer.text("HORDE_SEASON_END_WEAPON_UNLOCKED");
            }

            if (RequirementTextLine3Ref != null)
            {
                RequirementTextLine3Ref.text = string.Empty;
            }
        }

        RequirementsPanelRoot.SetActive(!RequirementsWasMet);
    }

    /// <summary>
    /// Paid events open the panel's entrance fee popup, activating it before Setup receives the
    /// event. Free events start at once through the controller.
    /// </summary>
    public virtual void ClickPlay()
    {
        AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
        if (_liveEvent.entranceFeeCost > 0)
        {
            LiveEventsPanelHandlerReference.EntranceFeePopup.gameObject.SetActive(true);
            LiveEventsPanelHandlerReference.EntranceFeePopup.Setup(_liveEvent);
        }
        else
        {
            LiveEventsController.Instance.playLiveEvent(_liveEvent);
        }
    }

    /// <summary>
    /// Only one info panel can exist at a time across all tiles, tracked by the panel handler.
    /// Clicks while one is open do nothing, not even play the sound.
    /// </summary>
    public virtual void ClickInfo()
    {
        if (LiveEventsPanelHandlerReference.CurrentInfoPanel == null)
        {
            AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
            LiveEventsPanelHandlerReference.CurrentInfoPanel = Instantiate(InfoPanel, LiveEventsPanelHandlerReference.MainCanvas.transform);
            LiveEventsPanelHandlerReference.CurrentInfoPanel.SetEvent(_liveEvent, LiveEventsPanelHandlerReference, this, RewardChest, ChestIndex);
            MyInfoPanelRef = LiveEventsPanelHandlerReference.CurrentInfoPanel;
        }
    }

    public void SetButtonsID(int buttonId)
    {
    }

    /// <summary>
    /// The timer runs only when PlayButton is assigned. Tiles without one check expiry just once,
    /// inside SetEvent.
    /// </summary>
    protected virtual void OnEnable()
    {

        if(PlayButton!=null)
        {
            if (PlayButtonHandler == null)
            {
                PlayButtonHandler = PlayButton.GetComponent<DelayedButton>();
            }
            
            timerUpdateRoutine = StartCoroutine(TimerUpdate());
        }
    }

    protected virtual void OnDisable()
    {
        if (timerUpdateRoutine != null)
        {
            StopCoroutine(timerUpdateRoutine);
            timerUpdateRoutine = null;
        }
    }

    /// <summary>
    /// The environment and enemy instances sit under the background scene, not under the tile, so
    /// they are removed here by hand. Unity's overloaded null check makes MyInfoPanelRef read as
    /// null once that panel has been destroyed. The panel handler is notified last.
    /// </summary>
    public void OnDestroy()
    {
        if (EnvironmentObject != null)
        {
            Destroy(EnvironmentObject);
        }
        if (EnemiesObject != null)
        {
            Destroy(EnemiesObject);
        }

        if (MyInfoPanelRef != null)
        {
            Destroy(LiveEventsPanelHandlerReference.CurrentInfoPanel.gameObject);
        }

        LiveEventsPanelHandlerReference.CheckIfWaitingForRewardsIsToBeDisplayed();
    }

    protected void DestroyTile()
    {
        // Marked before Destroy so the flag is already visible during the rest of this frame.
        IsToBeDestroyed = true;
        Destroy(gameObject);
    }

    /// <summary>
    /// Loops until OnDisable stops it or the object is destroyed. WaitForSeconds uses scaled time,
    /// so the refresh pauses while Time.timeScale is 0.
    /// </summary>
    IEnumerator TimerUpdate()
    {
        while (true)
        {
            UpdateTimerAndPlayButtonActivity();
            yield return new WaitForSeconds(0.5f);
        }

    }

    /// <summary>
    /// With a start of 1000 and an end of 5000: at 400 the button shows "starts in" for 600 seconds
    /// and is disabled; at 2000 it shows "ends in" for 3000 and is enabled; at 5000 or later the
    /// tile is removed. The expiry branch runs even when PlayButton is missing.
    /// </summary>
    private void UpdateTimerAndPlayButtonActivity()
    {
        if (_liveEvent != null)
        {
            long systemTimestamp = Utils.getSystemTimestamp();
            if (systemTimestamp < _liveEvent.endTimestamp)
            {
                if (PlayButton != null)
                {
                    if (systemTimestamp < _liveEvent.startTimestamp)
                    {
                        PlayButtonTimerText.text = string.Format("{0} {1}", Localizer.text("LIVE_EVENTS_TILE_STARTS_IN"), Utils.timeInSecondsToDHMS(_liveEvent.startTimestamp - systemTimestamp));
                        UpdatePlayButtonActivityAndTexts(false);
                    }
                    else
                    {
                        // The ends-in key is used as a format string with a placeholder, while the
                        // starts-in key above is joined with a space.
                        PlayButtonTimerText.text = string.Format(Localizer.text("LIVE_EVENTS_TILE_ENDS_IN"), Utils.timeInSecondsToDHMS(_liveEvent.endTimestamp - systemTimestamp));
                        UpdatePlayButtonActivityAndTexts(true);
                    }
                }
            }
            else
            {
                SWIMManager.RequestGetMessages();
                DestroyTile();
            }
        }
    }

    /// <summary>
    /// Does nothing while GameData.Instance is missing. The button is enabled only if the event is
    /// running and the requirements are met; otherwise both play labels are hidden, label 2 is
    /// shown, and the disabled colours apply.
    /// </summary>
    protected virtual void UpdatePlayButtonActivityAndTexts(bool isActive)
    {
        if (GameData.Instance == null)
        {
            return;
        }

        if (isActive && RequirementsWasMet)
        {
            PlayButtonTexts[CurrentlyActiveButtonIndex].gameObject.SetActive(true);
            PlayButtonBackgroundColorImage.color = ActiveButtonBackgroundColor;
            PlayButtonTopColorImage.color = ActiveButtonForegroundColor;
            PlayButtonHandler.interactable = true;
            DisablealbeButtonHandler.SetState(true);

            PlayButtonTexts[CurrentlyActiveButtonIndex].text = Localizer.text("LIVE_EVENTS_TILE_PLAY");
            PlayButtonTexts[2].gameObject.SetActive(false);
        }
        else
        {
            PlayButtonTexts[0].gameObject.SetActive(false);
            PlayButtonTexts[1].gameObject.SetActive(false);
            PlayButtonTexts[2].gameObject.SetActive(true);

            PlayButtonBackgroundColorImage.color = DisabledButtonBackgroundColor;
            PlayButtonTopColorImage.color = DisabledButtonForegroundColor;
            PlayButtonHandler.interactable = false;
            DisablealbeButtonHandler.SetState(false);

            // When requirements are met, reaching this branch means the event has not started yet,
            // so label 2 shows a countdown taken from a fresh timestamp. When requirements are not
            // met, it shows the plain play text on the disabled button.
            if (RequirementsWasMet)
            {
                PlayButtonTexts[2].text = string.Format("{0} {1}", Localizer.text("LIVE_EVENTS_TILE_STARTS_IN"), Utils.timeInSecondsToDHMS(_liveEvent.startTimestamp - Utils.getSystemTimestamp()));
            }
            else
            {
                PlayButtonTexts[2].text = Localizer.text("LIVE_EVENTS_TILE_PLAY");
            }
        }
    }

    /// <summary>
    /// Three cases decide what is shown. An unfinished event with unmet requirements shows the
    /// camera. An unfinished event with met requirements also shows the hover text. A finished
    /// event shows the leaderboard and hides the camera. Completion is looked up by eventLevel even
    /// when the override index chose the background.
    /// </summary>
    private void SetUpCameraAndBackground()
    {
        if (LiveEventsAllBackgroundsHandlerRef != null)
        {
            if (AdditionalRenderTextureIndexToUse == -1)
            {
                LiveEventsBackgroundHandlerRef = LiveEventsAllBackgroundsHandlerRef.Backgrounds[_liveEvent.eventLevel].GetComponent<LiveEventsBackgroundHandler>();
            }
            else
            {
                LiveEventsBackgroundHandlerRef = LiveEventsAllBackgroundsHandlerRef.Backgrounds[AdditionalRenderTextureIndexToUse].GetComponent<LiveEventsBackgroundHandler>();
            }

            bool IsEventFinished = GameData.Instance.isLiveEventFinished(_liveEvent.eventLevel);
            if (DoNotCheckLiveEventsCompletionStatusForCamera == true)
            {
                // Forces the preview path, so no leaderboard is created.
                IsEventFinished = false;
            }

            CameraObject = LiveEventsBackgroundHandlerRef.NoLeaderboardsCameraObject;

            if ((!IsEventFinished)&&(!RequirementsWasMet))
            {
                SetObjectActive(CameraObject, true);
            }
            else if ((!IsEventFinished) && (RequirementsWasMet))
            {
                SetObjectActive(LeaderboardsHoverInfoTextRef, true);
                SetObjectActive(CameraObject, true);
            }
            else
            {
                if (LeaderboardsPrefab != null)
                {
                    SetObjectActive(LeaderboardsWrapper, true);
                    ActivateLeaderboards();
                    SetObjectActive(leaderboardsPanel.gameObject, true);
                    leaderboardsPanel.SetDisableByTile(false);
                    InitializeLeaderboards();
                }

                SetObjectActive(CameraObject, false);
            }

            // The raw image displays whatever the active camera renders into its target texture.
            // Otherwise the image is hidden.
            if (CameraObject.activeSelf)
            {
                BackgroundRawImageTextureRef.texture = CameraObject.GetComponent<Camera>().targetTexture;
            }
            else
            {
                BackgroundRawImageTextureRef.gameObject.SetActive(false);
            }
            // Always started. The routine exits at once when the camera is inactive.
            SetUpEnvironmentBackground();
        }
    }

    private void ShowLoadingIndicator()
    {
        if(LoadingIndicator!=null)
        {
            LoadingIndicator.SetActive(true);
        }
    }

    private void HideLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Finds the planet from the level config, then the first environment config whose PlanetId
    /// matches. If none matches, only the enemies are spawned. Both loads start together, are
    /// polled once per frame, and are instantiated under the chosen background's
    /// EnvironmentSceneRoot while the loading indicator is shown.
    /// </summary>
    IEnumerator SetupEnvironmentBackgroundRoutine()
    {
        if(!CameraObject.activeSelf)
        {
            HideLoadingIndicator();
            yield break;
        }
        else
        {
            ShowLoadingIndicator();
        }
       

        // Each branch below overwrites this default.
        PlanetIds planetId = PlanetIds.PLANET_RANDOM;

        // Any eventType other than "HORDE" is handled with the boss fight configs and lists.
        if (_liveEvent.eventType == "HORDE")
        {
            if (AdditionalRenderTextureIndexToUse == -1)
            {
                //Level specific
                HordeLevelConfig HordeLevelConfigByLevel = Resources.Load<HordeLevelConfig>(_liveEvent.mapConfig);
                planetId = HordeLevelConfigByLevel.planetTypeId;
            }
            else
            {
                // With index 1 this loads ".../HordeMapConfig02". Index 9 would give
                // "HordeMapConfig010", because the prefix "0" is fixed.
                HordeLevelConfig HordeLevelConfigByLevel = Resources.Load<HordeLevelConfig>("Config/LiveEvents/Horde/HordeMapConfig0" + (AdditionalRenderTextureIndexToUse + 1).ToString());
                planetId = HordeLevelConfigByLevel.planetTypeId;
            }
        }
        else
        {
            if (AdditionalRenderTextureIndexToUse == -1)
            {
                LiveEventLevelConfig HordeLevelConfigByLevel = Resources.Load<LiveEventLevelConfig>(_liveEvent.mapConfig);
                planetId = HordeLevelConfigByLevel.planetTypeId;
            }
            else
            {
                LiveEventLevelConfig HordeLevelConfigByLevel = Resources.Load<LiveEventLevelConfig>("Config/LiveEvents/BossFight/BossFightEventMapConfig0" + (AdditionalRenderTextureIndexToUse + 1).ToString());
                planetId = HordeLevelConfigByLevel.planetTypeId;
            }
        }

        LiveEventHordeEnvironmentPrefabConfig foundEnvironmentConfig = null;

        LiveEventHordeEnvironmentPrefabConfig[] EnvironmentConfigsToUse = null;

        if (_liveEvent.eventType == "HORDE")
        {
            EnvironmentConfigsToUse = LiveEventsPanelHandlerReference.LiveEventHordeEnvironments;
        }
        else
        {
            EnvironmentConfigsToUse = LiveEventsPanelHandlerReference.LiveEventBossFightEnvironments;
        }
        foreach (LiveEventHordeEnvironmentPrefabConfig LiveEventHordeEnvironmentPrefabConfigByLevel in EnvironmentConfigsToUse)
        {
            if (LiveEventHordeEnvironmentPrefabConfigByLevel.PlanetId == planetId)
            {
                foundEnvironmentConfig = LiveEventHordeEnvironmentPrefabConfigByLevel;
                break;
            }
        }

        string enemiesPrefabPath = string.Empty;

        if (AdditionalRenderTextureIndexToUse != -1)
        {
            if (_liveEvent.eventType == "HORDE")
            {
                enemiesPrefabPath = LiveEventsPanelHandlerReference.LiveEventHordeEnemiesForLevelPrefabPath[AdditionalRenderTextureIndexToUse];
            }
            else
            {
                enemiesPrefabPath = LiveEventsPanelHandlerReference.LiveEventBossFightEnemiesForLevelPrefabPath[AdditionalRenderTextureIndexToUse];
            }
        }
        else
        {
            if (_liveEvent.eventType == "HORDE")
            {
                enemiesPrefabPath = LiveEventsPanelHandlerReference.LiveEventHordeEnemiesForLevelPrefabPath[_liveEvent.eventLevel];
            }
            else
            {
                enemiesPrefabPath = LiveEventsPanelHandlerReference.LiveEventBossFightEnemiesForLevelPrefabPath[_liveEvent.eventLevel];
            }
        }

        ResourceRequest ERrequest = null;

        if (foundEnvironmentConfig != null)
        {
            ERrequest = Resources.LoadAsync(foundEnvironmentConfig.EnvironmentPrefabPath);
        }

        var ErequestEnemy = Resources.LoadAsync(enemiesPrefabPath);

        // The environment request is null when no config matched, so only the enemy request is
        // awaited in that case.
        while ((ERrequest != null && !ERrequest.isDone) || !ErequestEnemy.isDone)
        {
            yield return null;
        }

        if (foundEnvironmentConfig != null)
        {
            EnvironmentObject = (GameObject)Instantiate(ERrequest.asset, LiveEventsBackgroundHandlerRef.EnvironmentSceneRoot.transform);
            EnvironmentObject.SetActive(true);
        }

        EnemiesObject = (GameObject)Instantiate(ErequestEnemy.asset, LiveEventsBackgroundHandlerRef.EnvironmentSceneRoot.transform);
        EnemiesObject.SetActive(true);

        HideLoadingIndicator();
    }

    private void SetUpEnvironmentBackground()
    {
        StartCoroutine(SetupEnvironmentBackgroundRoutine());
    }


    /// <summary>
    /// Unity's overloaded `this == null` is true once the tile is destroyed, which keeps a late
    /// callback from touching it. On failure, or an id of 0 or less, the lookup retries after one
    /// second with no limit on attempts. On success the throbber hides and all three ids are set
    /// before the refresh.
    /// </summary>
    private void GetLocalLeaderboardIdCompleted(bool success, int leaderboardId)
    {
        if (this == null) return;
        if (!success || leaderboardId <= 0)
        {
            StartCoroutine(GetLocalLeaderboardId(1.0f));
            return;
        }

        this.leaderboardsPanel.SetThrobberActive(false);
        this.leaderboardsPanel.SetGlobalLeaderboardId(_liveEvent.globalLeaderboardId);
        this.leaderboardsPanel.SetTournamentId(_liveEvent.tournamentId);
        this.leaderboardsPanel.SetLocalLeaderboardId(leaderboardId);
        this.leaderboardsPanel.ResfreshLeaderboard();
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so retries continue while the game is paused.
    /// </summary>
    private IEnumerator GetLocalLeaderboardId(float delay)
    {
        this.leaderboardsPanel.SetThrobberActive(true);
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.GetLeaderboardId(_liveEvent.tournamentId, GetLocalLeaderboardIdCompleted);
    }

    private void InitializeLeaderboards()
    {
        // The first lookup runs without a delay. Later ones come from the retry in the completion
        // callback.
        StartCoroutine(GetLocalLeaderboardId(0.0f));
    }

    /// <summary>
    /// Hook for subclasses; the base tile does nothing here.
    /// </summary>
    protected virtual void ShowRewards()
    {
    }

    /// <summary>
    /// Base tiles report no progress; subclasses may override.
    /// </summary>
    public virtual float GetProgress()
    {
        return 0f;
    }

    /// <summary>
    /// Null-safe wrapper, since many of the optional scene references may be unassigned.
    /// </summary>
    private void SetObjectActive(GameObject Obj, bool Set)
    {
        if(Obj!=null)
        {
            Obj.SetActive(Set);
        }
    }
}
