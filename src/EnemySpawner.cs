/*
 * Spawns enemies in waves around this object or around the player, with wave sizes and timing read
 * from level-driven curves. Start builds the small and large enemy spec lists, measures the widest
 * pooled collider, and derives per-wave counts capped by the enemy limit. While active, Update
 * launches the spawnEnemies coroutine each interval; spawnEnemiesAt queues delayed spawnEnemyAt
 * coroutines that pull from the pool and call initializeEnemy. LateUpdate drops deactivated
 * enemies so the live count falls, and the spawned, failed, extra and delayed counters feed
 * getProgress. reset must run after _waveInterval is known, as Start does, so the first wave is
 * already due.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemySpawner : MonoBehaviour
{
    public float spawnDistance = 5f;
    public float spawnRadius = 1f;

    public bool spawnTierTwoSmallEnemies = true;
    public bool spawnTierTwoLargeEnemies = true;

    /// <summary>
    /// Negative means endless: Update counts waves only when this is zero or more, and getProgress
    /// reports completion only when it is positive.
    /// </summary>
    [Tooltip("-1 for Infinity waves")]
    public int numberOfWaves = -1;

    /// <summary>
    /// enemyScale reaches enemies only through SwarmEnemyHandler.setSizeGrowth in initializeEnemy,
    /// which is added only when showSkullIcon is set.
    /// </summary>
    [Tooltip("Currently scaling works only when showSkullIcon is on")]
    public float enemyScale = 1;

    /// <summary>
    /// Each curve is evaluated at the session level in Start; a curve with fewer than two keys is
    /// replaced by the matching GameData curve.
    /// </summary>
    [Tooltip("Maximum number of enemies spawned at once")]
    public AnimationCurve enemiesLimitCurve;

    [Tooltip("Number of small enemies spawned in one wave")]
    public AnimationCurve smallEnemiesPerWaveCurve;

    [Tooltip("Number of large enemies spawned in one wave")]
    public AnimationCurve largeEnemiesPerWaveCurve;

    [Tooltip("Number of small enemies spawned close to the large one")]
    public AnimationCurve smallEnemiesPerGroupCurve;

    [Tooltip("Time interval between waves")]
    public AnimationCurve waveIntervalCurve;

    public bool spawnAroundPlayer = false;

    public bool showSkullIcon = false;

    [Tooltip("Enabling, will force spawned enemies to return to objective location if they are too far away from it")]
    public bool defendArea = false;

    /// <summary>
    /// Once set, Update retries an elite spawn every frame after the last finite wave, or at once
    /// for endless spawners, and clears the flag on the first success.
    /// </summary>
    public bool spawnElite;
    public float spawnEliteDistance = 0.5f;

    /// <summary>
    /// Multiplies each spawned enemy's max health; the result is truncated to an int.
    /// </summary>
    public float healthMultiplier = 1;

    // END: Settings
    private bool _active;               // is spawning on?
    private int _enemiesLimit;
    private int _smallEnemiesPerGroup;
    private int _smallEnemiesPerWave;
    private int _largeEnemiesPerWave;
    private float _waveInterval;        // interval between waves
    private float _lastWaveStamp;
    /// <summary>
    /// Layer index looked up by name; getSpawns keeps only sphere-cast hits on this layer.
    /// </summary>
    private int _terrainLayer;          // needed to know where to stop sphere cast
    private GameObject _player;
    private List<EnemySpecs> _smallEnemiesList;
    private List<EnemySpecs> _largeEnemiesList;

    // statistics
    protected List<GameObject> _spawnedEnemies; // all enemies spawned by this spawner
    protected int _currentEnemiesCount;         // number of currently alive
    protected int _spawnedEnemiesCount;         // total number of enemies that were spawned
    protected int _failedSpawnCount;            // number of times when spawn could not occur
    private int _extraSpawnCount;               // spawned with additional logic
    /// <summary>
    /// Raised when a delayed spawn is queued and lowered when its delay ends, whether or not the
    /// pool then yields an enemy.
    /// </summary>
    private int _delayedSpawnCount;             // spawns still waiting for their delay
    private int _currentWaveNumber;             // wave number in endless spawners
    private float _nextDebugLogTime;
    /// <summary>
    /// Half the widest X or Z bound of any pooled enemy collider, never below 1; it widens sphere
    /// casts so spawn points fit the biggest enemy.
    /// </summary>
    private float _largestColliderRadius;

    public void logSpawnerSettings(int level)
    {
    }

    protected virtual void Start()
    {
        _terrainLayer = LayerMask.NameToLayer("TerrainPlane");

        if (spawnTierTwoSmallEnemies)
        {
            // The tier-two flags add scouts to the small list and elites to the large list.
            _smallEnemiesList = getSpecsOfType(new EnemyType[] { EnemyType.ENEMY_TYPE_INFANTRY, EnemyType.ENEMY_TYPE_SCOUT });
        }
        else
        {
            _smallEnemiesList = getSpecsOfType(new EnemyType[] { EnemyType.ENEMY_TYPE_INFANTRY });
        }

        if (spawnTierTwoLargeEnemies)
        {
            _largeEnemiesList = getSpecsOfType(new EnemyType[] { EnemyType.ENEMY_TYPE_TANK, EnemyType.ENEMY_TYPE_ELITE });
        }
        else
        {
            _largeEnemiesList = getSpecsOfType(new EnemyType[] { EnemyType.ENEMY_TYPE_TANK });
        }

        _largestColliderRadius = 1;

        // Walks both lists as one sequence: with 2 small and 3 large specs, i = 3 reads large[1].
        for (int i = 0; i < _smallEnemiesList.Count + _largeEnemiesList.Count; ++i)
        {
            EnemyIds id = (i >= _smallEnemiesList.Count) ? _largeEnemiesList[i - _smallEnemiesList.Count].id : _smallEnemiesList[i].id;
            GameObject enemy = EnemyConfig.getFromPool(id);

            if (enemy != null)
            {
                // Bounds are read while the object is active, then it is deactivated again, since
                // updateSpawnedEnemiesList treats inactive objects as gone.
                Collider collider = enemy.GetComponent<Collider>();
                collider.gameObject.SetActive(true);
                // E.g. bounds 3 wide on X and 2 on Z give a radius of 1.5.
                _largestColliderRadius = Mathf.Max(_largestColliderRadius, collider.bounds.size.x * 0.5f);
                _largestColliderRadius = Mathf.Max(_largestColliderRadius, collider.bounds.size.z * 0.5f);
                collider.gameObject.SetActive(false);
            }
        }

        if (enemiesLimitCurve.length < 2)
        {
            enemiesLimitCurve = GameData.Instance.enemiesLimitCurve;
        }

        if (smallEnemiesPerGroupCurve.length < 2)
        {
            smallEnemiesPerGroupCurve = GameData.Instance.smallEnemiesPerGroupCurve;
        }

        if (smallEnemiesPerWaveCurve.length < 2)
        {
            smallEnemiesPerWaveCurve = GameData.Instance.smallEnemiesPerWaveCurve;
        }

        if (largeEnemiesPerWaveCurve.length < 2)
        {
            largeEnemiesPerWaveCurve = GameData.Instance.largeEnemiesPerWaveCurve;
        }

        if (waveIntervalCurve.length < 2)
        {
            waveIntervalCurve = GameData.Instance.waveIntervalCurve;
        }

        int level = GameData.Instance.getSessionLevel();
        _enemiesLimit = (int)enemiesLimitCurve.Evaluate(level);
        _smallEnemiesPerGroup = (int)smallEnemiesPerGroupCurve.Evaluate(level);
        // With no small specs, small enemies per wave is forced to 0.
        _smallEnemiesPerWave = _smallEnemiesList.Count <= 0 ? 0 : (int)smallEnemiesPerWaveCurve.Evaluate(level);
        _largeEnemiesPerWave = (int)largeEnemiesPerWaveCurve.Evaluate(level);

        // With no large specs, the large quota is folded into the small one.
        if (_largeEnemiesList.Count == 0)
        {
            _smallEnemiesPerWave += _largeEnemiesPerWave;
            _largeEnemiesPerWave = 0;
        }

        // Caps the wave at the limit: limit 10, small 6, large 7 gives large 4; small 12, large 2
        // gives small 10, large 0.
        if (_smallEnemiesPerWave + _largeEnemiesPerWave > _enemiesLimit)
        {
            _largeEnemiesPerWave = _enemiesLimit - _smallEnemiesPerWave;

            if (_smallEnemiesPerWave > _enemiesLimit)
            {
                _smallEnemiesPerWave = _enemiesLimit;
                _largeEnemiesPerWave = 0;
            }
        }

        // The int cast truncates the interval to whole seconds.
        _waveInterval = (int)waveIntervalCurve.Evaluate(level);

        // Called last so the wave stamp is backdated by the interval just computed.
        reset();
    }

    private void Update()
    {
        // The player is looked up every frame until one is available.
        if (_player == null)
        {
            _player = LevelController.Instance.player;
        }

        if (_active)
        {
            if (numberOfWaves < 0 || _currentWaveNumber < numberOfWaves) // infinity or not all waves spawned
            {
                if (Time.time - _lastWaveStamp > _waveInterval)
                {
                    // A wave starts only if its full size fits beside the enemies still alive;
                    // otherwise the stamp is left unchanged and the check repeats every frame.
                    if (_currentEnemiesCount + _smallEnemiesPerWave + _largeEnemiesPerWave <= _enemiesLimit)
                    {
                        _lastWaveStamp = Time.time;
                        StartCoroutine(spawnEnemies(_smallEnemiesPerWave, _largeEnemiesPerWave));
                        // Waves are counted only for finite spawners, so an endless one keeps
                        // _currentWaveNumber at 0.
                        if (numberOfWaves >= 0)
                        {
                            _currentWaveNumber++;
                        }
                    }
                    else
                    {
                        if (Time.time > _nextDebugLogTime)
                        {
                            _nextDebugLogTime = Time.time + 10;
                        }
                    }
                }
            }

            // spawn elite only after all normal enemies are spawned
            if (spawnElite)
            {
                if (numberOfWaves < 0 || _currentWaveNumber >= numberOfWaves)
                {
                    if (spawnEliteEnemy(transform.position, spawnEliteDistance))
                    {
                        spawnElite = false;
                    }
                }
            }
        }
    }

    void LateUpdate()
    {
        // Pruning runs after this frame's Updates, so enemies deactivated this frame no longer
        // count toward the limit in the next one.
        updateSpawnedEnemiesList();
    }

    public void setActive(bool active)
    {
        _active = active;
    }

    public bool isActive()
    {
        return _active;
    }

    /// <summary>
    /// Drops tracking of earlier enemies and zeroes counters, but leaves _delayedSpawnCount alone
    /// because running spawn coroutines still decrement it.
    /// </summary>
    public void reset()
    {
        _currentWaveNumber = 0;
        // Backdating by one interval makes the next wave due as soon as time advances.
        _lastWaveStamp = Time.time - _waveInterval;
        _spawnedEnemies = new List<GameObject>();
        _currentEnemiesCount = 0;
        _spawnedEnemiesCount = 0;

        _failedSpawnCount = 0;
        _extraSpawnCount = 0;
    }

    public void pauseSpawner(float pauseTime)
    {
        if (pauseTime < 0)
        {
            return;
        }

        // Makes the next wave due pauseTime seconds from now: interval 8, pause 3 at time 100
        // gives stamp 95, so the wave fires once time passes 103.
        _lastWaveStamp = Time.time - _waveInterval + pauseTime;
    }

    public float getProgress()
    {
        // Finished once every wave has started, none of its spawns is still waiting and nothing
        // spawned is still alive.
        if (numberOfWaves > 0 && _currentWaveNumber >= numberOfWaves && _delayedSpawnCount == 0 && _currentEnemiesCount == 0)
            return 1;

        // Expected total: wave size times waves, minus failures, plus extras; 5 per wave, 3 waves,
        // 1 failed, 1 elite gives 15, and 9 dead gives 0.6. A negative wave count makes the
        // product negative.
        int sumSpawnCount = (_smallEnemiesPerWave + _largeEnemiesPerWave) * numberOfWaves - _failedSpawnCount + _extraSpawnCount;
        if (sumSpawnCount <= 0)
            return 0;

        // The numerator counts enemies that were spawned and are no longer active.
        return (float)(_spawnedEnemiesCount - _currentEnemiesCount) / (float)sumSpawnCount;
    }

    public bool areAllEnemiesKilled()
    {
        return getProgress() >= 1f;
    }

    private bool spawnEliteEnemy(Vector3 origin, float distance)
    {
        // Elites use only _largestColliderRadius, on a circle of spawnEliteDistance around the
        // spawner.
        List<Vector3> spawns = getSpawns(origin, distance, _largestColliderRadius);

        if (spawns.Count == 0)
        {
            return false;
        }

        // Copied into a new list so the member lists stay unchanged.
        List<EnemySpecs> allEnemies = new List<EnemySpecs>(_smallEnemiesList);
        allEnemies.AddRange(_largeEnemiesList);
        EnemySpecs specs = getRandomWeightedEnemyFromList(allEnemies); // elite could be any type of enemy

        if (specs == null)
        {
            return false;   // should not happen
        }

        GameObject elite = EnemyConfig.getFromPool(specs.id);

        if (elite == null)
        {
            return false;   // pool empty, can't spawn new
        }

        initializeEnemy(elite, spawns[Random.Range(0, spawns.Count)]);
        // Counted as extra so getProgress expects one more kill.
        _extraSpawnCount++;
        elite.AddComponent<EliteEnemyHandler>();
        return true;
    }

    private void updateSpawnedEnemiesList()
    {
        // After RemoveAt, i steps back so the element shifted into slot i is still checked.
        for (int i = 0; i < _spawnedEnemies.Count; ++i)
        {
            if (!_spawnedEnemies[i].activeSelf)
            {
                _spawnedEnemies.RemoveAt(i);
                _currentEnemiesCount--;
                i--;
            }
        }
    }

    private List<EnemySpecs> getSpecsOfType(EnemyType[] types)
    {
        // Keeps the specs of this planet and level whose type is in types.
        var enemiesOnPlanet = EnemyConfig.getEnemiesOnPlanet(GameData.Instance.getSessionPlanet(),GameData.Instance.getSessionLevel());

        List<EnemySpecs> enemies = new List<EnemySpecs>();

        for (int i = 0; i < enemiesOnPlanet.Length; ++i)
        {
            for (int j = 0; j < types.Length; ++j)
            {
                if (enemiesOnPlanet[i].type == types[j])
                {
                    enemies.Add(enemiesOnPlanet[i]);
                }
            }
        }

        return enemies;
    }

    // returns good positions where to spawn enemies
    private List<Vector3> getSpawns(Vector3 origin, float distance, float radius)
    {
        List<Vector3> spawns = new List<Vector3>();

        // circle of radius "distance"
        for (float i = 0; i < 360f; i += 10f)
        {
            // 36 probes, one every 10 degrees on a circle of radius distance, each starting 20
            // units up and sphere-cast straight down.
            Vector3 start = origin + Quaternion.AngleAxis(i, Vector3.up) * Vector3.forward * distance + Vector3.up * 20f;
            RaycastHit hit;

            if (Physics.SphereCast(start, radius, Vector3.down, out hit))
            {
                // A point is kept only if the cast's first contact is terrain, so casts that first
                // meet anything else are dropped.
                if (hit.collider.gameObject.layer == _terrainLayer)
                {
                    spawns.Add(hit.point);
                    Debug.DrawRay(hit.point, Vector3.up * 10f, Color.red, 1f);
                }
            }
        }

        return spawns;
    }

    protected EnemySpecs getRandomWeightedEnemyFromList(List<EnemySpecs> enemiesList)
    {
        // get sum of weights
        float sumWeight = 0;

        for (int i = 0; i < enemiesList.Count; ++i)
        {
            sumWeight += enemiesList[i].weight;
        }

        // Roulette pick: weights 1 and 3 sum to 4, and rnd 2.2 passes the first total of 1 and
        // stops at the second, 4. An empty list returns null.
        float rnd = sumWeight * Random.value;
        float currRnd = 0;

        for (int i = 0; i < enemiesList.Count; ++i)
        {
            currRnd += enemiesList[i].weight;

            if (rnd <= currRnd)
            {
                return enemiesList[i];
            }
        }

        // should not get hit
        return null;
    }

    protected void initializeEnemy(GameObject enemy, Vector3 spawnPosition)
    {
        // Registers the enemy in the tracking list and both counters that LateUpdate and
        // getProgress read.
        GameData.Instance.IncreaseEnemySpawnCount();

        enemy.transform.position = spawnPosition;            // spawn just above terrain
        _spawnedEnemies.Add(enemy);
        _currentEnemiesCount++;
        _spawnedEnemiesCount++;

        if (spawnAroundPlayer)
        {
            enemy.AddComponent<SpawnedEnemyHandler>();       // manage when spawn-out should occur
        }

        if (showSkullIcon)
        {
            enemy.AddComponent<SwarmEnemyHandler>();        // show skull
            enemy.GetComponent<SwarmEnemyHandler>().setSizeGrowth(enemyScale);
        }

        if (defendArea)
        {
            TargetChaseHandler chaseHandler = enemy.GetComponent<TargetChaseHandler>();

            if (chaseHandler)
            {
                chaseHandler.setDefendObject(this.gameObject);
            }
        }

        HealthHandler healthHandler = enemy.GetComponent<HealthHandler>();
        // Scales whatever max health the enemy currently has, truncated to an int.
        healthHandler.setMaxHealth((int)(healthHandler.getMaxHealth() * healthMultiplier));
    }

    // spawn enemy with delay at given location
    protected virtual IEnumerator spawnEnemyAt(EnemyIds enemyId, Vector3 spawnPosition, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Lowered right after the wait, before the pool is asked, so the pending count drops
        // whether or not the spawn succeeds.
        _delayedSpawnCount--;
        GameObject enemy = EnemyConfig.getFromPool(enemyId);

        if (enemy != null)
        {
            initializeEnemy(enemy, spawnPosition);
        }
        else
        {
            // An empty pool counts as a failed spawn, lowering getProgress's expected total.
            _failedSpawnCount++;
        }
    }

    protected virtual void spawnEnemiesAt(Vector3 origin, List<EnemySpecs> enemiesList, int enemyCount)
    {
        // circle
        for (int i = 0; i < enemyCount; ++i)
        {
            // Evenly spaced on a circle of spawnRadius: a count of 4 gives angles 0, 90, 180 and
            // 270.
            Vector3 spawnPosition = origin + Quaternion.AngleAxis(i * (360f / enemyCount), Vector3.up) * Vector3.forward * spawnRadius;
            EnemySpecs specs = getRandomWeightedEnemyFromList(enemiesList);

            if (specs != null)
            {
                // enemies are not available immediately => pool empty => spawn them with delay
                _delayedSpawnCount++;
                // Staggered by 0.25 seconds per index, so the first enemy spawns without delay.
                StartCoroutine(spawnEnemyAt(specs.id, spawnPosition, i * 0.25f));
            }
            else
            {
                _failedSpawnCount++;
            }
        }
    }

    private IEnumerator spawnEnemies(int smallEnemiesCount, int largeEnemiesCount)
    {
        Vector3 spawnPosition = gameObject.transform.position;

        if (spawnAroundPlayer)
        {
            if (_player == null)
            {
                // Ends the wave without spawning; Update has already counted it.
                yield break;
            }

            // get position of the object where we want to spawn around
            spawnPosition = _player.transform.position;
        }

        // Cast radius includes spawnRadius so a whole group circle fits at each point.
        List<Vector3> spawns = getSpawns(spawnPosition, spawnDistance, spawnRadius + _largestColliderRadius);

        // Each pass uses up one candidate point; enemies left when points run out are dropped
        // without counting as failures.
        while (spawns.Count > 0 && (smallEnemiesCount > 0 || largeEnemiesCount > 0))
        {
            int rnd = Random.Range(0, spawns.Count);
            var origin = spawns[rnd];

            if (largeEnemiesCount > 0)
            {
                // A large enemy spawns only while under the limit; otherwise every remaining large
                // enemy is dropped.
                if (_currentEnemiesCount < _enemiesLimit)
                {
                    this.spawnEnemiesAt(spawns[rnd], _largeEnemiesList, 1);
                    yield return new WaitForSeconds(0.05f);
                    largeEnemiesCount--;

                    // small enemies are placed close to the large one
                    List<Vector3> groupSpawns = getSpawns(spawns[rnd], 3f, spawnRadius + _largestColliderRadius);

                    // Small enemies move to a point within 3 units of the large one; if none fits,
                    // this point is discarded and they wait for the next point.
                    if (groupSpawns.Count > 0)
                    {
                        origin = groupSpawns[Random.Range(0, groupSpawns.Count)];
                    }
                    else
                    {
                        spawns.RemoveAt(rnd);
                        continue;
                    }
                }
                else
                {
                    // skip other large enemies - makes no sense to spawn large enemies without any surrounding
                    largeEnemiesCount = 0;
                }
            }

            if (smallEnemiesCount > 0)
            {
                // Checks that all remaining small enemies fit, not just this group; if not, all
                // remaining small enemies are dropped.
                if (_currentEnemiesCount + smallEnemiesCount <= _enemiesLimit)
                {
                    // The int overload excludes the upper bound, so the group holds 1 to
                    // _smallEnemiesPerGroup; a group setting of 0 still yields 1.
                    int enemiesInGroup = Random.Range(1, _smallEnemiesPerGroup + 1); // minimum 1 enemy
                    enemiesInGroup = Mathf.Min(enemiesInGroup, smallEnemiesCount); // some might be already spawned if large enemy was spawned

                    this.spawnEnemiesAt(origin, _smallEnemiesList, enemiesInGroup);
                    smallEnemiesCount -= enemiesInGroup;
                    yield return new WaitForSeconds(0.05f);
                }
                else
                {
                    // skip other small enemies, since we dont want to exceed the limit
                    smallEnemiesCount = 0;
                }
            }

            // The used point is removed so later groups pick from the remaining ones.
            spawns.RemoveAt(rnd);
        }
    }
}
