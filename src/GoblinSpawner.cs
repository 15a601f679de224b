/*
 * Spawns at most one goblin per mission. Start creates the goblin from the prefab, measures its
 * collider, and then calls TryToSpawnGoblin with a random delay. That method checks the game state
 * and a probability roll, then starts the spawn coroutine. The coroutine waits for the delay,
 * places the goblin on terrain around the player (or around the spawner as a fallback), activates
 * it, and applies the health and exp settings. The goblinWasAlreadySpawnedOnMission flag blocks
 * any further spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoblinSpawner : MonoBehaviour
{
    [Header("Spawn")]
    public bool canBeSpawnOnBossFight = true;
    public float minSpawnDistance = 5f;
    public float maxSpawnDistance = 5f;
    public float minSpawnDelay = 3f;
    public float maxSpawnDelay = 5f;
    private float spawnRadius = 1f;
    [Range(0, 1)]
    public float spawnPercent = 1f;

    [Header("Goblin attributes")]
    public float healthMultiplier = 1f;
    public int exp = 5;

    private GameObject _player;
    /// <summary>
    /// Fetched lazily from LevelController and cached once found, so it stays null until the level
    /// has a player.
    /// </summary>
    private GameObject _Player
    {
        get
        {
            if (_player == null)
            {
                _player = LevelController.Instance.player;
            }
            return _player;
        }
    }

    private GameObject _goblin;
    private float _largestColliderRadius;

    private int _terrainLayer;

    private bool spawnAroundPlayer = true;
    private bool goblinWasAlreadySpawnedOnMission = false;

    public GameObject goblinPrefab;

    private static GoblinSpawner _instance = null;
    /// <summary>
    /// Lazily cached scene lookup; it stays null if no GoblinSpawner is in the scene.
    /// </summary>
    public static GoblinSpawner Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<GoblinSpawner>();
            }
            return _instance;
        }
    }

    void Start()
    {
        _terrainLayer = LayerMask.NameToLayer("TerrainPlane");

        _goblin = GameObject.Instantiate(goblinPrefab);
        getColliderRadius();

        // Min/Max let the two delay fields be entered in either order.
        float delay = UnityEngine.Random.Range(Mathf.Min(minSpawnDelay, maxSpawnDelay), Mathf.Max(minSpawnDelay, maxSpawnDelay));

        TryToSpawnGoblin(delay);
    }

    /// <summary>
    /// Takes the larger of the X and Z bounds sizes, so getSpawns can widen its sphere cast by the
    /// goblin's footprint. The object is briefly activated around the read and left inactive until
    /// initializeGoblin shows it.
    /// </summary>
    private void getColliderRadius()
    {
        Collider c = _goblin.GetComponent<Collider>();
        c.gameObject.SetActive(true);
        _largestColliderRadius = Mathf.Max(_largestColliderRadius, c.bounds.size.x);
        _largestColliderRadius = Mathf.Max(_largestColliderRadius, c.bounds.size.z);
        c.gameObject.SetActive(false);
    }

    protected IEnumerator spawn(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (_goblin != null)
        {
            initializeGoblin(_goblin);
        }
    }

    protected void initializeGoblin(GameObject goblin)
    {
        setSpawnPosition(goblin);

        goblin.gameObject.SetActive(true);

        goblinWasAlreadySpawnedOnMission = true;

        HealthHandler h = goblin.GetComponent<HealthHandler>();
        // The int cast truncates, e.g. 33 × 1.5 = 49.5 becomes 49.
        h.setMaxHealth((int)(h.getMaxHealth() * healthMultiplier));

        GoblinAI ai = goblin.GetComponent<GoblinAI>();
        ai.SetExp(exp);

        GameData.Instance.setGoblinStatus("notKilled");
    }

    /// <summary>
    /// If no terrain point is found around the player, spawnAroundPlayer is cleared for good and
    /// the search runs once more around this spawner. The recursion ends because the flag is now
    /// false. If that search also fails, the goblin keeps its current position.
    /// </summary>
    private void setSpawnPosition(GameObject enemy)
    {
        Vector3 origin = this.gameObject.transform.position;
        if (spawnAroundPlayer && _Player != null)
        {
            origin = _Player.transform.position;
        }

        float distance = UnityEngine.Random.Range(Mathf.Min(minSpawnDistance, maxSpawnDistance), Mathf.Max(minSpawnDistance, maxSpawnDistance));

        List<Vector3> possibleSpawns = getSpawns(origin, distance, (spawnRadius + (_largestColliderRadius)));

        if (possibleSpawns.Count == 0)
        {
            if (spawnAroundPlayer)
            {
                spawnAroundPlayer = false;
                setSpawnPosition(enemy);
            }
            return;
        }

        int i = UnityEngine.Random.Range(0, possibleSpawns.Count);
        Vector3 spawnPosition = possibleSpawns[i];
        enemy.transform.position = spawnPosition;
    }

    private List<Vector3> getSpawns(Vector3 origin, float distance, float radius)
    {
        List<Vector3> spawns = new List<Vector3>();
        // Samples 36 directions, 10° apart, on a circle of the given distance. Each cast starts 20
        // units up and drops straight down with no length limit. A point is kept only if the first
        // thing hit is on the TerrainPlane layer.
        for (float angle = 0f; angle < 360f; angle += 10f)
        {
            Vector3 tempPos = origin + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * distance + Vector3.up * 20f;
            RaycastHit hit;
            if (Physics.SphereCast(tempPos, radius, Vector3.down, out hit))
            {
                if (hit.collider.gameObject.layer == _terrainLayer)
                {
                    spawns.Add(hit.point);
                    Debug.DrawRay(hit.point, Vector3.up * 10f, Color.red, 1f);
                }
            }
        }
        return spawns;
    }

    public void TryToSpawnGoblin(float delay = 3f)
    {
        // Live event sessions never get a goblin.
        if (GameData.Instance.isLiveEventSession())
            return;

        float point = UnityEngine.Random.value;
        bool isBoss = GameData.Instance.isBossLevel();
        if (point <= spawnPercent && !goblinWasAlreadySpawnedOnMission && GameData.Instance.isTutorialCompleted())
        {
            // Boss levels need canBeSpawnOnBossFight; every other level passes.
            if ((isBoss && canBeSpawnOnBossFight) || !(isBoss))
            {
                StartCoroutine(spawn(delay));
            }
        }
    }
}
