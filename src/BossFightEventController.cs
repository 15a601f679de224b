/*
 * Runs a boss-fight live event. Start gathers scene references, turns off the level's
 * EnemySpawner, fills the reward bar from the session live event and spawns the boss near the
 * player. Each Update before the fight ends advances the live-event timer and turns the boss's
 * lost health into a 0–1 progress, which it feeds to both the objective handler and the reward
 * bar. When progress reaches 1 it ends the fight once: the player becomes invulnerable and
 * disabled, and the delayed results screen starts. After that, every frame zeroes the health of
 * hostile AI objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossFightEventController : MonoBehaviour
{
    // Objective info.
    private BossFightEventObjectiveHandler _objectiveHandler;

    // Boss Fight configuration.
    private LevelController _levelController;

    // Result screen.
    private RewardProgressBar _rewardProgressBar;

    // Timer.
    private LiveEventTimer _liveEventTimer;
    private HealthHandler _playerHealthHandler;

    // Boss.
    private GameObject _boss;
    /// <summary>
    /// Source of the progress value; its death callback sets _bossDefeated.
    /// </summary>
    private HealthHandler _bossHealthHandler;

    /// <summary>
    /// Latches to true the first frame progress reaches 1, so bossFightEnded runs only once.
    /// </summary>
    private bool _bossFightEnded;    
    /// <summary>
    /// Set by the boss death callback; forces progress to 1 even when the health percentage alone
    /// would not reach it.
    /// </summary>
    private bool _bossDefeated;

    private static BossFightEventController _instance = null;
    /// <summary>
    /// Lazily finds the first controller in the scene if none has registered yet; returns null when
    /// the scene has none.
    /// </summary>
    public static BossFightEventController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<BossFightEventController>();
            }
               
            return _instance;
        }
    }

    void Awake()
    {
        // The first instance registers itself. Any later one destroys only this component, not its
        // GameObject.
        if (!_instance)
        {
            _instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }        
    }

    void Start()
    {       
        // Get references.
        _levelController = LevelController.Instance;   
        _objectiveHandler = FindObjectOfType<BossFightEventObjectiveHandler>();
        _liveEventTimer = FindObjectOfType<LiveEventTimer>();
        // Needs LevelController.Instance and its player to be set before this Start runs.
        _playerHealthHandler = _levelController.player.GetComponent<HealthHandler>();

        // Disable enemy spawns.
        _levelController.GetComponent<EnemySpawner>().enabled = false;

        // Must be assigned before initializeRewards and spawnBoss, which writes the boss name into
        // a child of this bar.
        _rewardProgressBar = FindObjectOfType<BossFightEventRewardProgressBar>();

        initializeRewards(_rewardProgressBar);
        spawnBoss();

        _bossFightEnded = false;
        MissionController.Instance.ObjectivesTracker.SetActive(false);
    }

    /// <summary>
    /// Samples 36 directions in 10° steps around the player. For each it sphere-casts (radius 3)
    /// straight down from a point 20 units out and 20 up, and returns the first hit on the
    /// "TerrainPlane" layer. If no direction hits terrain, the boss spawns on the player.
    /// </summary>
    private Vector3 findBossSpawnPosition()
    {
        int terrainLayerIndex = LayerMask.NameToLayer("TerrainPlane");
        Vector3 raycastUp = Vector3.up;
        Vector3 raydown = Vector3.down;

        Vector3 spawnerPos = Vector3.zero;
        Vector3 playerPos = _levelController.player.transform.position;

        for (float angle = 0.0f; angle < 360.0f; angle += 10.0f)
        {
            // For angle 0 the origin is player + (0, 20, 20), since forward is +z; at 90 it is
            // player + (20, 20, 0).
            var raycastOrigin = playerPos + Quaternion.AngleAxis(angle, raycastUp) * Vector3.forward * 20.0f + raycastUp * 20.0f;

            RaycastHit hit;
            if (Physics.SphereCast(raycastOrigin, 3.0f, raydown, out hit) && hit.collider.gameObject.layer == terrainLayerIndex)
            {
                return hit.point;
            }
        }

        // Failed to find a location.
        return playerPos;
    }
    private void spawnBoss()
    {        
        LiveEvent liveEvent = GameData.Instance.getSessionLiveEvent();

        // Spawn boss
        _boss = Instantiate(Resources.Load(liveEvent.levelConfig.bossPrefabPath) as GameObject, _levelController.gameObject.transform);
        // The boss is flagged so that its object is kept after death.
        _boss.AddComponent<BossEnemyHandler>();
        _boss.GetComponent<BossEnemyHandler>().DoNotDestroyOnDeath = true;
        _boss.transform.position = findBossSpawnPosition();

        // Load boss config.
        var bossBehaviour = _boss.AddComponent<BossBehaviour>();
        bossBehaviour.BossFightConfig = (BossFightConfig)Resources.Load(liveEvent.levelConfig.bossConfigPath);

        _bossHealthHandler = _boss.GetComponent<HealthHandler>();
        _bossHealthHandler.healthBase = liveEvent.levelConfig.bossBaseHealth;
        // healthBase keeps the unscaled value, while max health is scaled and truncated to int,
        // e.g. 333 × 1.5 = 499.5 → 499.
        _bossHealthHandler.setMaxHealth((int)(liveEvent.levelConfig.bossBaseHealth * liveEvent.difficultyHealthMultiplier));
        _bossHealthHandler.addOnDeathCallback(() => { _bossDefeated = true; });

        // Assign boss name.
        var bossNameObject = Utils.findGameObjectRecursively(_rewardProgressBar.transform, "BossNameText");
        if (bossNameObject != null)
        {
            // The key is one-based, so event level 0 reads "BOSSFIGHT_NAME_1".
            bossNameObject.GetComponent<UnityEngine.UI.Text>().text = Localizer.text("BOSSFIGHT_NAME_" + (liveEvent.eventLevel + 1));
        }
    }

    private void killAllMinions()
    {
        // The huge radius around the origin covers the whole level. Only objects with an AI
        // handler, a health handler and hostile type are killed.
        List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(Vector3.zero, 99999f);
        for (int i = 0; i < objects.Count; ++i)
        {
            if(objects[i].aiHandler)
            {
                if(objects[i].healthHandler)
                {
                    if(objects[i].healthHandler.type == HealthType.TYPE_HOSTILE)
                    {
                        objects[i].healthHandler.setHealth(0);
                    }
                }
            }
        }
        return;
    }

    /// <summary>
    /// Passes true and a 3.5-second delay to the results coroutine, which runs on this component.
    /// </summary>
    private void bossFightEnded()
    {
        _levelController.player.GetComponent<HealthHandler>().setGodMode(true);
        _levelController.player.GetComponent<PlayerController>().disablePlayer();
        StartCoroutine(_levelController.liveEventResultsScreen.showDelayedResults(true, 3.5f));
        return;
    }

    void Update()
    {
        if(!_bossFightEnded)
        {
            // The timer only advances while the player GameObject is active.
            if (_levelController.player.activeSelf)
            {
                _liveEventTimer.updateTimer();
            }

            // Progress is health lost, e.g. 25% health left → 0.75.
            float bossHealth = 1.0f - _bossHealthHandler.getHealthPercentage();
            if(_bossDefeated == true)
            {
                bossHealth = 1.0f;
            }

            _objectiveHandler.SetProgress(bossHealth);
            _rewardProgressBar.setProgress(bossHealth);

            if (bossHealth >= 1.0f)
            {
                _bossFightEnded = true;
                bossFightEnded();
            }
        }
        else
        {
            // Runs every frame after the end, so hostiles that appear later are also killed.
            killAllMinions();
        }
    }

    /// <summary>
    /// Rebuilds the bar from scratch. Saved progress counts the rewards already reached; a finished
    /// event counts them all. Reached slots show rank points from rankPointsRewards, and the rest
    /// show their configured reward, with a chest asset loaded only for chest rewards. E.g.
    /// progress 2 of 5: slots 0–1 show rank points, slots 2–4 show their rewards.
    /// </summary>
    public void initializeRewards(RewardProgressBar rewardProgressBar)
    {
        LiveEvent liveEvent = GameData.Instance.getSessionLiveEvent();

        rewardProgressBar.clearRewards();

        int progress = GameData.Instance.getLiveEventProgress(liveEvent.eventLevel);

        if (GameData.Instance.isCurrentlyPlayedLiveEventFinished())
        {
            // Make the progress bar green.
            progress = liveEvent.rewards.Count;
        }

        for (int i = 0; i < liveEvent.rewards.Count; ++i)
        {
            // Rewards already reached give rank points.
            if (i < progress)
            {
                rewardProgressBar.addReward(RewardType.REWARD_RANKPOINTS, liveEvent.rankPointsRewards[i]);
            }
            else
            {
                TokenCurrencyChest chest = null;

                if (liveEvent.rewards[i].rewardType == RewardType.REWARD_CHEST)
                {
                    chest = Resources.Load<TokenCurrencyChest>("Config/TokenCurrencyChests/" + liveEvent.rewards[i].chestName);
                }

                rewardProgressBar.addReward(liveEvent.rewards[i].rewardType, liveEvent.rewards[i].amount, chest);
            }
        }

        // Show progress bar.
        rewardProgressBar.gameObject.SetActive(true);
        // Re-applies the bar's own stored progress so the new reward slots take on the current
        // state.
        rewardProgressBar.setProgress(getProgress());
    }

    public float getProgress()
    {
        return _rewardProgressBar.getProgress();
    }


    public void debugEndEvent(bool success)
    {
        // Only zeroes boss health and ignores success; ending is left to Update's progress check.
        _bossHealthHandler.setHealth(0.0f);
    }
}
