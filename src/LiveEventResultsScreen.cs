/*
 * Runs the end-of-run sequence for a live event: showResults hides gameplay objects and either
 * shows a victory panel that moves on to the results after 5 seconds of real time, or shows the
 * failure screen and the results at once. Both routes reach showLiveEventResults, which fills in
 * the time scores, animates the gained rewards, plays the rank-point gain and, on failure, loads
 * the leaderboard. _lastRewardGainedIndex is shared by animateRewards, getRankPointsEarned and
 * handleRankPoints, so a later results pass only counts waves not yet paid out. The menu and
 * repeat buttons end in endGame, which claims rewards, sends analytics and changes scene or hands
 * the scene name to the chest panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using SelroVex;

/// <summary>
/// Sits on an object that starts inactive in gameplay. Activating it from showResults triggers
/// OnEnable, which pauses, and deactivating it in endGame triggers OnDisable, which resumes and
/// restores the hidden objects.
/// </summary>
public class LiveEventResultsScreen : MonoBehaviour
{    
	public LiveEventTimer liveEventTimer;

    [Header("Screens")]
    public GameObject victoryPanel;
    public FailureScreenHandler failureScreen;
    public GameObject resultsPanel;
    public GameObject leaderboardsPopup;
    public ChestOpeningPanelHandler chestOpeningPanel;

    [Header( "Main Screen" ) ]
    public GameObject failureHeader;
    public GameObject successHeader;

    public float successScreenWidth;
    /// <summary>
    /// Width of the results panel as laid out in the scene. It is taken in Awake before any result
    /// changes the panel's sizeDelta, so the failure layout can be restored after a success width
    /// was applied.
    /// </summary>
    private float _failureScreenWidth;

    [Header("Score Panel")]
    public GameObject scoresContainer;
    public GameObject currentScoreContainer;
    public Text currentScore;
    public GameObject bestScoreContainer;
    public Text bestScore;
    public GameObject newHighScore;
    
    [Header( "Reward Panel" ) ]
    public RewardProgressBar resultsScreenRewards;

    [Header("Rank Panel")]
    public RankPointsHandler rankPointsHandler;
    public GameObject rankPointsEarnedContainer;

    [Header("Leaderboards Panel")]
    public RectTransform LeaderboardsContainer;
    public GameObject leaderboardsFinishInfo;
    public GameObject leaderboardsTournamentOverInfo;
    public LeaderboardHandler leaderboardsPanel;

    [Header("Buttons")]
    public GameObject backToMenuButton;
    public GameObject repeatButton;
    public GameObject continueButton;

    [Header("Objects To Hide")]
    public List<GameObject> objectsToHide;
    /// <summary>
    /// Active state of each entry in objectsToHide, recorded on the first hide. Restoring therefore
    /// re-enables only the objects that were active at that moment.
    /// </summary>
    private List<bool> _objectsToHideInitialState;

    /// <summary>
    /// Number of reward waves whose rank points have already been added, with -1 meaning none yet.
    /// Because getRankPointsEarned checks i &gt;= this value, -1 lets the sum start at index 0.
    /// </summary>
    private int _lastRewardGainedIndex = -1;
    
    private CanvasGroup _victoryGroup;
    private ParticleSystem _victoryParticles;
    private Coroutine _autoContinueRoutine;
    
    private LiveEvent _liveEvent;    
    private int _rankPointsEarned;
    private int _localLeaderboardId;
    
    /// <summary>
    /// Set by backToMenu and repeatMission so that a later showResults call returns early and does
    /// not reopen the screen.
    /// </summary>
    private bool _gameEnded = false;

    private void Awake()
    {
        _failureScreenWidth = resultsPanel.GetComponent<RectTransform>().sizeDelta.x;
    }
    
    void Start()
    {
        initializeVictoryPanel();
    }

    void Update()
    {
        // The fade runs only while the results panel is visible and the victory panel is still
        // active, and it stops once the alpha reaches zero.
        if( victoryPanel.activeSelf && resultsPanel.activeInHierarchy && _victoryGroup.alpha > 0 )
        {
            fadeOutVictoryPanel();
        }
    }
    
    void OnEnable()
    {
        pauseGame();

        _liveEvent = GameData.Instance.getSessionLiveEvent();
    }

    void OnDisable()
    {
        // resumeGame sets AdvertisementManager.GameFlowResume to null. The assignment after it
        // must come second, otherwise the callback would be wiped.
        resumeGame();

        AdvertisementManager.GameFlowResume = resumeGame;
        GameData.Instance.setAndroidBackButtonAction( null );

        // If endGame cleared objectsToHide before this runs, the list is empty and nothing is
        // re-shown during the scene change.
        setObjectsToHideActiveState( true );

        resultsPanel.SetActive(false);
    }

    private void pauseGame()
    {
        GameData.Instance.GlobalFadeOutVolumeDisabled = true;

        var healthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
        // The level is paused only when the player is dead. On a victory the game keeps running,
        // and the player is instead disabled and made invulnerable in showResults.
        if( !healthHandler.isDead() )
        {
            return;
        }

        // iTween is switched to real time so the panel tweens still play while the level is
        // paused.
        iTween.Defaults.useRealTime = true;
        if( LevelController.Instance )
        {
            LevelController.Instance.pauseGame();
        }
    }

    private void resumeGame()
    {
        GameData.Instance.GlobalFadeOutVolumeDisabled = false;

        iTween.Defaults.useRealTime = false;
        if( LevelController.Instance )
        {
            LevelController.Instance.resumeGame();
        }

        AdvertisementManager.GameFlowResume = null;     
    }

    private void initializeVictoryPanel()
    {
        _victoryGroup      = victoryPanel.GetComponent<CanvasGroup>();
        _victoryParticles  = victoryPanel.GetComponentInChildren<ParticleSystem>();
    }

    private void fadeOutVictoryPanel()
    {
        // The alpha drops by 2 per second of unscaled time, so a fully opaque panel is gone after
        // 0.5 s. The particles' start alpha follows it each frame.
        _victoryGroup.alpha -= Time.unscaledDeltaTime * 2f;

        var color   = _victoryParticles.main.startColor.color;
        color.a     = _victoryGroup.alpha;
        
        var main        = _victoryParticles.main;
        main.startColor = color;
    }

    private void showVictoryPanel()
    {
        // Moves on to the results after 5 seconds of real time. The handle is kept so that
        // showLiveEventResults can stop it if the results are shown earlier, which prevents a
        // second results pass.
        _autoContinueRoutine = StartCoroutine( delayedShowLiveEventResults( true ) );

		victoryPanel.GetComponent<Button>().enabled = true;

        victoryPanel.SetActive( true );
        scaleInPanel( victoryPanel );
        
        AudioManager.Instance.playMusic( SoundIds.MUSIC_VICTORY_JINGLE );
        AudioManager.Instance.playSound( SoundIds.SOUND_VICTORY_PANEL );

        GetComponent<PlayMusic>().enabled = true;
    }

    private void setObjectsToHideActiveState( bool activeState )
    {
        if( _objectsToHideInitialState == null )
        {
            _objectsToHideInitialState = new List<bool>();
            for( int i = 0; i < objectsToHide.Count; i++ )
            {
                _objectsToHideInitialState.Add( objectsToHide[i].activeSelf );
            }
        }

        for( int i = 0; i < objectsToHide.Count; i++ )
        {
            // Hiding passes false for every object. Showing re-enables an object only if it was
            // active when first recorded.
            objectsToHide[i].SetActive( activeState && _objectsToHideInitialState[i] ) ;
        }
	}
	
    private void scaleInPanel( GameObject panel )
    {
        var scaleInPanel = new Hashtable()
        {
            { "easeType"    , iTween.EaseType.easeOutBounce},
            { "scale"       , new Vector3(10f,10f,10f)},
            { "time"        , 0.5f},
            { "islocal"     , true},
            { "movetopath"  , false}
        };

        // ScaleFrom animates toward the current scale, so the scale is reset first. The panel then
        // always settles at normal size, even if an earlier tween left it scaled.
        panel.transform.localScale = Vector3.one;
        iTween.ScaleFrom(panel.gameObject, scaleInPanel);
    }

    private void initRewards( RewardProgressBar rewardProgressBar )
    {
        // The horde controller takes priority. If neither controller exists, the bar is left as it
        // was.
        if( HordeModeController.Instance )
        {
            HordeModeController.Instance.initializeRewards( rewardProgressBar );
        }
        else if( BossFightEventController.Instance )
        {
            BossFightEventController.Instance.initializeRewards( rewardProgressBar );
        }
    }

    private IEnumerator scaleInRankPoints( float delay, int rankPoints )
    {
		yield return new WaitForSecondsRealtime( delay );

        // Shows the cumulative total passed in, not a per-wave amount. With rewards of 10 and 20,
        // the second pop reads "+30".
        rankPointsHandler.rankPointsEarnedText.text = "+" + rankPoints;
        rankPointsHandler.rankPointsEarnedText.gameObject.SetActive( true );

        rankPointsEarnedContainer.transform.localScale = Vector3.one;

        var scale = new Hashtable()
            {
                { "scale"       , Vector3.one * 3f },
                { "time"        , 0.5f},
                { "ignoretimescale"     , true},
                { "easytype"    , " spring" }
            };

        iTween.ScaleFrom( rankPointsEarnedContainer, scale );
    }

    private void animateRewards( RewardProgressBar rewardProgressBar )
    {
        // Each gained reward pops in 0.3 s after the previous one, starting at 1 s. For three
        // rewards that is 1.0, 1.3 and 1.6 s.
        for( int i = 0; i < rewardProgressBar.getNumberOfGainedRewards(); i++ )
        {
            rewardProgressBar.scaleInReward( i, 1f + i * 0.3f );

			// This runs before handleRankPoints updates _lastRewardGainedIndex, so the comparison
			// uses the count from the previous results pass. Only indices above that count get a
			// rank-point pop.
			if(_lastRewardGainedIndex < i)
            {
                StartCoroutine( scaleInRankPoints( 1f + i * 0.3f, getRankPointsEarned(i + 1) ) );
			}
        }
    }

    private void showFailureScreen()
    {
        failureScreen.showFailureScreen();
        showLiveEventResults( false );

        AudioManager.Instance.playMusic( SoundIds.MUSIC_FAIL_JINGLE );
    }

    private IEnumerator delayedShowLiveEventResults( bool success )
    {
        yield return new WaitForSecondsRealtime( 5f );
        showLiveEventResults( success );
    }

    private void updateTimeScore( bool success )
    {
        var eventLevel = GameData.Instance.getSessionLiveEvent().eventLevel;
        var timeInSeconds = liveEventTimer.getTime();
        var bestTime = GameData.Instance.getLiveEventBestTime( eventLevel );


        // A negative best time means no best has been recorded. A success is a new record if it is
        // faster or if no record exists; for example, 95 s against 120 s counts as a record.
        if( success && ( timeInSeconds < bestTime || bestTime < 0f ) )
        {
            // The new best is stored only while the event end timestamp is positive. The screen
            // still shows it as a record either way.
            if( GameData.Instance.getLiveEventEndTimestamp() > 0 )
            {
                GameData.Instance.setLiveEventBestTime( timeInSeconds, eventLevel );
            }
            bestTime = timeInSeconds;

            newHighScore.SetActive( true );
            bestScoreContainer.SetActive( true );
        }
        else
        {
            newHighScore.SetActive( false );
        }

        currentScoreContainer.SetActive( success );
        if( success )
        {
            currentScore.text = liveEventTimer.getTimeString();
        }

        // On a failure with no recorded best, the best-time row is hidden. Otherwise it shows
        // bestTime, which may just have been replaced by this run's time.
        if( !success && bestTime < 0f )
        {
            bestScoreContainer.SetActive(false);
        }
        else
        {
            bestScore.text = liveEventTimer.getTimeString( bestTime );
        }

        // The score area is shown only if at least one of its rows is active.
        scoresContainer.SetActive( currentScoreContainer.gameObject.activeSelf || bestScoreContainer.gameObject.activeSelf );
    }

    private int getRankPointsEarned( int waveCount )
    {
        int rankPointsEarned = 0;
        // Sums rankPointsRewards from index max(_lastRewardGainedIndex, 0) up to waveCount - 1.
        // For example, with rewards [10, 20, 30] and a last index of 2, waveCount 3 yields 30.
        for( int i = 0; i < waveCount; i++ )
        {
            if( i >= _lastRewardGainedIndex )
            {
                rankPointsEarned += _liveEvent.rankPointsRewards[i];
            }
        }

        return rankPointsEarned;
    }

    private void handleRankPoints()
    {
        int waveCount = resultsScreenRewards.getNumberOfGainedRewards();
        // Points are granted only when the gained count differs from the last one paid, so
        // repeated results passes do not add the same waves twice.
        if (_lastRewardGainedIndex != waveCount)
        {
            _rankPointsEarned = getRankPointsEarned( waveCount );
            _lastRewardGainedIndex = waveCount;

            // Both timings grow with the wave count. For 3 waves the bar waits 1.4 s and animates
            // for 2.4 s, which keeps it after the last reward pop.
            var delay = 0.5f + waveCount * 0.3f;
            var duration = 1.5f + waveCount * 0.3f;

            // The bar is first set to the stored points with no delay, then animated to stored
            // plus earned. Both calls read the stored value before addRankPoints commits it, so
            // the gain is not counted twice.
            rankPointsHandler.setRankPoints( GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints(), 0f);
            rankPointsHandler.setRankPoints( GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints() + _rankPointsEarned, delay, duration);
            
            addRankPoints();
        }
    }

    public void showLiveEventResults( bool success )
    {
        failureScreen.gameObject.SetActive( false );
        
        leaderboardsPopup.SetActive( false );
        leaderboardsFinishInfo.SetActive( false );
        leaderboardsTournamentOverInfo.SetActive( false );

    	victoryPanel.GetComponent<Button>().enabled = false;
		victoryPanel.SetActive( false );

        // Stops the victory panel's 5 s timer so the results are not shown a second time when this
        // runs earlier.
        if( _autoContinueRoutine != null )
        {
            StopCoroutine( _autoContinueRoutine );
            _autoContinueRoutine = null;
        }

        if( success )
        {
            failureScreen.hideReviveButtons();
        }

        updateTimeScore( success );

        failureHeader.SetActive( !success );
        successHeader.SetActive( success );

        // The leaderboard column and the menu and repeat buttons appear only on failure. A success
        // shows only the continue button.
        LeaderboardsContainer.gameObject.SetActive( !success );

        backToMenuButton.SetActive( !success );
        repeatButton.SetActive( !success );
        continueButton.SetActive( success );

        AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);

        var resultsPanelRectTransform = resultsPanel.GetComponent<RectTransform>();
        float resultsPanelWidth = !success ? _failureScreenWidth : successScreenWidth;
        resultsPanelRectTransform.sizeDelta = new Vector2( resultsPanelWidth, resultsPanelRectTransform.sizeDelta.y );

        resultsPanel.SetActive( true );
        scaleInPanel( resultsPanel );

        // The rewards must be initialized before animateRewards counts the gained rewards and
        // handleRankPoints reads that count.
        initRewards( resultsScreenRewards );
        animateRewards( resultsScreenRewards );
    
        rankPointsHandler.rankPointsEarnedText.gameObject.SetActive( false );
        rankPointsHandler.canShowRankUpPopup = success;
        
        handleRankPoints();

        if( !success )
        {
            // The leaderboard is fetched only after a failure. After a success it is reached later
            // through continueClicked and the popup.
            StartCoroutine( refreshLeaderboards(0f) );
        }
    }

    public IEnumerator showDelayedResults( bool success, float delay )
    {
        setObjectsToHideActiveState( false );
        
        yield return new WaitForSecondsRealtime(delay);

        showResults( success );
    }

    public void showResults( bool success )
    {
        initRewards( resultsScreenRewards );
        // Does nothing after the player has chosen to leave, or on a failure where the reward bar
        // is already full.
        if( _gameEnded || ( ( !success && resultsScreenRewards.getProgress() >= 1 ) ) ) return;

        LevelController.Instance.gameRunning = false;

        GameData.Instance.disableAndroidBackButton();
        setObjectsToHideActiveState( false );
        // Activating this object runs OnEnable, which pauses the game if the player is dead and
        // caches the session live event.
        gameObject.SetActive( true );
        
        if( success )
        {
            var player = LevelController.Instance.player;
            player.GetComponent<PlayerController>().disablePlayer();
            var healthHandler = player.GetComponent<HealthHandler>();
            healthHandler.setGodMode( true );

            GetComponent<LiveEventSendLeaderboardScore>().sendScore();

            showVictoryPanel();

            // The flawless trophy needs both zero failures in the current mission and zero damage
            // taken in this run.
            if( GameData.Instance.GetFailureCountInCurrentMission() == 0 && healthHandler.getTotalDamage() == 0f )
            {
                TrophiesManager.SetTrophyProgressToCompleted( GameData.Instance.getTrophies().FinishEventFlawless );
            }
        }
        else
        {
			victoryPanel.SetActive( false );
            showFailureScreen();
        }
    }

    private void refreshLeaderboardsGetIdCompleted( bool success, int leaderboardId )
    {   
        // A failed id request is retried after 0.5 s through refreshLeaderboards. The code sets no
        // limit on the number of retries.
        if( !success )
        {
            StartCoroutine( refreshLeaderboards( 0.5f ) );
        }
        else
        {
            leaderboardsPanel.SetThrobberActive( false );

            // A negative id hides the leaderboard and shows the finish message instead.
            if( leaderboardId < 0 )
            {
                leaderboardsPanel.gameObject.SetActive( false );
                leaderboardsFinishInfo.SetActive( true );
                leaderboardsPanel.Throbber.SetActive( false );
            }
            else
            {
                leaderboardsPanel.gameObject.SetActive( true );
                _localLeaderboardId = leaderboardId;

                leaderboardsPanel.SetTournamentId( _liveEvent.tournamentId );
                leaderboardsPanel.SetLocalLeaderboardId( _localLeaderboardId );

                leaderboardsPanel.ResfreshLeaderboard();
            }
        }
    }

    private IEnumerator refreshLeaderboards( float delay )
    {
        // When the end timestamp is not positive, only the tournament-over message is shown and no
        // request is made.
        if( GameData.Instance.getLiveEventEndTimestamp() <= 0 )
        {
            leaderboardsTournamentOverInfo.SetActive(true);
        }
        else
        {
            leaderboardsPanel.SetThrobberActive( true );
            yield return new WaitForSecondsRealtime(delay);
            LeaderboardController.Instance.GetLeaderboardId( _liveEvent.tournamentId, refreshLeaderboardsGetIdCompleted );
        }
    }

    private void addRankPoints()
    {
        GameData.Instance.addPlayerRankPoints( _rankPointsEarned );
    }

    private void claimRewards()
    {
        // Nothing is granted or saved when the current live event is already finished.
        if( GameData.Instance.isCurrentlyPlayedLiveEventFinished() )
        {
            return;
        }

        // Coins, gems and the chest are looked up using the progress stored before this run,
        // because the stored progress is raised only further down.
        int rewardProgress = GameData.Instance.getLiveEventProgress( _liveEvent.eventLevel );
        int coins = resultsScreenRewards.getCoinsReward( rewardProgress );
        GameData.Instance.addCoins( coins, _liveEvent.eventType, true );

        int gems = resultsScreenRewards.getGemsReward( rewardProgress );
        GameData.Instance.addGems( gems, _liveEvent.eventType, true );

        TokenCurrencyChest chest = resultsScreenRewards.getChestReward( rewardProgress );
        if( chest != null )
        {
            // A chest opens the chest panel, and endGame then lets that panel load the next scene.
            chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>()
            {
                chest
            };
            chestOpeningPanel.SendPurchaseAnalytics = false;
            chestOpeningPanel.gameObject.SetActive(true);
        }

        if( GameData.Instance.getLiveEventEndTimestamp() > 0 )
        {
            // Stored progress only ever goes up. A worse run never lowers it, and it is changed
            // only while the event's end timestamp is positive.
            if( resultsScreenRewards.getNumberOfGainedRewards() > GameData.Instance.getLiveEventProgress( _liveEvent.eventLevel ) )
            {
                GameData.Instance.setLiveEventProgress(_liveEvent.eventLevel, resultsScreenRewards.getNumberOfGainedRewards() );
            }

            // The event is marked finished once the bar is full. If that makes every live event
            // finished, the all-events trophy is granted and the end-of-events notification is
            // cancelled.
            if( resultsScreenRewards.getProgress() >= 1 && !GameData.Instance.isLiveEventFinished( _liveEvent.eventLevel ) )
            {
                GameData.Instance.setLiveEventFinished( _liveEvent.eventLevel );

                if( LiveEventsController.Instance.wasAllLiveEventsFinished() )
                {
                    TrophiesManager.SetTrophyProgressToCompleted( GameData.Instance.getTrophies().FinishEveryLiveEvent );
                    PushNotificationsManager.Instance.CancelNotification( LocalPushNotificationIds.NOTIFY_EVENTS_END );
                }
            }
        }

        GameData.Instance.savePlayerData();
    }

    private void sendHordeEndEvent()
    {
        GameData gameData = GameData.Instance;
        LiveEvent liveEvent = gameData.getSessionLiveEvent();

        // Reports 0 when no FPS counter instance exists.
        int averageFps = CodeStage.AdvancedFPSCounter.AFPSCounter.Instance != null ? CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.CountFPSMedian() : 0;

        var player = LevelController.Instance.player;
        GameData.Instance.SetPlayerHealthAtTheEndOfMission( player.GetComponent<HealthHandler>().getHealthPercentage() );

        int finishedLiveEvents = 0;
        // Counts finished event levels from 0 up to and including the highest active level.
        for( int i = 0; i <= LiveEventsController.Instance.getHighestActiveLiveEventLevel(); i++ )
        {
            if( gameData.isLiveEventFinished( i ) )
            {
                finishedLiveEvents++;
            }
        }

        SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
        eventBuilder.AddParam( "playerLevel"        , gameData.getPlayerLevel() );
        // Reads three active skill entries, so getActiveSkills must return at least three.
        eventBuilder.AddParam( "skillNr1Name"       , gameData.getActiveSkills()[0] );
        eventBuilder.AddParam( "skillNr1Used"       , gameData.getItemUsed( 0 ) );
        eventBuilder.AddParam( "skillNr2Name"       , gameData.getActiveSkills()[1] );
        eventBuilder.AddParam( "skillNr2Used"       , gameData.getItemUsed( 1 ) );
        eventBuilder.AddParam( "skillNr3Name"       , gameData.getActiveSkills()[2] );
        eventBuilder.AddParam( "skillNr3Used"       , gameData.getItemUsed( 2 ) );
        eventBuilder.AddParam( "fps"                , averageFps );
        eventBuilder.AddParam( "lowestHp"           , gameData.getLowestHealthPercentage() );
        eventBuilder.AddParam( "finalHp"            , gameData.GetPlayerHealthPercentage() );
        eventBuilder.AddParam( "enemiesKilled"      , gameData.getSessionKillCount() );
        eventBuilder.AddParam( "enemiesSpawned"     , gameData.GetSessionEnemySpawnCount() );
        eventBuilder.AddParam( "weaponName"         , gameData.getActiveWeapon().name );
        eventBuilder.AddParam( "attackButtonUse"    , gameData.getAttackButtonUse() );
        eventBuilder.AddParam( "cost"               , liveEvent.entranceFeeCost );
        eventBuilder.AddParam( "costCurrency"       , liveEvent.entranceFeeCurrency );
        eventBuilder.AddParam( "time"               , gameData.getSessionLength() );
        eventBuilder.AddParam( "topMission"         , gameData.getHighestCompletedLevel() + 1 );
        // The event level is zero-based, so level 0 is sent as "LEVEL 1".
        eventBuilder.AddParam( "name"               , liveEvent.eventType + " LEVEL " + (liveEvent.eventLevel + 1) );
        eventBuilder.AddParam( "finishedStages" , finishedLiveEvents );
        eventBuilder.AddParam( "totalStageWaves"    , liveEvent.rewards.Count );
        eventBuilder.AddParam( "finishedStageWaves" , resultsScreenRewards.getNumberOfGainedRewards() );
        eventBuilder.AddParam( "weaponRequirement"  , string.Format("{0} {1}", liveEvent.requiredWeaponName, liveEvent.requiredWeaponLevel) );
        eventBuilder.AddParam( "rankPoints"         , _rankPointsEarned );

        SWRVE.SendEvent( "liveEvent.end", eventBuilder );
        SWRVE.SendUserAttributes( false );

        AppsFlyerIntegration.TrackEvent( "gameplay_online", null);
    }

    private void endGame( string sceneToLoad )
    {
        // Clearing the list first means OnDisable, triggered by the next line, restores no
        // gameplay objects while the scene is changing.
        objectsToHide.Clear();

        // Deactivating runs OnDisable, which resumes the game before rewards are claimed and
        // analytics are sent.
        gameObject.SetActive( false );

        claimRewards();
        sendHordeEndEvent();

        LevelInfo.Instance.cleanup();

        // If claimRewards opened a chest, the panel receives the scene name instead of the
        // transition starting now.
        if( chestOpeningPanel.gameObject.activeSelf )
        {
            chestOpeningPanel.SceneToLoad = sceneToLoad;
        }
        else
        {
            TransitionManager.Instance.transitionTo( sceneToLoad );
        }
	}

    private void showLeaderboardPopup()
    {
        leaderboardsPopup.gameObject.SetActive( true );

        transform.localScale = Vector3.one;
        // The whole screen grows from 2.5x to normal size over 0.25 s with a bounce, using real
        // time so it plays while the level is paused.
        iTween.ScaleFrom(gameObject, iTween.Hash(
            "easeType", iTween.EaseType.easeOutBounce,
            "scale", new Vector3(2.5f,2.5f,2.5f),
            "time", 0.25f,
            "islocal", true,
            "movetopath", false,
            "ignoretimescale", true));     
    }

    private void showRankUpPopup( Action onContinueAction )
    {
        resultsPanel.SetActive( false );

        // The game is resumed before the rank-up popup is shown over it.
        resumeGame();

        rankPointsHandler.RankUpPopup.GetComponent<RankUpRewardPanel>().Show();
        rankPointsHandler.RankUpPopup.GetComponent<RankUpRewardPanel>().OnContinue = onContinueAction;
    }

    public void backToMenu()
    {
        // Marks the run as over so that showResults ignores later calls.
        _gameEnded = true;

        if( GameData.Instance.shouldShowRankUpPopup() )
        {
            // The popup's continue action calls this method again. The game ends once
            // shouldShowRankUpPopup returns false.
            showRankUpPopup( backToMenu );
        }
        else
        {
            endGame( "MainMenu" );
        }
	}

    public void repeatMission()
    {
        _gameEnded = true;

        if( GameData.Instance.shouldShowRankUpPopup() )
        {
            showRankUpPopup( repeatMission );
        }
        else
        {
            endGame( "Game" );
        }
	}

    public void continueClicked()
    {
        // Unlike backToMenu and repeatMission, this does not set _gameEnded. After a rank-up the
        // popup's continue action opens the leaderboard popup.
        if( GameData.Instance.shouldShowRankUpPopup() )
        {
            rankPointsHandler.RankUpPopup.GetComponent<RankUpRewardPanel>().Show();
            rankPointsHandler.RankUpPopup.GetComponent<RankUpRewardPanel>().OnContinue = showLeaderboardPopup;
        }
        else
        {
            showLeaderboardPopup();
        }

        resultsPanel.SetActive(false);
    }
}
