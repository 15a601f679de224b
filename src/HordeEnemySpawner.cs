using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HordeEnemySpawner : MonoBehaviour
{
    // If true, Elite enemy will be spawned in last wave
    [Tooltip("If true, Elite enemy will be spawned in last wave")]
    public bool spawnElite;
    public List<BossActionContainer> eliteActions;

    // Number of Waves (-1 for Infinity waves)
    [Tooltip("Number of Waves (-1 for Infinity waves)")]
    public int numberOfWaves = -1;
    // Number of enemies spawned in one wave
    [Tooltip("Number of enemies spawned in one wave")]
    public int numberOfEnemiesPerWave = 3;
    // Time interval between waves
    [Tooltip("Time interval between waves")]
    public float waveInterval = 7.0f;
    // After reaching this limit, spawner will not spawn new enemies
    [Tooltip("After reaching this limit, spawner will not spawn new enemies")]
    public int spawnedEnemiesLimit = 6;
    // Minimum distance of spawned enemy from origin
    [Tooltip("Minimum distance of spawned enemy from origin")]
    public float spawnMinDistance = 3.0f;
    // Maximum distance of spawned enemy from origin
    [Tooltip("Maximum distance of spawned enemy from origin")]
    public float spawnMaxDistance = 5.0f;
    // Definition of enemy types that can be spawned
    [Tooltip("Definition of enemy types that can be spawned")]
    public List<EnemySpawnConfig> enemiesSpawnTable;
    // Multiply health by this value
    public float healthMultiplier = 1.0f;
    // Multiply damage by this value
    public float damageMultiplier = 1.0f;
    // If defined, only this enemy will be spawned as elite
    [Tooltip("ENEMY_NONE for random elite")]
    public EnemyIds eliteEnemyId = EnemyIds.ENEMY_NONE;
    // Disable spawning collectibles (coins, gems)
    [Tooltip("Disable spawning collectibles (coins, gems)")]
    public bool disableCollectibles;
    // Capsule prefab for enemy spawn visualization
    public GameObject capsulePrefab;

    private bool _active;
    private float _nextWaveTime;
    private int   _currentWave;
    private int   _currentEnemyCount;
    // Stats
    private int   _spawnedEnemyCount;
    private int   _failedSpawnCount;
    // Prevent overlapping when calling spawnEnemies()
    private bool  _isSpawnEnemiesCoroutineRunning;
    // Terrain layer
    private int   _terrainLayer;
    // ColliderPlayerOnly layer
    private int   _colliderPlayerOnlyLayer;
    // Enemy with max collider diameter
    private float _enemyMaxColliderRadius;
    // Spawn capsule instance
    private GameObject _capsule;

    // Use this for initialization
    void Start ()
    {
        _terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        _colliderPlayerOnlyLayer = LayerMask.NameToLayer("ColliderPlayerOnly");
        initialize();
    }

    private void initializePool()
    {
        // Add pre-instantiated objects to pool based on spawn definitions
        for (int i = 0; i < enemiesSpawnTable.Count; i++)
        {
            EnemySpecs specs = EnemyConfig.getSpecs(enemiesSpawnTable[i].enemyId);
            if (!EnemyConfig.PoolExists(specs))
            {
                EnemyConfig.AddNewElementsToPool(specs);
            }
        }

        if (eliteEnemyId != EnemyIds.ENEMY_NONE)
        {
            EnemySpecs specs = EnemyConfig.getSpecs(eliteEnemyId);
            if (!EnemyConfig.PoolExists(specs))
            {
                EnemyConfig.AddNewElementsToPool(specs);
            }
        }
    }

    void initializeCapsule()
    {
        if (_capsule)
        {
            Destroy(_capsule);
        }
        if (capsulePrefab)
        {
            _capsule = Instantiate(capsulePrefab, transform) as GameObject;
            _capsule.SetActive(false);
        }
        else
        {
            _capsule = null;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // If spawner not active, return
        if (!_active)
        {
            return;
        }

        // If number of waves not reached
        if (numberOfWaves < 0 || _currentWave < numberOfWaves)
        {
            // A wave starts only when the enemies alive plus a full wave stay within
            // spawnedEnemiesLimit, so with the defaults of 3 per wave and limit 6, a third wave
            // waits for kills even after the interval has passed.
            if (!_isSpawnEnemiesCoroutineRunning && Time.time >= _nextWaveTime && _currentEnemyCount + numberOfEnemiesPerWave <= spawnedEnemiesLimit)
            {
                // The interval is counted from the start of the wave, not from when its coroutine
                // finishes.
                _nextWaveTime = Time.time + waveInterval;
                spawnWave();
                // Counts the wave as soon as it starts; spawnEnemies receives the value from
                // before this increment.
                _currentWave++;
            }
        }
    }
    private List<Vector3> getSpawns(Vector3 origin, float distance, float maxColliderRadius, int currentWave)
    {
        List<Vector3> spawns = new List<Vector3>();
        float angle = 0;
        float angleInc = 0;
        float maxRadius = 0.5f;

        // Loops until every enemy of the wave has a point; each full circle without enough hits
        // moves the ring outward, so the loop can only end through a hit or the NaN break.
        while (spawns.Count < numberOfEnemiesPerWave)
        {
            float capsuleRadius = maxColliderRadius;
            // Last wave with elite - increase radius for visualization
            if (spawnElite && spawns.Count == 0 && currentWave >= numberOfWaves - 1)
            {
                capsuleRadius *= 2.5f;
                // Keeps the ring at least one enlarged radius from the origin.
                if (capsuleRadius > distance)
                {
                    distance = capsuleRadius;
                }
            }
            // 20 units over origin
            Vector3 point = origin + Quaternion.AngleAxis(angle, Vector3.up) * (Vector3.forward * distance) + Vector3.up * 20;
            RaycastHit hit;
            if (Physics.SphereCast(point, capsuleRadius, Vector3.down, out hit))
            {
                // A hit on any other layer, such as another enemy or an obstacle, counts as
                // blocked and the angle advances by 10 degrees.
                if (hit.collider.gameObject.layer == _terrainLayer || hit.collider.gameObject.layer == _colliderPlayerOnlyLayer)
                {
                    Vector3 spawnPoint = hit.point;
                    // Flattens the spawn height to 0, which assumes ground level sits at y = 0.
                    spawnPoint.y = 0f;
                    spawns.Add(spawnPoint);
                    if (capsuleRadius > maxRadius)
                    {
                        maxRadius = capsuleRadius;
                    }
                    // Chord length formula: the step angle puts neighbouring spawn points two
                    // capsule radii apart on a circle of this distance. Example: radius 1.1,
                    // distance 3 gives acos(1 - 4.84/18) ≈ 43 degrees. It turns NaN once 2 *
                    // radius exceeds 2 * distance, so the loop stops with fewer points than
                    // requested.
                    angleInc = Mathf.Acos(1f - ((capsuleRadius + capsuleRadius) * (capsuleRadius + capsuleRadius)) / (2f * distance * distance)) * Mathf.Rad2Deg;
                    if (float.IsNaN(angleInc))
                    {
                        Debug.LogError("getSpawns(): angleInc = NaN");
                        break;
                    }
                    angle += angleInc;
                    continue;
                }
            }

            angle += 10f; // Temporary increase angle
            // After a full turn, restart at angle 0 on a wider ring, moved out by the widest
            // capsule placed so far so the new ring clears the previous one.
            if (angle >= 360f - angleInc)
            {
                // Try again
                angle = 0;
                distance += 2f * maxRadius;
                maxRadius = maxColliderRadius;
            }
            
        }
        return spawns;
    }

    // Spawn WAVE of enemies
    private IEnumerator spawnEnemies(int currentWave)
    {
        _isSpawnEnemiesCoroutineRunning = true;
        // Spawning waits one second after the wave starts; meanwhile the running flag stops Update
        // from starting another wave.
        yield return new WaitForSeconds(1);

        List<Vector3> spawns = getSpawns(transform.position, spawnMinDistance, _enemyMaxColliderRadius, currentWave);
        // Indexes spawns by i; a NaN break can leave fewer than numberOfEnemiesPerWave points, and
        // each missing point counts as a failed spawn.
        for (int i = 0; i < numberOfEnemiesPerWave; i++)
        {
            if (i >= spawns.Count)
            {
                _failedSpawnCount++;
                continue;
            }
            // Last wave - try to spawn elite in front of an army
            if (spawnElite && i == 0 && currentWave >= numberOfWaves - 1)
            {
                // A random elite is drawn from the regular spawn table.
                EnemyIds enemyId = (eliteEnemyId == EnemyIds.ENEMY_NONE) ? getRandomEnemyFromSpawnTable() : eliteEnemyId;
                spawnEnemyAt(enemyId, spawns[i], true);
            }
            else
            {
                EnemyIds enemyId = getRandomEnemyFromSpawnTable();
                spawnEnemyAt(enemyId, spawns[i]);
            }
            yield return new WaitForSeconds(0.05f);
        }
        _isSpawnEnemiesCoroutineRunning = false;
    }

    private void spawnWave()
    {
        if (_capsule)
        {
            _capsule.SetActive(true);
        }
        StartCoroutine(spawnEnemies(_currentWave));
        
    }

    private void onEnemyDeath()
    {
        _currentEnemyCount--;
    }

    private void spawnEnemyAt(EnemyIds enemyId, Vector3 spawnPosition, bool spawnElite = false)
    {
        GameObject enemy = EnemyConfig.getFromPool(enemyId);
        if (enemy == null)
        {
            // An empty pool still counts toward progress through _failedSpawnCount, so progress
            // can reach 1.
            _failedSpawnCount++;
            return;
        }

        enemy.transform.position = spawnPosition;
        // The death callback keeps _currentEnemyCount, and with it the per-wave limit check, in
        // step with enemies alive.
        enemy.GetComponent<HealthHandler>().addOnDeathCallback(onEnemyDeath);
        enemy.GetComponent<AIHandler>().spawnEffect = PoolIds.POOLED_UNNASSIGNED;

        // Multipliers
        HealthHandler healthHandler = enemy.GetComponent<HealthHandler>();
        // Scales from the initial health, not the current maximum, so reusing pooled enemies does
        // not compound the scaling.
        healthHandler.setMaxHealth((int)(healthHandler.getInitialHealth() * healthMultiplier));
        // Multiplies the existing modifier, so it compounds when a pooled enemy is reused without
        // being reset.
        enemy.GetComponent<AttackHandler>().dmgModifier *= damageMultiplier;

        if (spawnElite)
        {
            // Assign EliteEnemyHandler
            enemy.AddComponent<EliteEnemyHandler>();

            // Assign action configs
            if (eliteActions != null && eliteActions.Count > 0)
            {
                BossBehaviour bossBehaviour = enemy.AddComponent<BossBehaviour>();
                var rnd = Random.Range(0, eliteActions.Count);
                bossBehaviour.BossFightConfig = ScriptableObject.CreateInstance(typeof(BossFightConfig)) as BossFightConfig;
                bossBehaviour.BossFightConfig.ActionContainers.Add(eliteActions[rnd]);
            }
        }

        if (disableCollectibles)
        {
            var sources = enemy.GetComponents<CollectibleSource>();
            foreach (var source in sources)
            {
                source.dropChance = 0;
            }
        }

        StartCoroutine(setTarget(enemy));

        GameData.Instance.IncreaseEnemySpawnCount();
        _spawnedEnemyCount++;
        _currentEnemyCount++;
    }

    /// <summary>
    /// Sets the player as the chase target every 0.1 s for 2 s, which also covers a
    /// TargetChaseHandler that appears after spawning.
    /// </summary>
    private IEnumerator setTarget(GameObject enemy)
    {
        yield return new WaitForSeconds(0.1f);
        float expireTime = Time.time + 2.0f;
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        while (Time.time < expireTime)
        {
            TargetChaseHandler target = enemy.GetComponent<TargetChaseHandler>();
            if (target)
            {
                target.setTarget(LevelController.Instance.player);
                target.enabled = true;
            }
            yield return wait;
        }
    }

    private EnemyIds getRandomEnemyFromSpawnTable()
    {
        float u = 0.0f;
        int i = 0;

        for (i = 0; i < enemiesSpawnTable.Count; i++)
        {
            u += enemiesSpawnTable[i].weight;
        }

        // Weighted pick: with weights 1 and 3, rand falls in 0 to 4 and the first entry wins when
        // rand <= 1, so about 25% of the time.
        float rand = u * Random.value;

        u = 0.0f;
        for (i = 0; i < enemiesSpawnTable.Count; i++)
        {
            u += enemiesSpawnTable[i].weight;

            if (rand <= u)
            {
                return enemiesSpawnTable[i].enemyId;
            }
        }
        // Reached only when the table is empty or every weight is zero and Random.value is above
        // 0.
        return EnemyIds.ENEMY_NONE; // Just to compile without errors
    }

    public void initialize()
    {
        initializePool();
        initializeCapsule();
        reset();
    }

    public void reset()
    {
        // Lets the first wave start on the first active frame.
        _nextWaveTime = Time.time;
        _currentWave = 0;
        _currentEnemyCount = 0;
        _spawnedEnemyCount = 0;
        _failedSpawnCount = 0;
        _active = false;
        _isSpawnEnemiesCoroutineRunning = false;
        // Must be at least the largest enemy collider radius, or the ring spacing lets enemies
        // overlap.
        _enemyMaxColliderRadius = 1.1f; // Hardcoded value, according to largest prefab collider
    }

    public void startSpawner()
    {
        _active = true;
    }
    public void startSpawner(float delay)
    {
        StartCoroutine(startSpawnerCoroutine(delay));
    }

    public void stopSpawner()
    {
        _active = false;
    }

    public bool isActive()
    {
        return _active;
    }

    private IEnumerator startSpawnerCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        startSpawner();
    }
    // Get progress 0 - 1 based on (number of subwaves, number of enemies per wave)
    public float getSpawnerProgress()
    {
        if (numberOfWaves <= 0)
        {
            return 0f;
        }
        else
        {
            // Spawns plus failed spawns over the planned total; with infinite or zero waves it
            // always reports 0.
            return ((float)_spawnedEnemyCount + (float)_failedSpawnCount) / ((float)numberOfWaves * (float)numberOfEnemiesPerWave);
        }
    }
    // Get progress 0 - 1 based on (number of subwaves, number of enemies per wave)
    public float getKillEnemyProgress()
    {
        if (numberOfWaves <= 0)
        {
            return 0f;
        }
        else
        {
            // Enemies still alive are subtracted, so kills and failed spawns count as done.
            return ((float)_spawnedEnemyCount + (float)_failedSpawnCount - (float)_currentEnemyCount) / ((float)numberOfWaves * (float)numberOfEnemiesPerWave);
        }
    }
}
