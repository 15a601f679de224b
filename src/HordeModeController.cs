/*
 * Runs a wave-based horde match. On start it loads the session's horde level config, may replace
 * its spawners, turrets, waves, elites and rewards with values read through
 * SWRVE.GetResourceAttribute, builds spawner and turret objects, and fills the reward progress
 * bar. Update then alternates between a break countdown and a running wave. When the break time
 * passes and no spawner is active, the next wave's settings are pushed into every spawner; while
 * any spawner is active, their averaged kill progress drives the objective and the reward bar
 * until it reaches 1 and the wave ends. After the last configured wave ends, the results screen is
 * shown and the loop stops.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class HordeModeController : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned once per configured spawner in initializeLevel; the clones are kept in
    /// _hordeSpawners.
    /// </summary>
    public HordeEnemySpawner hordeSpawnerPrefab = null;
    /// <summary>
    /// Prefab cloned once per configured turret position; the clones are not tracked afterwards.
    /// </summary>
    public GameObject hordeTurretPrefab = null;

    /// <summary>
    /// Set by Awake or, if still unset, by the first Instance lookup.
    /// </summary>
    private static HordeModeController _instance;
    /// <summary>
    /// Config read by every step. It is loaded in Start, possibly rewritten by
    /// overrideHordeConfigFromSWRVE, then read for spawners, waves and rewards, so the override
    /// must come first.
    /// </summary>
    private HordeLevelConfig _hordeLevelConfig;
    private HordeModeObjectiveHandler _objectiveHandler;
    /// <summary>
    /// Built in initializeLevel in the same order as _hordeLevelConfig.spawners, so index i here
    /// matches spawner config i; initializeWave relies on this for capsulePrefab.
    /// </summary>
    private List<HordeEnemySpawner> _hordeSpawners = new List<HordeEnemySpawner>();
    /// <summary>
    /// Time.time at which the current break ends; Update runs the countdown before it and the wave
    /// logic after it.
    /// </summary>
    private float _nextWaveTime;
    /// <summary>
    /// Taken from the first wave only, then reused by endWave for every later break and by the
    /// countdown fill.
    /// </summary>
    private float _waveBreakTime;
    /// <summary>
    /// Number of waves started so far; during a wave it equals that wave's 1-based number, so
    /// _waveCount - 1 indexes its config.
    /// </summary>
    private int _waveCount;
    /// <summary>
    /// Latches true once results are shown; after that Update does nothing.
    /// </summary>
    private bool _hordeEnded;
    private LevelController _levelController;
    private RewardProgressBar _rewardProgressBar;
    private LiveEventTimer _liveEventTimer;
    /// <summary>
    /// Found by tag in Start; stays null if the tag is missing, which turns the countdown animation
    /// off.
    /// </summary>
    private FullScreenCountDownHandler CountDownHandler = null;
    private GameObject HordeModeWaveClearedPanel = null;
    /// <summary>
    /// Last whole second animated by the countdown. It starts at 999 so the first value at or below
    /// 3 triggers, and the 0 left by one countdown differs from the 3 of the next, so each break
    /// animates again.
    /// </summary>
    private int LastCountDownSecond = 999;
    private bool CountDownInitialized = false;

    /// <summary>
    /// Returns the registered instance, falling back to a scene search when none is registered yet.
    /// </summary>
    public static HordeModeController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<HordeModeController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The first controller to wake registers itself; any later one removes this component, not its
    /// GameObject, so a single controller drives the match.
    /// </summary>
    private void Awake()
    {
        if (!_instance || _instance == this)
        {
            _instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Both UI objects are located by tag; a missing countdown tag leaves CountDownHandler
        // null.
        GameObject temp = GameObject.FindGameObjectWithTag("CountDownText");
        if (temp != null)
        {
            CountDownHandler = temp.GetComponent<FullScreenCountDownHandler>();
        }
        HordeModeWaveClearedPanel = GameObject.FindGameObjectWithTag("HordeModeWaveClearedPanel");

        _hordeLevelConfig = GameData.Instance.getHordeSessionLevelConfig();

        // Must run before initializeLevel and initializeRewards, which read the spawner, turret,
        // wave and reward entries it may replace.
        overrideHordeConfigFromSWRVE();

        _levelController = LevelController.Instance;
        _objectiveHandler = FindObjectOfType<HordeModeObjectiveHandler>();
        _liveEventTimer = FindObjectOfType<LiveEventTimer>();

        // The level's regular EnemySpawner component is disabled before the horde spawners are
        // built.
        _levelController.GetComponent<EnemySpawner>().enabled = false;

        initializeLevel();

        // _rewardProgressBar must be set before initializeRewards, whose final getProgress call
        // reads this field.
        _rewardProgressBar = LevelController.Instance.rewardProgressbar;
        initializeRewards(_rewardProgressBar);
    }

    /// <summary>
    /// Parses "x,y;x,y" pairs with the invariant culture, so '.' is the decimal point: "1.5,2;3,4"
    /// gives (1.5,2) and (3,4). Entries that don't split into exactly two parsable floats, such as
    /// "1,2,3", are dropped, and later pairs shift to lower indices.
    /// </summary>
    private Vector2[] getArrayOfVectors2FromString(string arrayOfVector2String)
    {
        List<Vector2> arrayOfVector2 = new List<Vector2>();
        string[] arrayOfVector2Strings = arrayOfVector2String.Split(';');
        foreach (string vector2String in arrayOfVector2Strings)
        {
            string[] vector2components = vector2String.Split(',');
            float x, y;

            if (vector2components.Length == 2 && float.TryParse(vector2components[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(vector2components[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                arrayOfVector2.Add(new Vector2(x, y));
            }
        }

        return arrayOfVector2.ToArray();
    }

    /// <summary>
    /// Splits on commas and trims each part; empty parts stay in the array, so " a, ,b" gives "a",
    /// "", "b".
    /// </summary>
    private string[] getArrayOfStringsFromString(string arrayOfStrings)
    {
        string[] stringArray = arrayOfStrings.Split(',');
        for (int i = 0; i < stringArray.Length; i++)
        {
            stringArray[i] = stringArray[i].Trim();
        }

        return stringArray;
    }

    /// <summary>
    /// Parses comma-separated floats with the invariant culture. Unparsable parts are dropped
    /// rather than kept as zero, so "1.5,x,2" gives [1.5, 2] and the 2 lands at index 1.
    /// </summary>
    private float[] getArrayOfFloatsFromString(string arrayOfFloats)
    {
        List<float> floats = new List<float>();

        string[] arrayOfFloatsString = arrayOfFloats.Split(',');
        for (int i = 0; i < arrayOfFloatsString.Length; i++)
        {
            float value = 0;
            if (float.TryParse(arrayOfFloatsString[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                floats.Add(value);
            }
        }

        return floats.ToArray();
    }

    /// <summary>
    /// Finds the enemy whose spec name is "ENEMY_NAME_" plus the given text, so "X" matches a spec
    /// named "ENEMY_NAME_X". The first match wins, and no match yields ENEMY_NONE, which callers
    /// use to skip the entry. The comparison is case-sensitive, and the spec list is scanned
    /// linearly on each call.
    /// </summary>
    private EnemyIds getEnemyIdFromString(string enemyId)
    {
        EnemySpecs[] enemies = ListConfig<EnemySpecs, EnemyIds>.getSpecsList();

        for (int i = 0; i < enemies.Length; i++)
        {
            if (enemies[i].name == "ENEMY_NAME_" + enemyId)
            {
                return enemies[i].id;
            }
        }

        return EnemyIds.ENEMY_NONE;
    }

    /// <summary>
    /// Creates the spawner and turret objects as children of this controller and schedules the
    /// first wave. Needs at least one wave in the config, because the break time is read from
    /// waves[0].
    /// </summary>
    private void initializeLevel()
    {
        for (int i = 0; i < _hordeLevelConfig.spawners.Count; i++)
        {
            HordeEnemySpawner newHordeSpawner = Instantiate(hordeSpawnerPrefab, transform);

            Vector2 position = _hordeLevelConfig.spawners[i].spawnerPosition;
            // Config positions are 2D on the ground plane: (x, y) becomes local (x, 0, y).
            newHordeSpawner.transform.localPosition = new Vector3(position.x, 0, position.y);

            _hordeSpawners.Add(newHordeSpawner);
        }

        for (int i = 0; i < _hordeLevelConfig.turretsPosition.Count; i++)
        {
            GameObject newHordeTurret = Instantiate(hordeTurretPrefab, transform);
            Vector2 position = _hordeLevelConfig.turretsPosition[i];

            newHordeTurret.transform.localPosition = new Vector3(position.x, 0, position.y);
        }

        _waveBreakTime = _hordeLevelConfig.waves[0].waveBreakTime;
        // At Time.time 5 with a 10 s break, the first wave starts at 18; later breaks, set in
        // endWave, have no extra 3 s.
        _nextWaveTime = Time.time + _waveBreakTime + 3.0f; // bonus 3 seconds to start
        _waveCount = 0;
        _hordeEnded = false;
    }

    /// <summary>
    /// Pushes one wave's settings into every spawner and starts them. Indices past the last wave
    /// are clamped, so they reuse the last wave's settings.
    /// </summary>
    private void initializeWave(int waveNumber)
    {
        waveNumber = Mathf.Min(waveNumber, _hordeLevelConfig.waves.Count - 1);
        // Elites are handed out from the end of the list, one per spawner, in spawner order. With
        // 2 elites and 3 spawners: spawner 0 checks 2 > 0 and gets elites[1], spawner 1 checks 1 >
        // 0 and gets elites[0], and spawner 2 checks 0 > 0, so it gets spawnElite false and, with
        // the index now -1, ENEMY_NONE and null actions.
        int eliteIndex = _hordeLevelConfig.waves[waveNumber].elites.Count;
        for (int i = 0; i < _hordeSpawners.Count; i++)
        {
            _hordeSpawners[i].numberOfWaves = _hordeLevelConfig.waves[waveNumber].numberOfSubwaves;
            _hordeSpawners[i].numberOfEnemiesPerWave = _hordeLevelConfig.waves[waveNumber].numberOfEnemiesPerSubwave;
            _hordeSpawners[i].spawnedEnemiesLimit = _hordeLevelConfig.waves[waveNumber].enemiesLimitPerSpawner;
            _hordeSpawners[i].waveInterval = _hordeLevelConfig.waves[waveNumber].subwaveInterval;
            // Each spawner gets a new list, so adding or removing entries in one spawner's table
            // leaves the config's list and the other spawners' lists untouched.
            _hordeSpawners[i].enemiesSpawnTable = new List<EnemySpawnConfig>(_hordeLevelConfig.waves[waveNumber].enemySpawnConfig);
            _hordeSpawners[i].spawnElite = (eliteIndex-- > 0);
            _hordeSpawners[i].eliteEnemyId = (eliteIndex < 0 ? EnemyIds.ENEMY_NONE : _hordeLevelConfig.waves[waveNumber].elites[eliteIndex].eliteEnemyId);
            _hordeSpawners[i].eliteActions = (eliteIndex < 0 ? null : _hordeLevelConfig.waves[waveNumber].elites[eliteIndex].eliteActions);
            _hordeSpawners[i].healthMultiplier = _hordeLevelConfig.waves[waveNumber].healthMultiplier;
            _hordeSpawners[i].damageMultiplier = _hordeLevelConfig.waves[waveNumber].damageMultiplier;
            // The capsule comes from the spawner config with the same index, which matches because
            // _hordeSpawners was built from that list.
            _hordeSpawners[i].capsulePrefab = _hordeLevelConfig.spawners[i].capsulePrefab;
            _hordeSpawners[i].initialize();
            _hordeSpawners[i].startSpawner();
        }

        _objectiveHandler.setStatusText(Localizer.text("HORDE_DEFEAT_ALL_ENEMIES"));
    }

    /// <summary>
    /// Rebuilds the spawner, turret and wave lists from attributes of the live event's SWRVE
    /// resource. With no live event or an empty resource name, the loaded config is kept unchanged.
    /// The lists are replaced, not merged, so whatever the loaded config held for them is
    /// discarded.
    /// </summary>
    private void overrideHordeConfigFromSWRVE()
    {
        LiveEvent hordeEvent = GameData.Instance.getSessionLiveEvent();
        if (hordeEvent == null || hordeEvent.hordeSWRVEConfig == string.Empty)
        {
            return;
        }

        // Spawners and capsules
        Vector2[] spawnersPositions = getArrayOfVectors2FromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "SpawnersPositions", string.Empty));
        // Capsule names pair with positions by index, and the loop reads one name per parsed
        // position, so the name list needs at least as many entries as there are positions. Each
        // name is loaded from Resources under Prefabs/LiveEvents/Horde/.
        string[] spawnersCapsules = getArrayOfStringsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "SpawnersCapsules", string.Empty));

        _hordeLevelConfig.spawners = new List<HordeLevelConfig.HordeSpawnerConfig>();
        for (int i = 0; i < spawnersPositions.Length; i++)
        {
            _hordeLevelConfig.spawners.Add(new HordeLevelConfig.HordeSpawnerConfig()); //Initialize to avoid NullPointer

            _hordeLevelConfig.spawners[i].spawnerPosition = spawnersPositions[i];
            _hordeLevelConfig.spawners[i].capsulePrefab = Resources.Load<GameObject>("Prefabs/LiveEvents/Horde/" + spawnersCapsules[i]);
        }

        // Turrets
        _hordeLevelConfig.turretsPosition = new List<Vector2>(getArrayOfVectors2FromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "TurretsPositions", string.Empty)));

        // Waves
        int wavesCount = SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "NumberOfWaves", 0);
        // Each per-wave attribute is a comma-separated list with one value per wave, in wave
        // order.
        float[] healthMultipliers = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesHealthMultipliers", string.Empty));
        float[] damageMultipliers = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesDamageMultipliers", string.Empty));
        float[] breakTimes = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesBreakTimes", string.Empty));
        float[] numberOfSubwaves = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesNumberOfSubwaves", string.Empty));
        float[] numberOfEnemiesPerSubwave = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesNumberOfEnemiesPerSubwaves", string.Empty));
        float[] enemiesLimitPerSpawners = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesEnemiesLimitPerSpawners", string.Empty));
        float[] subwaveIntervals = getArrayOfFloatsFromString(SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "WavesSubwaveIntervals", string.Empty));

        // Int Values
        _hordeLevelConfig.waves = new List<HordeLevelConfig.HordeWaveConfig>();
        for (int i = 0; i < wavesCount; i++)
        {
            HordeLevelConfig.HordeWaveConfig waveConfig = new HordeLevelConfig.HordeWaveConfig();
            // Missing values fall back per wave: the multipliers to 1.0, and the break time,
            // counts and interval to 0. For example, with 3 waves and "1.2,1.5" health
            // multipliers, wave 3 gets 1.0. Counts are parsed as floats and truncated, so "3.7"
            // subwaves becomes 3.
            waveConfig.healthMultiplier = healthMultipliers.Length <= i ? 1.0f : healthMultipliers[i];
            waveConfig.damageMultiplier = damageMultipliers.Length <= i ? 1.0f : damageMultipliers[i];
            waveConfig.waveBreakTime = breakTimes.Length <= i ? 0 : breakTimes[i];
            waveConfig.numberOfSubwaves = numberOfSubwaves.Length <= i ? 0 : (int)numberOfSubwaves[i];
            waveConfig.numberOfEnemiesPerSubwave = numberOfEnemiesPerSubwave.Length <= i ? 0 : (int)numberOfEnemiesPerSubwave[i];
            waveConfig.enemiesLimitPerSpawner = enemiesLimitPerSpawners.Length <= i ? 0 : (int)enemiesLimitPerSpawners[i];
            waveConfig.subwaveInterval = subwaveIntervals.Length <= i ? 0 : subwaveIntervals[i];
            _hordeLevelConfig.waves.Add(waveConfig);
        }

        // Enemy Spawn Configs
        for (int i = 0; i < wavesCount; i++)
        {
            // Attribute names are 1-based, so wave index 0 reads "Wave1Enemies". The format is
            // "name,weight;name,weight"; entries without exactly two parts, with an unparsable
            // weight or with an unknown enemy name are skipped.
            string[] waveX = SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "Wave" + (i + 1) + "Enemies", string.Empty).Split(';');
            _hordeLevelConfig.waves[i].enemySpawnConfig = new List<EnemySpawnConfig>();
            for (int j = 0; j < waveX.Length; j++)
            {
                string[] enemyWeight = waveX[j].Split(',');
                float weight;

                if (enemyWeight.Length == 2 && float.TryParse(enemyWeight[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                {
                    EnemyIds enemyId = getEnemyIdFromString(enemyWeight[0].Trim());

                    if (enemyId != EnemyIds.ENEMY_NONE)
                    {
                        EnemySpawnConfig enemySpawnConfig = new EnemySpawnConfig();
                        enemySpawnConfig.enemyId = enemyId;
                        enemySpawnConfig.weight = weight;

                        _hordeLevelConfig.waves[i].enemySpawnConfig.Add(enemySpawnConfig);
                    }
                }
            }
        }

        // EliteEnemies
        for (int i = 0; i < wavesCount; i++)
        {
            // Each ';'-separated elite uses "name,action,cooldown,moreThan,lessThan". A known name
            // alone gives an elite with an empty action list. If the action fails to load, the
            // list also stays empty, but the elite is still added.
            string[] waveX = SWRVE.GetResourceAttribute(hordeEvent.hordeSWRVEConfig, "Wave" + (i + 1) + "Elites", string.Empty).Split(';');
            _hordeLevelConfig.waves[i].elites = new List<HordeLevelConfig.HordeElite>();
            for (int j = 0; j < waveX.Length; j++)
            {
                string[] enemyInfo = waveX[j].Split(',');

                if (enemyInfo.Length >= 1)
                {
                    EnemyIds enemyId = getEnemyIdFromString(enemyInfo[0].Trim());

                    if (enemyId != EnemyIds.ENEMY_NONE)
                    {
                        HordeLevelConfig.HordeElite eliteEnemy = new HordeLevelConfig.HordeElite();
                        eliteEnemy.eliteEnemyId = enemyId;
                        eliteEnemy.eliteActions = new List<BossActionContainer>();

                        if (enemyInfo.Length >= 2)
                        {
                            BossActionContainer bossAction = new BossActionContainer();
                            bossAction.Frequency = 1.0f;
                            // Action assets load from Config/Bosses/EliteActions/ using the second
                            // field as written, without trimming; Frequency is fixed at 1.
                            bossAction.BossAction = Resources.Load<BossAction>("Config/Bosses/EliteActions/" + enemyInfo[1]);

                            if (bossAction.BossAction)
                            {
                                int intValue;

                                //Cooldown condition
                                if (enemyInfo.Length >= 3)
                                {
                                    // A positive cooldown selects a condition asset by name, so 5
                                    // loads "Cooldown5sCondition"; if no such asset exists, no
                                    // condition is added.
                                    if (int.TryParse(enemyInfo[2], out intValue))
                                    {
                                        if (intValue > 0)
                                        {
                                            var cooldownCondition = Resources.Load<CooldownCondition>("Config/Bosses/ActionConditions/Cooldown" + intValue + "sCondition");

                                            if (cooldownCondition)
                                            {
                                                bossAction.ActionConditions.Add(cooldownCondition);
                                            }
                                        }
                                    }
                                }

                                //Distances to player conditions
                                if (enemyInfo.Length >= 5)
                                {
                                    // Distance conditions are read only when all five fields are
                                    // present, and each is added on its own. Zero or unparsable
                                    // values are skipped, so "...,0,8" adds only
                                    // DistanceToPlayerLessThan8.
                                    if (int.TryParse(enemyInfo[3], out intValue) && intValue > 0)
                                    {
                                        var distanceCondition = Resources.Load<DistanceToPlayerCondition>("Config/Bosses/ActionConditions/DistanceToPlayerMoreThan" + intValue);

                                        if (distanceCondition)
                                        {
                                            bossAction.ActionConditions.Add(distanceCondition);
                                        }
                                    }

                                    if (int.TryParse(enemyInfo[4], out intValue) && intValue > 0)
                                    {
                                        var distanceCondition = Resources.Load<DistanceToPlayerCondition>("Config/Bosses/ActionConditions/DistanceToPlayerLessThan" + intValue);

                                        if (distanceCondition)
                                        {
                                            bossAction.ActionConditions.Add(distanceCondition);
                                        }
                                    }
                                }

                                eliteEnemy.eliteActions.Add(bossAction);
                            }
                        }

                        _hordeLevelConfig.waves[i].elites.Add(eliteEnemy);
                    }
                }
            }
        }

        // Initialize Rewards
        for (int i = 0; i < wavesCount; i++)
        {
            // Every rebuilt wave starts with an empty reward object, which
            // overrideRewardsFromLiveEvent then fills in by index.
            _hordeLevelConfig.waves[i].reward = new HordeLevelConfig.HordeReward();
        }
    }

    /// <summary>
    /// Shows the cleared panel's first child with the reward of the wave just finished. _waveCount
    /// was incremented when that wave started, so _waveCount - 1 is its index. completedAll is true
    /// when the saved progress for this event level is at least the number of waves started.
    /// </summary>
    void showWaveCompletedPanel()
    {
        int level = GameData.Instance.getSessionLiveEvent().eventLevel;
        bool completedAll = GameData.Instance.getLiveEventProgress(level) >= _waveCount;

        HordeModeWaveClearedPanel.transform.GetChild(0).gameObject.SetActive(true);
        var waveCleared = HordeModeWaveClearedPanel.transform.GetChild(0).gameObject.GetComponent<WaveClearedPanelHandler>();
        waveCleared.SetReward(_hordeLevelConfig.waves[_waveCount - 1].reward.rewardType, _hordeLevelConfig.waves[_waveCount - 1].reward.amount, _hordeLevelConfig.waves[_waveCount - 1].reward.chest, completedAll);
        AudioManager.Instance.playSound(SoundIds.SOUND_OBJECTIVE_COMPLETED);
    }

    void endWave()
    {
        // Schedules the next wave one break from now. This also keeps updateWaveProgress from
        // running again until the break is over, because Update checks progress only after
        // _nextWaveTime.
        _nextWaveTime = Time.time + _waveBreakTime;
        for (int i = 0; i < _hordeSpawners.Count; i++)
        {
            _hordeSpawners[i].stopSpawner();
        }

        // Once every configured wave has been started and the current one cleared, the results
        // screen is shown once, and the _hordeEnded latch halts Update. Otherwise the wave-cleared
        // panel appears and the break countdown begins.
        if (_waveCount >= _hordeLevelConfig.waves.Count && !_hordeEnded)
        {
            _hordeEnded = true;
            LevelController.Instance.liveEventResultsScreen.showResults(true);
            AudioManager.Instance.playSound(SoundIds.SOUND_VICTORY_PANEL);
        }
        else
        {
            showWaveCompletedPanel();
        }
    }

    /// <summary>
    /// Averages kill progress over all spawners, feeds the result to the objective, and ends the
    /// wave when the average reaches 1.
    /// </summary>
    void updateWaveProgress()
    {
        float progress = 0;
        for (int i = 0; i < _hordeSpawners.Count; i++)
        {
            progress += _hordeSpawners[i].getKillEnemyProgress();
        }
        progress /= _hordeSpawners.Count;
        _objectiveHandler.SetProgress(progress);

        if (_rewardProgressBar)
        {
            // The reward bar spans the whole horde: earlier waves count as full slices and the
            // current wave as a partial one. With 4 waves, wave 2 running (_waveCount 2) and
            // progress 0.5, the bar shows 0.5/4 + 1/4 = 0.375.
            float barProgress = _waveCount <= 0 ? 0 : ((progress / _hordeLevelConfig.waves.Count) + ((_waveCount - 1) * 1f / _hordeLevelConfig.waves.Count));
            _rewardProgressBar.setProgress(barProgress);
        }

        if (progress >= 1)
        {
            endWave();
        }
    }

    /// <summary>
    /// True when at least one spawner reports active; Update starts the next wave only when this is
    /// false.
    /// </summary>
    bool isAnySpawnerActive()
    {
        for (int i = 0; i < _hordeSpawners.Count; i++)
        {
            if (_hordeSpawners[i].isActive())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs every frame during a break. It shows "prepare for wave N", with N the 1-based next
    /// wave, and fills the objective as the break elapses: a 10 s break with 4 s left gives 0.6.
    /// </summary>
    void updatePrepareForWaveStatus()
    {
        string message = Localizer.text("HORDE_PREPARE_FOR_WAVE_X").Replace("{0}", (_waveCount + 1).ToString());
        _objectiveHandler.setStatusText(message);
        _objectiveHandler.SetProgress(1.0f - ((_nextWaveTime - Time.time) / _waveBreakTime));

        if (CountDownHandler != null)
        {
            float time = _nextWaveTime - Time.time;
            // Truncating the remaining time gives the whole second to show. With 3.9 s left it
            // gives 3, so "3" appears up to 3.9 s before the wave, and 0 covers the last fraction
            // of a second. LastCountDownSecond makes each value trigger once.
            int second = (int)time;

            if (second <= 3 && second != LastCountDownSecond)
            {
                if (second > 0)
                {
                    CountDownHandler.SetStartScale(2);
                    CountDownHandler.SetStandardScale(1);
                    CountDownHandler.SetEndScale(1);
                    CountDownHandler.AnimateCounter(second.ToString());

                    if (second == 3)
                    {
                        AudioManager.Instance.playSound(SoundIds.SOUND_HORDE_COUNT_3);
                    }
                    else if (second == 2)
                    {
                        AudioManager.Instance.playSound(SoundIds.SOUND_HORDE_COUNT_2);
                    }
                    else if (second == 1)
                    {
                        AudioManager.Instance.playSound(SoundIds.SOUND_HORDE_COUNT_1);
                    }
                }
                else
                {
                    // At 0 the wave title replaces the digits and is drawn at a smaller scale than
                    // the 2-to-1 shrink used for 3, 2 and 1.
                    CountDownHandler.SetStartScale(1.5f);
                    CountDownHandler.SetStandardScale(0.75f);
                    CountDownHandler.SetEndScale(0.75f);
                    CountDownHandler.AnimateCounter(string.Format(Localizer.text("HORDE_MODE_WAVE_X"), (_waveCount + 1)));
                    AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);
                }

                LastCountDownSecond = second;
            }
        }
    }

    /// <summary>
    /// Drives the mode each frame until the horde ends. After the break, the live-event timer ticks
    /// only while the player object is active. If no spawner is active, the next wave starts and
    /// _waveCount increments; otherwise wave progress is checked. Before the break ends, the
    /// countdown runs.
    /// </summary>
    void Update()
    {
        if (!_hordeEnded)
        {
            if (Time.time >= _nextWaveTime)
            {
                if (_levelController.player.activeSelf)
                {
                    _liveEventTimer.updateTimer();
                }

                if (!isAnySpawnerActive())
                {
                    initializeWave(_waveCount);
                    _waveCount++;
                }
                else
                {
                    updateWaveProgress();
                }
            }
            else
            {
                updatePrepareForWaveStatus();
            }
        }
    }

    /// <summary>
    /// Copies live-event rewards onto waves by index, up to the shorter of the two lists. A chest
    /// reward is applied, with amount 1, only if its asset loads from Config/TokenCurrencyChests/;
    /// otherwise the wave keeps its earlier reward. Other types copy the type and amount and leave
    /// the chest field as it was.
    /// </summary>
    void overrideRewardsFromLiveEvent()
    {
        LiveEvent hordeEvent = GameData.Instance.getSessionLiveEvent();
        for (int i = 0; i < hordeEvent.rewards.Count && i < _hordeLevelConfig.waves.Count; i++)
        {
            if (hordeEvent.rewards[i].rewardType == RewardType.REWARD_CHEST)
            {
                TokenCurrencyChest chest = Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/" + hordeEvent.rewards[i].chestName);
                if (chest)
                {
                    _hordeLevelConfig.waves[i].reward.rewardType = RewardType.REWARD_CHEST;
                    _hordeLevelConfig.waves[i].reward.chest = chest;
                    _hordeLevelConfig.waves[i].reward.amount = 1;
                }
            }
            else
            {
                _hordeLevelConfig.waves[i].reward.rewardType = hordeEvent.rewards[i].rewardType;
                _hordeLevelConfig.waves[i].reward.amount = hordeEvent.rewards[i].amount;
            }
        }
    }

    /// <summary>
    /// Fills the progress bar with one reward per wave. Waves below the saved progress for the
    /// event level show the live event's rank-point reward for that wave instead. With 4 waves and
    /// progress 2, waves 0 and 1 show rank points and waves 2 and 3 show their own rewards. A
    /// finished event counts all waves as done.
    /// </summary>
    public void initializeRewards(RewardProgressBar rewardProgressBar)
    {
        LiveEvent hordeEvent = GameData.Instance.getSessionLiveEvent();
        if (hordeEvent != null)
        {
            overrideRewardsFromLiveEvent();
        }

        rewardProgressBar.clearRewards();

        int liveEventProgress = GameData.Instance.getLiveEventProgress(hordeEvent.eventLevel);
        if (GameData.Instance.isCurrentlyPlayedLiveEventFinished())
        {
            liveEventProgress = _hordeLevelConfig.waves.Count;
        }

        for (int i = 0; i < _hordeLevelConfig.waves.Count; i++)
        {
            if (hordeEvent != null && i < liveEventProgress)
            {
                rewardProgressBar.addReward(RewardType.REWARD_RANKPOINTS, hordeEvent.rankPointsRewards[i]);
            }
            else
            {
                rewardProgressBar.addReward(_hordeLevelConfig.waves[i].reward.rewardType, _hordeLevelConfig.waves[i].reward.amount, _hordeLevelConfig.waves[i].reward.chest);
            }
        }

        rewardProgressBar.gameObject.SetActive(true);
        // getProgress reads _rewardProgressBar rather than the parameter, so this re-applies that
        // bar's current value; when called from Start, both are the same bar.
        rewardProgressBar.setProgress(getProgress());
    }

    public float getProgress()
    {
        return _rewardProgressBar.getProgress();
    }

    /// <summary>
    /// Forces the end state: it marks every wave as started, fills the bar and runs endWave, which
    /// shows the results unless they were already shown.
    /// </summary>
    public void debugEndHorde(bool success)
    {
        _waveCount = _hordeLevelConfig.waves.Count;
        _rewardProgressBar.setProgress(1.0f);
        endWave();
    }
}
