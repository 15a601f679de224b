/*
 * Holds a horde level's layout as a Unity asset: spawner and turret positions, map size, level
 * pieces and an ordered list of wave settings. Nested serializable classes group the data for each
 * spawner, reward, elite and wave so they can be edited inline in the inspector. No behaviour
 * lives here; other code reads the fields.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Adds an entry under Config/HordeLevelConfig in the editor's Create menu, naming new assets
/// HordeLevel by default.
/// </summary>
[CreateAssetMenu(fileName = "HordeLevel", menuName = "Config/HordeLevelConfig")]
public class HordeLevelConfig : ScriptableObject
{
    [System.Serializable]
    public class HordeSpawnerConfig
    {
        public Vector2 spawnerPosition;
        public GameObject capsulePrefab;
    }

    [System.Serializable]
    public class HordeReward
    {
        public RewardType rewardType;
        public TokenCurrencyChest chest;
        public int amount;
    }

    [System.Serializable]
    public class HordeElite
    {
        public EnemyIds eliteEnemyId;
        public List<BossActionContainer> eliteActions;
    }

    [System.Serializable]
    public class HordeWaveConfig
    {
        public float waveBreakTime;
        public int numberOfSubwaves;
        public int numberOfEnemiesPerSubwave;
        public int enemiesLimitPerSpawner;
        public float subwaveInterval;
        public List<EnemySpawnConfig> enemySpawnConfig;
        public List<HordeElite> elites;
        public HordeReward reward;
        /// <summary>
        /// Defaults of 1 leave health and damage unscaled unless a wave sets them.
        /// </summary>
        public float healthMultiplier = 1f;
        public float damageMultiplier = 1f;

        public HordeWaveConfig()
        {
            enemySpawnConfig = new List<EnemySpawnConfig>();
        }
    }

    public int levelSeed = 1;
    public List<HordeSpawnerConfig> spawners;
    public List<Vector2> turretsPosition;
    public List<HordeWaveConfig> waves;
    public PlanetIds planetTypeId;
    public Vector2 mapSize;
    public List<CustomLevelPiece> levelPieces;
    public float decoPercentage = 0.5f;

    /// <summary>
    /// Each list starts empty instead of null, so code can read or add to a new asset's lists
    /// straight away.
    /// </summary>
    public HordeLevelConfig() {
        spawners = new List<HordeSpawnerConfig>();
        turretsPosition = new List<Vector2>();
        waves = new List<HordeWaveConfig>();
        levelPieces = new List<CustomLevelPiece>();
    }
}
