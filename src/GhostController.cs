/*
 * Spawns, tracks and removes ghost copies of the player, grouped by a tag string. A spawn waits,
 * searches a ring around the origin for terrain, plays a warp effect, and after another second
 * clones the player object. The clone gets a level-weighted random weapon, armor tier and colour,
 * and its input component is replaced with GhostMovementHandler. Spawned ghosts live in
 * _spawnedGhostList until withdrawGhost destroys them after a short delay. The tag lookups all
 * read GhostMovementHandler.ghostTag on each listed ghost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GhostController : MonoBehaviour
{
    private static GhostController _instance;

    /// <summary>
    /// Looks up the scene instance on first use and caches it.
    /// </summary>
    public static GhostController Instance {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<GhostController>();
            return _instance;
        }
    }
    [System.Serializable]
    public class GhostWeaponConfig
    {
        public WeaponIds weaponId;
        public int levelRequired;
        public float weight;
    }
    [System.Serializable]
    public class GhostSkillConfig
    {
        public SkillIds skillId;
        public int levelRequired;
        public float weight;
    }
    [System.Serializable]
    public class GhostArmorTierConfig
    {
        public int tier;
        public int levelRequired;
        public float weight;
    }
    public List<GhostWeaponConfig> weapons;
    public List<GhostSkillConfig> skills;
    public List<GhostArmorTierConfig> armorTiers;
    public GameObject warpEffect;
    private GameObject _player;
    private List<GameObject> _spawnedGhostList = new List<GameObject>();
    private WeaponSpecs ghostWeaponSpecs;

    // Use this for initialization
    void Start()
    {
        _player = LevelController.Instance.player;
    }

    /// <summary>
    /// Samples 24 directions, every 15 degrees, at the given distance. It sphere-casts down from 20
    /// units up and keeps only hits on the TerrainPlane layer. A distance of 0 casts 24 times at
    /// the origin itself.
    /// </summary>
    private List<Vector3> getSpawns(Vector3 origin, float distance, float spawnedObjectRadius)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");

        List<Vector3> spawns = new List<Vector3>();
        for (float angle = 0; angle < 360; angle += 15)
        {
            Vector3 spawnCenter = origin + (Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward) * distance + Vector3.up * 20;
            RaycastHit hit;
            if (Physics.SphereCast(spawnCenter, spawnedObjectRadius, Vector3.down, out hit) && hit.collider.gameObject.layer == terrainLayer)
            {
                spawns.Add(hit.point);
                Debug.DrawRay(hit.point, Vector3.up * 10.0f, Color.red, 1.0f);
            }
        }
        return spawns;
    }

    /// <summary>
    /// Keeps the entries the level unlocks and builds running weight totals; weights 1, 3 give
    /// totals 1, 4. The random point selects the first total it does not exceed.
    /// </summary>
    private WeaponIds pickRandomWeapon(int ghostLevel)
    {
        List<WeaponIds> availableWeapons = new List<WeaponIds>();
        List<float> cumulativeWeights = new List<float>();
        float totalWeight = 0;

        for (int i = 0; i < weapons.Count; i++)
        {
            if (ghostLevel >= weapons[i].levelRequired)
            {
                totalWeight += weapons[i].weight;
                cumulativeWeights.Add(totalWeight);
                availableWeapons.Add(weapons[i].weaponId);
            }
        }

        float randomRangePoint = Utils.random(totalWeight);
        for (int i = 0; i < cumulativeWeights.Count; i++)
        {
            if (randomRangePoint <= cumulativeWeights[i])
            {
                return availableWeapons[i];
            }
        }

        // Reached when no entry is unlocked or the random point exceeds every total.
        return WeaponIds.WEAPON_PLAYER_DEFAULT;
    }

    /// <summary>
    /// Draws up to numberOfSkillsToPick distinct skills by weight and stops early when the unlocked
    /// skills run out.
    /// </summary>
    public List<SkillIds> pickRandomSkills(int ghostLevel, int numberOfSkillsToPick)
    {
        List<SkillIds> chosenSkills = new List<SkillIds>();
        List<SkillIds> availableSkills = new List<SkillIds>();
        List<float> cumulativeWeights = new List<float>();
        float totalWeight = 0;

        for (int i = 0; i < skills.Count; i++)
        {
            if (ghostLevel >= skills[i].levelRequired)
            {
                totalWeight += skills[i].weight;
                cumulativeWeights.Add(totalWeight);
                availableSkills.Add(skills[i].skillId);
            }
        }

        while (chosenSkills.Count < numberOfSkillsToPick && availableSkills.Count > 0)
        {
            float randomRangePoint = Utils.random(totalWeight);
            for (int i = 0; i < cumulativeWeights.Count; i++)
            {
                if (randomRangePoint <= cumulativeWeights[i])
                {
                    chosenSkills.Add(availableSkills[i]);
                    // Recovers the drawn entry's own weight from the running totals. With totals
                    // 2, 5, 10 and index 1 drawn, the weight is 3. After removal the totals become
                    // 2, 7 and the new total is 7.
                    float weight = i <= 0 ? cumulativeWeights[i] : cumulativeWeights[i] - cumulativeWeights[i - 1];
                    //remove chosen skill to not be picked again
                    availableSkills.RemoveAt(i);
                    cumulativeWeights.RemoveAt(i);
                    for (int j = i; j < availableSkills.Count; j++)
                    {
                        cumulativeWeights[j] = cumulativeWeights[j] - weight;
                    }
                    totalWeight = cumulativeWeights.Count > 0 ? cumulativeWeights[cumulativeWeights.Count - 1] : 0;
                    break;
                }
            }
        }

        return chosenSkills;
    }

    /// <summary>
    /// Same weighted draw as the weapon pick, returning tier 0 when nothing matches.
    /// </summary>
    private int pickRandomArmorTier(int ghostLevel)
    {
        List<int> availableArmorTiers = new List<int>();
        List<float> cumulativeWeights = new List<float>();
        float totalWeight = 0;

        for (int i = 0; i < armorTiers.Count; i++)
        {
            if (ghostLevel >= armorTiers[i].levelRequired)
            {
                totalWeight += armorTiers[i].weight;
                cumulativeWeights.Add(totalWeight);
                availableArmorTiers.Add(armorTiers[i].tier);
            }
        }

        float randomRangePoint = Utils.random(totalWeight);
        for (int i = 0; i < cumulativeWeights.Count; i++)
        {
            if (randomRangePoint <= cumulativeWeights[i])
            {
                return availableArmorTiers[i];
            }
        }

        return 0;
    }

    /// <summary>
    /// The player's armor tier is swapped for a random one only while the copy is built, then put
    /// back so the real player keeps its own tier.
    /// </summary>
    IEnumerator spawnGhostAtCoroutine(string ghostTag, Vector3 spawnPosition, float spawnDelay, string ghostName, int ghostLevel)
    {
        yield return new WaitForSeconds(spawnDelay);
        int savedPlayerArmorTier = GameData.Instance.playerArmourTier;
        {//override armor tier temporarily
            GameData.Instance.playerArmourTier = pickRandomArmorTier(ghostLevel);
            // Overwrites the shared field on every spawn, so getGhostActiveWeapon reports the most
            // recently spawned ghost's weapon.
            ghostWeaponSpecs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(pickRandomWeapon(ghostLevel));
            GameObject ghostObject = GameObject.Instantiate(_player);
            ghostObject.SetActive(true);
            // Removing TapToMove and adding GhostMovementHandler turns the copy into a separately
            // driven ghost.
            Destroy(ghostObject.GetComponent<TapToMove>());
            ghostObject.name = "PlayerGhost_" + ghostName;
            ghostObject.AddComponent<GhostMovementHandler>();
            ghostObject.GetComponent<GhostMovementHandler>().setPlayer(_player);
            ghostObject.GetComponent<GhostMovementHandler>().setGhostLevel(ghostLevel);
            ghostObject.GetComponent<GhostMovementHandler>().ghostTag = ghostTag;
            ghostObject.GetComponent<ShootingHandler>().targetingIndicatorPrefab = null;
            ghostObject.GetComponent<PlayerShootingHandler>().setActiveWeapon(ghostWeaponSpecs);
            ghostObject.GetComponent<PlayerController>().setPlayerName(ghostName);
            ghostObject.GetComponent<PlayerController>().setPlayerColor(Random.Range(1, 16));
            ghostObject.transform.position = spawnPosition;
            GameData.Instance.playerArmourTier = savedPlayerArmorTier;
            _spawnedGhostList.Add(ghostObject);
        }

    }

    IEnumerator spawnGhostCoroutine(string ghostTag,Vector3 spawnOrigin, float spawnRadius, float spawnDelay, string ghostName, int ghostLevel)
    {
        yield return new WaitForSeconds(spawnDelay);
        List<Vector3> spawnPositionList = getSpawns(spawnOrigin, spawnRadius, 1);
        // With a positive radius, retries every 0.05 seconds until terrain is found, which never
        // ends if none is. With radius 0, the loop is skipped and the origin is used when there
        // are no hits.
        while (spawnPositionList.Count == 0 && spawnRadius > 0.0f)
        {
            yield return new WaitForSeconds(0.05f);
            spawnPositionList = getSpawns(spawnOrigin, spawnRadius, 1);
        }

        Vector3 spawnPosition = spawnPositionList.Count > 0 ? spawnPositionList[UnityEngine.Random.Range(0, spawnPositionList.Count)] : spawnOrigin;
        GameObject warpEffectObject = GameObject.Instantiate(warpEffect);
        warpEffectObject.transform.position = spawnPosition;
        // The warp effect plays first and the ghost appears one second later at the same spot.
        StartCoroutine(spawnGhostAtCoroutine(ghostTag, spawnPosition, 1.0f, ghostName, ghostLevel));
        
    }

    /// <summary>
    /// Does nothing until Start has cached the player.
    /// </summary>
    public void spawnGhost(string ghostTag, Vector3 spawnOrigin, float spawnRadius, float spawnDelay, string ghostName = "", int ghostLevel = 1)
    {
        if (_player == null)
        {
            return;
        }
        StartCoroutine(spawnGhostCoroutine(ghostTag, spawnOrigin, spawnRadius, spawnDelay, ghostName, ghostLevel));
    }

    /// <summary>
    /// Spawns near the player with a 7 unit radius and no delay.
    /// </summary>
    public void spawnGhost(string ghostTag)
    {
        if (_player)
        {
            spawnGhost(ghostTag, _player.transform.position, 7.0f, 0.0f);
        }
    }

    /// <summary>
    /// Removes the ghost from the list before destroying it, so lookups stop returning it.
    /// </summary>
    IEnumerator destroyGhost(GameObject ghostObject, float delay)
    {
        yield return new WaitForSeconds(delay);
        _spawnedGhostList.Remove(ghostObject);
        ghostObject.SetActive(false);
        Destroy(ghostObject);
    }

    /// <summary>
    /// Clearing the tag at once hides the ghost from tag lookups during the 0.75 second delay
    /// before destruction. Without withdrawAll, only the first match is removed.
    /// </summary>
    public void withdrawGhost(string ghostTag, bool withdrawAll = false)
    {
        for (int i = 0; i < _spawnedGhostList.Count; i++)
        {
            GhostMovementHandler ghost = _spawnedGhostList[i].GetComponent<GhostMovementHandler>();
            if (ghost.ghostTag == ghostTag)
            {
                ghost.ghostTag = string.Empty;
                ghost.deactivateGhost();
                GameObject warpEffectObject = GameObject.Instantiate(warpEffect);
                warpEffectObject.transform.position = ghost.transform.position;
                StartCoroutine(destroyGhost(ghost.gameObject, 0.75f));
                if (!withdrawAll)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Kills only the first ghost with this tag that is still alive; dead matches are skipped.
    /// </summary>
    public void killGhost(string ghostTag)
    {
        for (int i = 0; i < _spawnedGhostList.Count; i++)
        {
            GhostMovementHandler ghost = _spawnedGhostList[i].GetComponent<GhostMovementHandler>();
            if (ghost.ghostTag == ghostTag)
            {
                HealthHandler health = ghost.GetComponent<HealthHandler>();
                if (!health.isDead())
                {
                    health.setHealth(0.0f);
                    break;
                }
            }
        }
    }

    public void setGoalObjective(string ghostTag, GameObject goalObjective)
    {
        for (int i = 0; i < _spawnedGhostList.Count; i++)
        {
            GhostMovementHandler ghost = _spawnedGhostList[i].GetComponent<GhostMovementHandler>();
            if (ghost.ghostTag == ghostTag)
            {
                ghost.setGoalObjective(goalObjective);
            }
        }
    }

    /// <summary>
    /// Returns the live list itself, so callers see later changes and can alter it.
    /// </summary>
    public List<GameObject> getSpawnedGhosts()
    {
        return _spawnedGhostList;
    }

    /// <summary>
    /// Builds a new list holding only the ghosts whose tag matches.
    /// </summary>
    public List<GameObject> getSpawnedGhosts(string ghostTag)
    {
        List<GameObject> results = new List<GameObject>();
        for (int i = 0; i < _spawnedGhostList.Count; i++)
        {
            GhostMovementHandler ghost = _spawnedGhostList[i].GetComponent<GhostMovementHandler>();
            if (ghost.ghostTag == ghostTag)
            {
                results.Add(_spawnedGhostList[i]);
            }
        }
        return results;
    }

    /// <summary>
    /// The counter is raised before spawning so spawnDebugGhosts can later restore the same number
    /// of debug ghosts.
    /// </summary>
    public void spawnDebugGhost()
    {
        GameData.Instance.numberOfGhosts++;
        spawnGhost("DebugGhost");
    }

    /// <summary>
    /// Keeps the counter in step with the withdrawal, setting it to zero when all are withdrawn.
    /// </summary>
    public void withdrawDebugGhost(bool withdrawAll = false)
    {
        if (withdrawAll)
        {
            GameData.Instance.numberOfGhosts = 0;
        }
        else
        {
            GameData.Instance.numberOfGhosts--;
        }
        withdrawGhost("DebugGhost", withdrawAll);
    }

    /// <summary>
    /// Spawns one debug ghost for each unit of the stored count.
    /// </summary>
    public void spawnDebugGhosts()
    {
        for (int i = 0; i < GameData.Instance.numberOfGhosts; i++)
        {
            spawnGhost("DebugGhost");
        }
    }

    public void killDebugGhost()
    {
        killGhost("DebugGhost");
    }

    public WeaponSpecs getGhostActiveWeapon()
    {
        return ghostWeaponSpecs;
    }
}
