/*
 * Enemy spawn configuration. EnemySpecs holds per-enemy tuning plus hidden runtime fields.
 * EnemyConfig filters the specs by planet and level into one cached static list, which the other
 * queries reuse. getFromPool wraps the base pool so that every reused enemy gets back the scale
 * and box collider recorded on its first retrieval. initialize clears the pools and the cache.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EnemySpecs : IListItem<EnemyIds>
{
    [Tooltip("This value on its own doesn't tell how many enemies of this type are spawned. All the weight values of the enemies encountered are summed and enemies are spawned based on weight/summed value.")]
    public float weight;
    public PlanetIds planet;
    public int xp;
    public AnimationCurve expCurve;
    public EnemyType type;
    public int levelLock;
    public string description;
    public Sprite icon;
    public GameObject HologramIndicatorPrefab;
    public bool spawnInSpaceBase;
    public int spaceBaseLevelLock;

    [HideInInspector]
    public bool initialized;
    [HideInInspector]
    public Vector3 initialScale;
    [HideInInspector]
    public Vector3 initialColliderSize;
    [HideInInspector]
    public Vector3 initialColliderCenter;
}

public class EnemyConfig : ListConfig<EnemySpecs, EnemyIds>
{
    /// <summary>
    /// Cache key for _enemySpecsList. The list is rebuilt only when planet or planetLevel differ
    /// from these values, or when it is empty.
    /// </summary>
    static PlanetIds _cachedPlanetId;
    static int _cachedPlanetLevel;
    static List<EnemySpecs> _enemySpecsList = new List<EnemySpecs>();

    public static void initialize()
    {
        // Clears the base pools and forces the next getEnemySpecsList call to rebuild.
        ListConfig<EnemySpecs, EnemyIds>.clearPools();
        _enemySpecsList.Clear();
    }

    public static List<EnemySpecs> getEnemySpecsList(PlanetIds planet, int planetLevel = -1)
    {
        // Callers receive this shared instance, so a later call with other arguments clears and
        // refills the same list they hold.
        if (_enemySpecsList.Count > 0 && _cachedPlanetId == planet && _cachedPlanetLevel == planetLevel)
        {
            return _enemySpecsList;
        }

        _cachedPlanetId = planet;
        _cachedPlanetLevel = planetLevel;
        _enemySpecsList.Clear();

        int playerLevel = GameData.Instance.getPlayerLevel();

        foreach (EnemySpecs specs in getSpecsList())
        {
            // && binds tighter than ||. An enemy passes either by belonging to this planet and
            // being unlocked by planetLevel (a negative planetLevel skips the lock), or, on
            // PLANET_BASE, by spawnInSpaceBase with player level at least spaceBaseLevelLock.
            // Example: levelLock 3 with planetLevel 2 fails, but the same entry with planetLevel
            // -1 passes.
            if (specs.planet == planet && (planetLevel < 0 || specs.levelLock <= planetLevel) ||
                planet == PlanetIds.PLANET_BASE && specs.spawnInSpaceBase && playerLevel >= specs.spaceBaseLevelLock)
                _enemySpecsList.Add(specs);
        }

        if (planet == PlanetIds.PLANET_BASE)
        {
            // The base planet keeps at most five entries, removing indices drawn by Utils.random.
            // The result is cached, so the same selection repeats until the arguments change or
            // initialize runs.
            while (_enemySpecsList.Count > 5)
            {
                _enemySpecsList.RemoveAt(Utils.random(_enemySpecsList.Count));
            }
        }
        return _enemySpecsList;
    }

    public static GameObject getFromPool(EnemyIds id)
    {
        GameObject enemy = ListConfig<EnemySpecs, EnemyIds>.getFromPool(id);

        if (enemy != null)
        {
            EnemySpecs specs = ListConfig<EnemySpecs, EnemyIds>.getSpecs(id);
            // The first retrieved instance defines the baseline scale and collider. The flag lives
            // on the shared specs object, so it is set once per enemy type.
            if (!specs.initialized)
            {
                specs.initialized = true;
                specs.initialScale = enemy.transform.localScale;

                BoxCollider boxCol = enemy.GetComponent<BoxCollider>() as BoxCollider;
                if (boxCol)
                {
                    specs.initialColliderSize = boxCol.size;
                    specs.initialColliderCenter = boxCol.center;
                }
            }
            else
            {
                // Later retrievals reset scale and box collider to that baseline, undoing changes
                // made to the instance during earlier use.
                enemy.transform.localScale = specs.initialScale;

                BoxCollider boxCol = enemy.GetComponent<BoxCollider>() as BoxCollider;
                if (boxCol)
                {
                    boxCol.size = specs.initialColliderSize;
                    boxCol.center = specs.initialColliderCenter;
                }
            }
        }

        return enemy;
    }

    public static EnemySpecs getRandomOfType(PlanetIds planet, EnemyType type)
    {
        List<EnemySpecs> typeList = new List<EnemySpecs>();
        foreach (EnemySpecs specs in getEnemySpecsList(planet))
        {
            if (specs.type == type)
                typeList.Add(specs);
        }

        // With int arguments, Random.Range excludes the upper bound, so any index from 0 to
        // Count-1 can be picked.
        return typeList[UnityEngine.Random.Range(0, typeList.Count)] as EnemySpecs;
    }

    public static EnemySpecs[] getEnemiesOnPlanet(PlanetIds planet, int level)
    {
        return getEnemySpecsList(planet, level).ToArray();
    }

    public static EnemyIds[] getEnemyIdsOnPlanet(PlanetIds planet, int level = -1)
    {
        List<EnemyIds> ids = new List<EnemyIds>();
        foreach (EnemySpecs specs in getEnemySpecsList(planet, level))
        {
            // Collects ids in the same filtered order as the cached specs list.
            ids.Add(specs.id);
        }
        return ids.ToArray();
    }
}
