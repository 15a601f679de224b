/*
 * Sets up and runs one gameplay level, then ends it and reports how it went. Awake hides the
 * player and caches its health handler. Start fills the skill slots, lays out spawn points and
 * ghost beacons, builds the object pools and starts play. Pausing, resuming and ending go through
 * gameRunning and Time.timeScale, and endGame reaches displayEndResults after a delay.
 * endGameEvents runs separately: it sends the mission-end analytics, records completion and
 * achievements, and cleans up the level info.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AdvancedFPSCounter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Characters.ThirdPerson;
using SelroVex;


/// <summary>
/// Scene-level controller for a gameplay session. It is reached through the lazily cached Instance
/// property, and several methods are virtual so a subclass can change how spawning, start-up or
/// ending work.
/// </summary>
public class LevelController : MonoBehaviour
{

    #region variables

    //--------------------------------------------------
    // Objects
    //--------------------------------------------------
    public ResultsScreenHandler resultsScreen;
    public LiveEventResultsScreen liveEventResultsScreen;
    public RewardProgressBar rewardProgressbar;
    public PopupHandler popupScreen;

    public GameObject tutorialMessageBox;
    public Camera uiCamera;
    [HideInInspector]
    public bool gameRunning;

    public GameObject player;
    public PlayerBeacon playerBeacon;
    public GameObject ghostBeaconPrefab;
    public PauseScreenHandler pauseScreen;
    public GameObject skillSlotsBase;
    /// <summary>
    /// Filled by populatePlayerSkills from the SkillSlot children of skillSlotsBase, in hierarchy
    /// order; getSlot indexes this array directly.
    /// </summary>
    private SkillSlot[] _skillSlots;

    public HealthBarElement healthBarPrefab;
    public DurationElement durationElement;

    /// <summary>
    /// These three values are pushed to global shader properties once in Start, so every shader
    /// that reads those property names sees the same values.
    /// </summary>
    private const float _meshRendererAttenuate = 180f;
    private const float _meshRendererRadius = 225f;
    private readonly Vector3 _meshRendererShadowDirection = new Vector3(0, -1, 1);
    
    public CrystalsGameplayHandler crystalsCounter;
    public CurrencyGameplayHandler hcCounter;

    //--------------------------------------------------
    // Parameters
    //--------------------------------------------------

    protected HealthHandler _playerHealthHandler;
    /// <summary>
    /// Holds the god-mode state from before setPlayerGodMode changed it, so the delayed coroutine
    /// can put it back.
    /// </summary>
    private bool _playerGodModePreviousState;

    private EnemySpawner _enemySpawner;

    //--------------------------------------------------
    // State
    //--------------------------------------------------

    private bool _initDone;
    /// <summary>
    /// Players registered through registerPlayer, with no duplicates; getPlayers hands out this
    /// same list, not a copy.
    /// </summary>
    private List<GameObject> _players = new List<GameObject>();
    /// <summary>
    /// Spawn positions built by generatePlayerSpawns; getPlayerSpawnPosition removes each one as it
    /// hands it out, so no two callers get the same spot.
    /// </summary>
    private List<Vector3> _playerSpawns;

    /// <summary>
    /// Backing field for Instance. It is filled on first access by searching the scene.
    /// </summary>
    private static LevelController _instance;

    /// <summary>
    /// Public delegate field of type AIKill; nothing in this class invokes it.
    /// </summary>
    public LevelController.AIKill AIKillCallback;

    public delegate void AIKill();

    public static LevelController Instance
    {
        get
        {
            // Unity's overloaded null check also catches a destroyed controller, so the scene is
            // searched again after a scene change.
            if (_instance == null)
                _instance = FindObjectOfType<LevelController>();
            return _instance;
        }
    }

    private LevelGenerator levelGenerator;
    #endregion

    #region methods

    private void Awake()
    {
        // The player is inactive from Awake onward; Start still reads and moves it, which works on
        // an inactive object.
        player.SetActive(false);
        // Cached once here because displayEndResults, endGameEvents, endGame and the god-mode
        // methods all rely on this handler.
        _playerHealthHandler = player.GetComponent<HealthHandler>();
        Debug.Log("devlog--LevelController--Awake进入游戏");
        // Runs for the controller's whole life and asks for the banner every real-time minute.
        StartCoroutine(showBannerAds());
    }

    // Use this for initialization
    public virtual void Start()
    {
        //进入游戏前初始化
        Input.multiTouchEnabled = true;
        // hide messages
        tutorialMessageBox.SetActive(false);
        // populate player skill list
        populatePlayerSkills();

        // initialize spawning
        _enemySpawner = GetComponent<EnemySpawner>();
        // Enemy spawning runs only after at least one level has been completed and when the
        // session level is not a boss level; for example, if no level is completed yet (highest
        // completed below 0), the spawner stays inactive on any level.
        _enemySpawner.setActive((GameData.Instance.getHighestCompletedLevel() >= 0 && !GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel())));

        // reset the game
        levelGenerator = GetComponent<LevelGenerator>();
        // Guards the one-time set-up, so calling Start again (it is public and virtual) only
        // re-registers the console commands and the login delegate.
        if (!_initDone)
        {
            _initDone = true;
            // One spawn for the player plus one for each ghost; with 2 ghosts, 3 positions are
            // placed in a ring around the player spawn.
            generatePlayerSpawns(1 + GameData.Instance.getSessionGhostCount());
            // Takes a random entry and removes it, so the remaining entries are left for
            // initializeGhosts.
            player.transform.position = getPlayerSpawnPosition();
            // The beacon hovers 20 units above the player; ghost beacons are stacked higher so
            // they do not overlap it.
            playerBeacon.transform.position = player.transform.position + Vector3.up * 20f;
            // The beacon is shown unless a cutscene controller exists and reports a cutscene in
            // progress.
            playerBeacon.gameObject.SetActive(CutsceneController.Instance == null || CutsceneController.Instance.isCutScenPlaying() == false);

            // Must run after generatePlayerSpawns, because each ghost takes one of the remaining
            // spawn positions.
            initializeGhosts();

            //----------这行代码是关键---------------------------------
            // initialize enemy pools
            EnemyConfig.initialize();

            // Live-event sessions skip the per-planet enemy pools; only normal sessions pool the
            // enemies listed for the current planet and level.
            if (!GameData.Instance.isLiveEventSession())
            {
                ListConfig<EnemySpecs, EnemyIds>.createPools(EnemyConfig.getEnemyIdsOnPlanet(GameData.Instance.getSessionPlanet(), GameData.Instance.getSessionLevel()));
            }
            //初始化武器
            ListConfig<WeaponSpecs, WeaponIds>.createPools();
            // Weapon and general pools are built in every session.
            ListConfig<PoolSpecs, PoolIds>.createPools();

            // initialize skill pools

            var activeSkills = GameData.Instance.getActiveSkills();
            // The robo buddy skill is added to every session's pools even if it is not equipped;
            // with 3 active skills the array has 4 entries and index 3 is the buddy.
            SkillIds[] all = new SkillIds[activeSkills.Length+1];
            for (int i = 0; i < activeSkills.Length; i++)
            {
                all[i] = activeSkills[i];
            }
            all[activeSkills.Length] = SkillIds.PLAYER_SKILL_ROBO_BUDDY;
            // Pools are built once before play starts, so skills can be spawned from pools during
            // the level.
            ListConfig<SkillSpecs, SkillIds>.createPools(all);
            //-----------------------------

            // hide screens
            if (resultsScreen != null)
            {
                // Results and reward UI stay hidden until the level ends.
                resultsScreen.gameObject.SetActive(false);
            }

            if (rewardProgressbar != null)
            {
                rewardProgressbar.gameObject.SetActive(false);
            }

            // start the game
            StartGame();
            // Tells the shared game data that the session has begun, after time is running again.
            GameData.Instance.sessionStarted();

            // The global shader values are set once per level, inside the one-time block.
            Shader.SetGlobalFloat("_ATTENUATE", _meshRendererAttenuate);
            Shader.SetGlobalFloat("_RADIUS", _meshRendererRadius);

            Shader.SetGlobalVector("_ShadowDir", _meshRendererShadowDirection);
        }

        // Debug console hooks: "debugendgame" takes a true/false argument, "debugcompletemissions"
        // finishes every mandatory objective.
        ConsoleCommandManager.RegisterConsoleCommand("debugendgame", debugEndGameCmd, "Ends game with a [true/false] success");
        ConsoleCommandManager.RegisterConsoleCommand("debugcompletemissions", completeMission, "Completes all missions");

        //add delegate for SWIM account error
        if (SWIMManager.Instance != null)
        {
            // A plain assignment, so it replaces any handler that was set on this service before.
            SWIMManager.Instance.ConnectionService.LoginFromAnotherDevice = CheckInFromAnotherDeviceDelegate;
        }

        // Runs on every Start; it mirrors the fade-out done in pauseGame.
        GameData.Instance.FadeInGlobalVolume();
    }

    /**
     * This method initialize all the necessary things in the level
     */
    private void StartGame()
    {
        // start game
        gameRunning = true;
        // activate game
        Time.timeScale = 1f;
    }

    // prepare a list of spawns for the player ( useful for hordemode when there are multiple players )
    private void generatePlayerSpawns(int numberOfSpawns)
    {
        // Rebuilt from scratch each call, so earlier unused spawns are dropped.
        _playerSpawns = new List<Vector3>();
        // Consumes the first player spawn point from the level generator, or yields Vector3.zero
        // if there is none.
        Vector3 initialPos = FindSpawnPosition(SpawnType.SPAWN_PLAYER);
        // A single spawn is placed exactly on the spawn point; only two or more are spread out.
        if (numberOfSpawns <= 1)
        {
            _playerSpawns.Add(initialPos);
            return;
        }

        // The loop runs from 1 through numberOfSpawns, so the last spot is at a full 360 degrees.
        for (int i = 1; i <= numberOfSpawns; ++i)
        {
            // Each spot is 3 units from the spawn point, at evenly spaced angles around the
            // vertical axis; for 4 spawns the angles are 90, 180, 270 and 360 degrees.
            _playerSpawns.Add(initialPos + Quaternion.AngleAxis(360f / numberOfSpawns * i, Vector3.up) * Vector3.forward * 3f);
        }
    }

    /// <summary>
    /// Returns a random unused spawn from the prepared list and removes it.
    /// </summary>
    private Vector3 getPlayerSpawnPosition()
    {
        // When the list is empty it falls back to FindSpawnPosition, which consumes another
        // generator spawn point or returns Vector3.zero.
        if (_playerSpawns == null || _playerSpawns.Count == 0)
            return FindSpawnPosition(SpawnType.SPAWN_PLAYER);

        // Utils.random is called with the list count and its result is used directly as an index.
        int rid = Utils.random(_playerSpawns.Count);
        Vector3 result = _playerSpawns[rid];
        _playerSpawns.RemoveAt(rid);
        return result;
    }

    private IEnumerator showJoinedToTheGameMessage()
    {
        // Waits in real time, so the message still appears if Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(2f);
        // Reuses a popup already in the scene by tag, and loads the prefab from Resources only
        // when none is found.
        GameObject pd = GameObject.FindGameObjectWithTag("ObjectivePopup");
        if (pd == null)
        {
            // The result is cast with as GameObject; the next lines expect it to carry an
            // ObjectivePopup component.
            pd = Instantiate(Resources.Load("Prefabs/UI/PopupObjectiveComplete", typeof(GameObject))) as GameObject;
        }
        pd.GetComponent<ObjectivePopup>().textHead.text = Localizer.text("JOINED_TO_THE_GAME");
        pd.GetComponent<ObjectivePopup>().objectiveName.text = Localizer.text("PLAYERS_CONNECTED");
    }

    /// <summary>
    /// Creates one beacon per ghost, each on its own spawn position, and announces them once if
    /// there are any.
    /// </summary>
    private void initializeGhosts()
    {
        // Ghost entries supply the name and level shown on each beacon.
        var ghostData = GameData.Instance.getSessionsGhostData();
        for (int i = 0; i < ghostData.Count; ++i)
        {
            var go = Instantiate(ghostBeaconPrefab);
            // The heights are stacked above the player beacon: ghost 0 sits 28 units up, ghost 1
            // at 36, ghost 2 at 44.
            go.transform.position = getPlayerSpawnPosition() + Vector3.up * (20 + 8f * 1 + 8f * i);

            //give it what will be displayed
            go.GetComponent<GhostBeacon>().setGhostInfo(ghostData[i].name,ghostData[i].level);
        }

        // The "joined" popup is shown only when at least one ghost was created.
        if (ghostData.Count > 0)
        {
            StartCoroutine(showJoinedToTheGameMessage());
        }
    }

    // this delegate method will be called if there is a login from another device while the player was connected
    private void CheckInFromAnotherDeviceDelegate()
    {
        //we are on the game scene so show the pop up
        if (SceneManager.GetActiveScene().name == "Game")
        {
            //stop game time
            pauseGame();
            //hide the previous pop up
            if (popupScreen.IsOpened()) popupScreen.ClosePopup();
            // Reconnect restarts the login service and then calls AfterRestart; Exit calls
            // Utils.ForceQuit. Any popup already open is closed first so this one is the one
            // shown.
            popupScreen.ShowPopup(Localizer.text("OTHER_ACCOUNT_LOGIN"), Localizer.text("OTHER_ACCOUNT_LOGIN_POPUP"),
                "OTHER_ACCOUNT_LOGGEDIN", Localizer.text("RECONNECT"), Localizer.text("EXIT"), null, null,false,false,false,
                delegate { SWIMManager.Instance.LoginService.Restart(AfterRestart); },
                Utils.ForceQuit
            );
        }
    }

    /// <summary>
    /// Callback passed to the login restart; after restarting it leaves the gameplay scene for the
    /// main menu.
    /// </summary>
    private void AfterRestart()
    {
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    /// <summary>
    /// Grows the bounds of every MeshRenderer's mesh under go, inactive children included, by the
    /// given fraction; 0.5 makes each bounds size 1.5 times larger around the same center.
    /// </summary>
    public static void increaseMeshBounds(GameObject go, float meshBoundIncrease)
    {
        var gos = go.GetComponentsInChildren<MeshRenderer>(true);

        for (int i = 0; i < gos.Length; i++)
        {
            // A zero increase skips each renderer, so nothing changes.
            if (meshBoundIncrease != 0)
            {
                MeshFilter mf = gos[i].GetComponent<MeshFilter>();
                if (!mf)
                    mf = go.AddComponent<MeshFilter>();
                if (mf)
                {
                    // Unity's MeshFilter.mesh hands back a per-object mesh instance, so only this
                    // object's bounds change, not the shared asset.
                    Mesh mesh = mf.mesh;

                    if (mesh)
                    {
                        // Scaling the size around the unchanged center grows the box equally on
                        // both sides.
                        mesh.bounds = new Bounds(mesh.bounds.center, mesh.bounds.size * (1f + meshBoundIncrease));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clones the health bar template and parents the copy beside it.
    /// </summary>
    public HealthBarElement requestHealthElement()
    {
        var result = Instantiate(healthBarPrefab).GetComponent<HealthBarElement>();
        // worldPositionStays is false, so the copy keeps the template's local layout under the
        // same UI parent.
        result.transform.SetParent(healthBarPrefab.transform.parent, false);
        return result;
    }

    /// <summary>
    /// Same cloning pattern as requestHealthElement, applied to the duration element template.
    /// </summary>
    public DurationElement RequestDurationElement()
    {
        var result = Instantiate(durationElement).GetComponent<DurationElement>();
        result.transform.SetParent(durationElement.transform.parent, false);
        return result;
    }

    /// <summary>
    /// Unity calls this when the app is suspended or resumed; it only toggles the pause screen when
    /// its state differs from pause.
    /// </summary>
    virtual protected void OnApplicationPause(bool pause)
    {
        // if there's a state mishmatch pause/resume game
        if (pause != pauseScreen.isPaused() && gameRunning && (CutsceneController.Instance == null || !CutsceneController.Instance.isCutScenPlaying()))
        {
            // Skipped after the game has ended (gameRunning false) and while a cutscene is
            // playing, so neither is interrupted by the pause screen.
            pauseScreen.togglePause();
        }
    }

    /// <summary>
    /// No range check; the index must be below the number of slots found by populatePlayerSkills.
    /// </summary>
    public SkillSlot getSlot(int index)
    {
        return _skillSlots[index];
    }

    /// <summary>
    /// Clears the movement target and stops the character, in that order.
    /// </summary>
    public void stopPlayer()
    {
        MovementHandler movement = player.GetComponent<MovementHandler>();
        movement.setTarget(null);
        player.GetComponent<ThirdPersonCharacter>().Stop();
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so while Time.timeScale is 0 the activation waits until
    /// time runs again.
    /// </summary>
    private IEnumerator activateObjectCoroutine(GameObject go, float delay)
    {
        // The object may be destroyed during the wait, hence the check below.
        yield return new WaitForSeconds(delay);
        if (go)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Activates go after delay seconds of game time; the coroutine belongs to this controller and
    /// stops if the controller is disabled.
    /// </summary>
    public void activateObject(GameObject go, float delay)
    {
        StartCoroutine(activateObjectCoroutine(go, delay));
    }

    /// <summary>
    /// Binds each slot to the active skill at the slot's skillIndex, and hides slots that have no
    /// skill.
    /// </summary>
    public void populatePlayerSkills()
    {
        // Includes inactive children, so hidden slots from an earlier call are set up again.
        _skillSlots = skillSlotsBase.GetComponentsInChildren<SkillSlot>();
        foreach (var slot in _skillSlots)
        {
            // A slot whose index is beyond the active skill list is cleared and hidden, the same
            // as an empty skill.
            if (slot.skillIndex < GameData.Instance.getActiveSkills().Length)
            {
                SkillIds skill = GameData.Instance.getActiveSkills()[slot.skillIndex];
                // PLAYER_SKILL_NONE marks an empty equipment slot.
                if (skill != SkillIds.PLAYER_SKILL_NONE)
                {
                    SkillSpecs specs = ListConfig<SkillSpecs, SkillIds>.getSpecs(skill);
                    slot.init(specs, player);
                    slot.gameObject.SetActive(true);
                }
                else
                {
                    slot.init(null, null);
                    slot.gameObject.SetActive(false);
                }
            }
            else
            {
                slot.init(null, null);
                slot.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the position of the first generator spawn of the given type and removes that spawn,
    /// so each spawn point is used at most once.
    /// </summary>
    public virtual Vector3 FindSpawnPosition(SpawnType type)
    {
        // -1 means no spawn of this type was found.
        int chosenSpawn = -1;
        for (int i = 0; i < levelGenerator._spawns.Count; i ++)
        {
            if (levelGenerator._spawns[i].type == type)
            {
                chosenSpawn = i;
                break;
            }
        }
        if (chosenSpawn != -1)
        {
            Vector3 spawnPosition = levelGenerator._spawns[chosenSpawn].transform.position;
            // Removing the entry consumes it; the next request for this type gets the following
            // match.
            levelGenerator._spawns.RemoveAt(chosenSpawn);
            return spawnPosition;
        }
        // With no matching spawn the result is the world origin, not an error.
        return Vector3.zero;
    }

    /// <summary>
    /// Stops play and game time together; resumeGame reverses both.
    /// </summary>
    public void pauseGame()
    {
        // pause game
        gameRunning = false;
        GameData.Instance.FadeOutGlobalVolume();
        // With timeScale 0, coroutines that use WaitForSeconds (end results, delayed activation,
        // god-mode reset) wait until time runs again.
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Restores time first, then marks the game as running and fades the volume back in.
    /// </summary>
    public void resumeGame()
    {
        // update gui, resume game
        Time.timeScale = 1f;
        gameRunning = true;

        GameData.Instance.FadeInGlobalVolume();

    }

    /// <summary>
    /// Forces every mandatory objective to complete, then ends with no delay, so displayEndResults
    /// sees a win unless the player is dead.
    /// </summary>
    public void completeMission()
    {
        // complete all mandatory mission objectives
        MissionController.Instance.CompleteObjectives();
        // Goes through the endGame guard, so it has no effect if the end sequence has already
        // started.
        endGame(0f);
    }

    /// <summary>
    /// Shows the completion text over the player for 5 seconds and records tutorial progress.
    /// </summary>
    public void AllObjectivesCompleted()
    {
        player.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_ALL_COMPLETE"), 5f);

        updateTutorialStatus();
    }


    /// <summary>
    /// Sets tutorial flags from the session level: mission 1 sets one flag, mission 2 sets two,
    /// mission 3 sets one, and other levels change nothing.
    /// </summary>
    private void updateTutorialStatus()
    {
        int missionIndex = GameData.Instance.getSessionLevel();
        // The session level is compared directly with the numeric value of each tutorial mission.
        if(missionIndex == (int)MISSIONS.TUTORIAL_MISSION_1)
        {
            GameData.Instance.tutorialFirstGameplayCompleted = true;
            return;
        }

        if(missionIndex == (int)MISSIONS.TUTORIAL_MISSION_2)
        {
            GameData.Instance.tutorialAbilityUpgradeCompleted = true;
            GameData.Instance.tutorialSecondGameplayCompleted = true;
            return;
        }

        if(missionIndex == (int)MISSIONS.TUTORIAL_MISSION_3)
        {
            GameData.Instance.tutorialGearUpgradeCompleted = true;
        }
    }

    /// <summary>
    /// true ends the session successfully through the controller that owns it: horde mode first,
    /// then a boss-fight event, otherwise the normal mission.
    /// </summary>
    public void debugEndGame(bool completed)
    {
        if (completed)
        {
            // Horde sessions take priority over a boss event that might also be present.
            if (GameData.Instance.isHordeSession())
                HordeModeController.Instance.debugEndHorde(completed);
            else if (BossFightEventController.Instance)
                BossFightEventController.Instance.debugEndEvent(completed);
            else
                completeMission();
            return;
        }

        // A failed end sets the player's health to 0 rather than calling endGame directly.
        player.GetComponent<HealthHandler>().setHealth(0f);
    }

    /// <summary>
    /// Set by endGame so that repeated end calls during the delay start only one results coroutine.
    /// </summary>
    bool EndResultsAlreadyActivated;
    /// <summary>
    /// Waits in scaled time, shows the results, then hides the player.
    /// </summary>
    private IEnumerator delayedEndResults(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The flag is cleared before displayEndResults runs.
        EndResultsAlreadyActivated = false;
        displayEndResults();
        player.SetActive(false);
    }

    /// <summary>
    /// Decides win or loss and opens the matching results screen.
    /// </summary>
    public virtual void displayEndResults()
    {
        gameRunning = false;

        // Death is checked first, so a dead player loses even if every objective is done; a living
        // player wins only with all mandatory objectives complete.
        bool won = false;
        if (_playerHealthHandler.isDead())
            GameData.Instance.recordDeath();
        else if (MissionController.Instance.AreAllMandatoryObjectivesCompleted())
            won = true;

        // Live-event sessions use their own results screen.
        if (GameData.Instance.isLiveEventSession())
            liveEventResultsScreen.showResults(won);
        else
            resultsScreen.showResults(won);
    }

    /// <summary>
    /// Sends the end-of-mission analytics, records a won mission's progress, updates achievement
    /// progress and then cleans up the level info.
    /// </summary>
    public void endGameEvents()
    {
        // A tutorial event is sent while the second tutorial gameplay is not yet completed.
        if (!GameData.Instance.tutorialSecondGameplayCompleted)
        {
            SWRVE.SendEvent("tutorial.evacuate");
            SWRVE.SendUserAttributes(false);
        }

        // Stays 0 when no FPS counter exists in the scene.
        int fpsMedian = 0;
        if (AFPSCounter.Instance)
        {
            fpsMedian = AFPSCounter.Instance.CountFPSMedian();
        }

        // Saved before the analytics params are built, which read it back as the final health.
        GameData.Instance.SetPlayerHealthAtTheEndOfMission(player.GetComponent<HealthHandler>().getHealthPercentage());

        // track mission end events
        if (_playerHealthHandler.isDead())
        {
            // Death is checked before objectives, matching displayEndResults: a dead player is
            // reported as failed by death even if the objectives are complete.
            SWRVE.EventBuilder builder = getMissionEndAnalyticsParams("fail", fpsMedian);
            builder.AddParam("failReason", "death");
            SWRVE.SendEvent("mission.end", builder);
            SWRVE.SendUserAttributes(false);
        }
        else if (MissionController.Instance.AreAllMandatoryObjectivesCompleted())
        {
            // A success is the only branch that records completion, optional objectives, crystals
            // and attribution events.
            SWRVE.SendEvent("mission.end", getMissionEndAnalyticsParams("success", fpsMedian));
            SWRVE.SendUserAttributes(false);

            // only for a won mission update player asset data
            // mark mission as completed, do not set new highest level if playing a past mission
            GameData.Instance.setLevelAsCompleted(GameData.Instance.getSessionLevel());

            // Each finished optional objective is stored by its index in MissionController for the
            // current level.
            var optionalObjectives = MissionController.Instance.getOptionalObjectives();
            for (int i = 0; i < optionalObjectives.Length; ++i)
            {
                if (optionalObjectives[i].IsFinished())
                {
                    // The objective is cast to MonoBehaviour to reach its GameObject, which is
                    // what getOptionalObjectiveIndex takes.
                    int objectiveIndex = MissionController.Instance.getOptionalObjectiveIndex(((MonoBehaviour)optionalObjectives[i]).gameObject);
                    GameData.Instance.setOptionalObjectiveOnMissionAsCompleted(GameData.Instance.getSessionLevel(), objectiveIndex);
                }
            }

            // Crystals are added only on a win, through this counter.
            crystalsCounter.AddCrystalsIfCollected();

            // EVENTS AF 
            // One of :  planet_5, planet_10, planet_25, planet_50, planet_100, planet_200
            var planetNumber = GameData.Instance.getSessionLevel() + 1;
            
            // The planet number is the session level plus 1; session level 24 is planet 25 and
            // sends "planet_25", while other numbers send no milestone event.
            switch (planetNumber)
            {
                case 5:
                case 10:
                case 25:
                case 50:
                case 100:
                case 200:
                    AppsFlyerIntegration.TrackEvent($"planet_{planetNumber}");
                    break;
            }

            // gameplay_career
            // + contentParam:
            // + planet: 1 - 200
            AppsFlyerIntegration.TrackEvent("gameplay_career", new Dictionary<string, string>()
            {
                { "planet", planetNumber.ToString() }
            });

            // Called after all of the won-mission bookkeeping above.
            GameData.Instance.levelCompleted();
        }
        else if (!MissionController.Instance.AreAllMandatoryObjectivesCompleted())
        {
            // Alive but without all mandatory objectives complete, so the failure is reported as
            // an objective failure.
            SWRVE.EventBuilder builder = getMissionEndAnalyticsParams("fail", fpsMedian);
            builder.AddParam("failReason", "objectiveFailed");
            SWRVE.SendEvent("mission.end", builder);
            SWRVE.SendUserAttributes(false);
        }

        //for achievements
        if (!GameData.Instance.AchievementExplorerUnlocked)
        {
            // Matches on the planet enum's name; planets other than the three listed add no
            // progress.
            switch (GameData.Instance.getSessionPlanet().ToString())
            {
                case "PLANET_JUNGLE":
                    GameData.Instance.JunglePlanetFinished = true;
                    break;
                case "PLANET_DESERT":
                    GameData.Instance.DesertPlanetFinished = true;
                    break;
                case "PLANET_ICE":
                    GameData.Instance.ArcticPlanetFinished = true;
                    break;
            }

            // The explorer achievement unlocks once all planet types are marked finished, and this
            // block is skipped from then on.
            if (GameData.Instance.AllTypeOfPlanetFinished())
            {
                GameData.Instance.AchievementExplorerUnlocked = true;
                SocialManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_EXPLORER_ID");
            }
            
            // Saved each time the block runs, so the planet flag persists even before the
            // achievement unlocks.
            GameData.Instance.savePlayerData();
        }

        if (!GameData.Instance.AchievementPragmaticUnlocked)
        {
            switch (GameData.Instance.getActiveWeapon().id.ToString())
            {
                case "WEAPON_PLAYER_DEFAULT":
                    GameData.Instance.WEAPON_PLAYER_DEFAULT_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_FLAMER":
                    GameData.Instance.WEAPON_PLAYER_FLAMER_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_SHOTGUN":
                    GameData.Instance.WEAPON_PLAYER_SHOTGUN_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_LASER_GUN":
                    GameData.Instance.WEAPON_PLAYER_LASER_GUN_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_TESLA_GUN":
                    GameData.Instance.WEAPON_PLAYER_TESLA_GUN_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_HAND_CANNON":
                    GameData.Instance.WEAPON_PLAYER_HAND_CANNON_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_MACHINE_GUN":
                    GameData.Instance.WEAPON_PLAYER_MACHINE_GUN_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_PLASMA_EMITTER":
                    GameData.Instance.WEAPON_PLAYER_PLASMA_EMITTER_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_RAY_GUN":
                    GameData.Instance.WEAPON_PLAYER_RAY_GUN_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_PULSE_CARBINE":
                    GameData.Instance.WEAPON_PLAYER_PULSE_CARBINE_Unlocked = true;
                    break;
                case "WEAPON_PLAYER_ENERGY_SHOTGUN":
                    GameData.Instance.WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked = true;
                    break;
            }

            if (GameData.Instance.AllTypeOfWeaponsUnlocked())
            {
                GameData.Instance.AchievementPragmaticUnlocked = true;
                SocialManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_PRAGMATIC_ID");
            }

            // Saved each time the block runs, as with the explorer progress.
            GameData.Instance.savePlayerData();
        }

        //remove the object
        LevelInfo.Instance.cleanup();
    }


    /// <summary>
    /// Builds the mission-end analytics payload; result is "success" or "fail" and fpsMedian is the
    /// median from the FPS counter or 0.
    /// </summary>
    private SWRVE.EventBuilder getMissionEndAnalyticsParams(string result, int fpsMedian)
    {
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();

        // add result
        builder.AddParam("result", result);

        // add mission number
        builder.AddParam("planet", GameData.Instance.getSessionLevel() + 1);

        // add skills info
        builder.AddParam("skillNr1Name", GameData.Instance.getActiveSkills()[0]);
        // Reads active skill indexes 0 to 2, so the active skill list must hold at least three
        // entries.
        builder.AddParam("skillNr1Used", GameData.Instance.getItemUsed(0));

        builder.AddParam("skillNr2Name", GameData.Instance.getActiveSkills()[1]);
        builder.AddParam("skillNr2Used", GameData.Instance.getItemUsed(1));

        builder.AddParam("skillNr3Name", GameData.Instance.getActiveSkills()[2]);
        builder.AddParam("skillNr3Used", GameData.Instance.getItemUsed(2));

        builder.AddParam("lowestHp", GameData.Instance.getLowestHealthPercentage());
        builder.AddParam("finalHp", GameData.Instance.GetPlayerHealthPercentage());

        builder.AddParam("enemiesKilled", GameData.Instance.getSessionKillCount());
        builder.AddParam("enemiesSpawned", GameData.Instance.GetSessionEnemySpawnCount());

        builder.AddParam("weaponName", GameData.Instance.getActiveWeapon().name);
        builder.AddParam("attackButtonUse", GameData.Instance.getAttackButtonUse());

        builder.AddParam("time", GameData.Instance.getSessionLength());
        builder.AddParam("playerLevel", GameData.Instance.getPlayerLevel());
        builder.AddParam("missionId", GameData.Instance.getTotalMissionNo());
        builder.AddParam("fps", fpsMedian);
        builder.AddParam("goblin", GameData.Instance.getSessionGoblinStatus());
        // The level index is zero-based here; the reported planet and the boss lookups use level +
        // 1.
        var level = GameData.Instance.getSessionLevel();
        var typeMission = "normal";
        // Boss takes precedence over co-op, so a level that is both is reported as "boss".
        if (GameData.Instance.isBossLevel(level))
        {
            typeMission = "boss";
        }
        else if (GameData.Instance.isMultiplayerMission(level))
        {
            typeMission = "coop";
        }
        builder.AddParam("typeMission", typeMission);
        // Counts only stars newly earned this run; stars already held are reported as "old" and
        // not counted.
        var stars = 0;
        Mission mission = GameData.Instance.GetCurrentMission();
        // Always reports three star slots, filling missing ones with "n/a".
        for (int i = 0; i < 3; i++)
        {
            string objectiveName = "n/a";
            string result_ = "n/a";
            // With no current mission, or fewer than three star conditions, the remaining slots
            // stay "n/a"; a mission with 2 conditions reports star 3 as n/a.
            if (mission && i < mission.starConditionsList.Count)
            {
                objectiveName = mission.starConditionsList[i].starConditionScript.name;
                // A star stored from an earlier run is reported as "old" whatever this run's
                // result was.
                if (GameData.Instance.isMissionStarObtained(level, i))
                {
                    result_ = "old";
                }
                else
                {
                    // Example: first star held before, second condition met now, third absent
                    // gives old, yes, n/a and a star count of 1.
                    if (mission.starConditionsList[i] != null && mission.starConditionsList[i].starConditionScript.getIsSuccess())
                    {
                        result_ = "yes";
                        stars++;
                    }
                    else
                    {
                        result_ = "no";
                    }

                }
            }
            // Keys are starNr1Type/starNr1Result through starNr3Type/starNr3Result.
            builder.AddParam("starNr" + (i + 1) + "Type", objectiveName);
            builder.AddParam("starNr" + (i + 1) + "Result", result_);
        }
        builder.AddParam("stars", stars);

        // Takes the first boss found in the scene; with no boss the reported boss health is 0.
        var boss = FindObjectOfType<BossEnemyHandler>();
        float bossHp = boss ? boss.gameObject.GetComponent<HealthHandler>().getHealthPercentage() : 0f;

        bool ultrabossbattle = false;
        
        // Uses the one-based mission number, like the planet number above.
        ultrabossbattle = GameData.Instance.getCampaign().IsXeldarFightMission(level + 1);
       
        builder.AddParam("ultraBoss", (ultrabossbattle) ? "yes" : "no");
        // The boss name is also looked up by the one-based mission number.
        builder.AddParam("bossName", MissionController.GetBossName(GameData.Instance.getSessionLevel() + 1));
        builder.AddParam("bossHp", bossHp);

        return builder;
    }

    private void hideIngameActionPanel()
    {
        // hide playbutton, God mode button, high movement speed button etc
        var go = GameObject.Find("IngameActionPanel");
        if (go)
        {
            // Slides the panel down by its own height over 0.5 seconds, ignoring time scale so it
            // still moves while the game is paused.
            iTween.MoveTo(go, iTween.Hash(
               "easetype", iTween.EaseType.easeInSine,
               "time", .5f,
               "y", -go.GetComponent<RectTransform>().rect.height,
               "isrect", true,
               "movetopath", false,
               "ignoretimescale", true));
        }
    }

    /// <summary>
    /// Starts the end sequence once: play stops, player control and health handling are disabled,
    /// and the results follow after delay seconds of game time.
    /// </summary>
    virtual public void endGame(float delay)
    {
        // Later calls do nothing until the delayed results coroutine clears the flag.
        if (!EndResultsAlreadyActivated)
        {
            gameRunning = false;
            player.GetComponent<PlayerController>().disablePlayer();
            _playerHealthHandler.enabled = false;
            StartCoroutine(delayedEndResults(delay));
            // Set after starting the coroutine; a zero delay still waits at least until the
            // coroutine resumes.
            EndResultsAlreadyActivated = true;
        }
    }

    #region console commands

    /// <summary>
    /// Only the exact lowercase text "true" counts as success; "True" or any other argument ends as
    /// a failure.
    /// </summary>
    private void debugEndGameCmd(string success)
    {
        debugEndGame(success.Equals("true"));
    }

    #endregion

    /// <summary>
    /// Restores the saved god-mode state after delay seconds of scaled time.
    /// </summary>
    private IEnumerator setPlayerGodModeCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        _playerHealthHandler.setGodMode(_playerGodModePreviousState);
    }

    /// <summary>
    /// Forces god mode to godModeState for duration seconds, then puts back the state that was
    /// current at the call.
    /// </summary>
    public void setPlayerGodMode(bool godModeState, float duration)
    {
        // Read before the change so the coroutine can restore it.
        _playerGodModePreviousState = _playerHealthHandler.getGodMode();

        _playerHealthHandler.setGodMode(godModeState);
        StartCoroutine(setPlayerGodModeCoroutine(duration));
    }

    /// <summary>
    /// Ignores a player that is already registered, so each GameObject appears once.
    /// </summary>
    public void registerPlayer(GameObject player)
    {
        if (_players.Contains(player)) return;
        _players.Add(player);
    }

    /// <summary>
    /// Returns the internal list itself, so callers see later registrations and any changes they
    /// make affect it.
    /// </summary>
    public List<GameObject> getPlayers()
    {
        return _players;
    }

    /// <summary>
    /// Endless loop that asks for the banner immediately and then every 60 real-time seconds, even
    /// while the game is paused; it stops only when the controller is disabled or destroyed.
    /// </summary>
    private IEnumerator showBannerAds()
    {
        while (true)
        {
            MyAdvertisementManager.OnShowBannerAds(true);
            yield return new WaitForSecondsRealtime(60f);
        }
    }
    #endregion
}
