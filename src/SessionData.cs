using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What GameData knows about the level being played: its set-up (mission, planet, map, live event)
/// and the counters of the run. reset clears both when a new level is set up; clearCounts clears
/// only the counters when play starts. The failure count of the current mission, the options-panel
/// flag and the skip-animation flag outlive levels and are changed only through GameData.
/// </summary>
public class SessionData
{
    public int activeLevel;
    public bool isBossLevel;
    public PlanetIds activePlanet;
    public LevelEndState levelReturnState;
    public Mission mission;
    public BossFightConfig bossFightConfig;
    public Vector2 mapSize;
    public bool isHordeSession;
    public HordeLevelConfig hordeLevelConfig;
    public LiveEvent liveEvent;
    /// <summary>Negative: the level index seeds the level.</summary>
    public int levelSeed;
    /// <summary>Negative: the generator's own deco percentage applies.</summary>
    public float levelDecoPercentage;
    public bool isPlayingPreviousCompletedLevel;
    public List<SessionPlayerGhostData> playerGhosts = new List<SessionPlayerGhostData>();

    public float startTimestamp;
    public int attackButtonUse;
    public int skillIndex0ButtomUse;
    public int skillIndex1ButtomUse;
    public int skillIndex2ButtomUse;
    public bool withoutRobotDeath;
    public bool withoutOverheat;
    public bool withoutShootingFromGun;
    public int revives;
    public int collectedCoinCount;
    public int collectedGemCount;
    public int collectedCrystalCount;
    public int earnedStars;
    public int enemyKillCount;
    public int enemySpawnCount;
    public int enemyXpAmount;
    public int enemyCoinsAmount;
    public int mandatoryObjectivesXpAmount;
    public int mandatoryObjectivesCoinsAmount;
    public int optionalObjectivesXpAmount;
    public int optionalObjectivesCoinsAmount;
    public bool artifactCollected;
    public string goblinStatus;
    /// <summary>Lowest player health of the run as a ratio of the maximum (1 = never hurt).</summary>
    public float lowestPlayerHealthPercentage;

    public int failureCountInCurrentMission;
    public bool optionsPanelVisited;
    public bool shouldSkipAfterAnimation;

    public SessionData()
    {
        reset();
    }

    public void reset()
    {
        activeLevel = 0;
        isBossLevel = false;
        activePlanet = default(PlanetIds);
        levelReturnState = LevelEndState.STATE_FAILED;
        mission = null;
        bossFightConfig = null;
        mapSize = Vector2.zero;
        isHordeSession = false;
        hordeLevelConfig = null;
        liveEvent = null;
        levelSeed = -1;
        levelDecoPercentage = -1f;
        isPlayingPreviousCompletedLevel = false;
        playerGhosts.Clear();
        startTimestamp = 0f;
        clearCounts();
    }

    public void clearCounts()
    {
        attackButtonUse = 0;
        skillIndex0ButtomUse = 0;
        skillIndex1ButtomUse = 0;
        skillIndex2ButtomUse = 0;
        withoutRobotDeath = true;
        withoutOverheat = true;
        withoutShootingFromGun = true;
        revives = 0;
        collectedCoinCount = 0;
        collectedGemCount = 0;
        collectedCrystalCount = 0;
        earnedStars = 0;
        enemyKillCount = 0;
        enemySpawnCount = 0;
        enemyXpAmount = 0;
        enemyCoinsAmount = 0;
        mandatoryObjectivesXpAmount = 0;
        mandatoryObjectivesCoinsAmount = 0;
        optionalObjectivesXpAmount = 0;
        optionalObjectivesCoinsAmount = 0;
        artifactCollected = false;
        goblinStatus = "empty";
        lowestPlayerHealthPercentage = 1f;
    }
}
