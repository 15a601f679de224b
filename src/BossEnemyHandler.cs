/*
 * Turns an ordinary enemy into a boss while it is enabled, and undoes the changes when it dies.
 * OnEnable reads the current mission from GameData and raises the health. It swaps the death
 * effect, material and scale, adds an aura, a camera shake and a coin drop, and connects the
 * health handler to the boss health bar. At the end of that frame onDeath is registered with the
 * HealthHandler. When it fires, onDeath awards gems, writes back every saved original in the
 * fields and removes the added components.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;

public class BossEnemyHandler : MonoBehaviour
{

    private float _initialHealth;
    private HealthHandler _healthHandler;
    private Material _initialMaterial;
    private CollectibleSource _collectibleSource;
    private GameObject _bossAuraEfect;
    private PoolIds _initialDeathEffect;
    private float _initialDeathEffectScale;
    private ShakeCameraFX _shakeComponent;
    private bool _isUltraBossLevel;
    private bool _isLiveEventFight;
    private AIHandler _aiHandler;
    /// <summary>
    /// Factor applied to scale and death effect scale. It is reset to 1 in OnEnable, so the
    /// division in onDeath changes nothing when there is no AIHandler.
    /// </summary>
    private float _bossModeScaler = 1;

    private float _health = 1000;
    public bool DoNotDestroyOnDeath; //This bool does not destroy the object. There is a spawn manager that handles spawning and killing of boss prefabs

    protected virtual void OnEnable()
    {
        _aiHandler = GetComponent<AIHandler>();
        _bossModeScaler = 1;
        LevelInfo.Instance.register(this.gameObject);
        _healthHandler = GetComponent<HealthHandler>();
        // Example: if chapter 2 starts at planet 11, this is 10, and the check below is true when
        // getSessionLevel returns 9.
        int firstLevelEndMission = GameData.Instance.getCampaign().GetChapterFirstPlanetNumber(2) - 1;
        bool isEndChapterOneMission = GameData.Instance.getSessionLevel() + 1 == firstLevelEndMission;
        _isUltraBossLevel = GameData.Instance.getCampaign().IsXeldarFightMission(GameData.Instance.getSessionLevel() + 1);
        _isLiveEventFight = GameData.Instance.isLiveEventSession();

        if(isEndChapterOneMission)
        {
            // Runs before setMaxHealth below, so the floor is 5% of the prefab's own maximum, e.g.
            // 800 gives 40.
            _healthHandler.setMinHealth(_healthHandler.maxHealth * .05f);
        }

        // Read before maxHealth is overwritten; onDeath writes this value back.
        _initialHealth = _healthHandler.getInitialHealth();
        // Boss health does not use the prefab's value: it is 1000 times the difficulty multiplier,
        // truncated, e.g. 1.5 gives 1500.
        _healthHandler.setMaxHealth((int) (_health * GameData.Instance.getHealthDifficultyMultiplier()));
        _initialDeathEffect = _healthHandler.deathEffect;
        _initialDeathEffectScale = _healthHandler.deathEffectScale;
        _healthHandler.deathEffect = PoolIds.POOLED_SCALEABLE_EXPLOSION;
        _shakeComponent = gameObject.AddComponent<ShakeCameraFX>();
        _shakeComponent.shakeOnDisable = true;
        _shakeComponent.shakeAmount = 4;
        _shakeComponent.shakeTime = .67f;
        // Kept so onDeath can put the original material back after the elite material is swapped
        // in below.
        _initialMaterial = GetComponentInChildren<Renderer>().material;

        if(_aiHandler)
        {
            _bossModeScaler = _aiHandler.BossModeScaler;
            // onDeath divides by the same factor to undo this.
            transform.localScale *= _bossModeScaler;
            _healthHandler.deathEffectScale *= _bossModeScaler;
        }

        if (!_isUltraBossLevel && !_isLiveEventFight)
            GetComponentInChildren<Renderer>().material = Resources.Load("Materials/Enemieselite_2") as Material;

        _bossAuraEfect = Instantiate(Resources.Load("Effects/Particles/VFX_Boss_MagicAura_A", typeof(GameObject))) as GameObject;
        _bossAuraEfect.transform.parent = transform;
        _bossAuraEfect.transform.localPosition = new Vector3(0, 0.01f, 0);

        // On these fights the aura stays attached but emits no particles.
        if (_isUltraBossLevel || _isLiveEventFight)
        {
            var sEmission = _bossAuraEfect.GetComponent<ParticleSystem>().emission;
            sEmission.enabled = false;
        }

        // AddComponent runs the source's Awake and OnEnable at once, so it registers its own death
        // drop now. The fields set next are only read when it spawns.
        _collectibleSource = gameObject.AddComponent<CollectibleSource>();
        int coinCount = GameData.Instance.getBossCoinsAmountAtCurrentLevel();
        _collectibleSource.minSpawnCount = coinCount;
        _collectibleSource.maxSpawnCount = coinCount;
        _collectibleSource.dropChance = 1;
        _collectibleSource.currencyType = GameCurrency.COINS;

        ShootingHandler shoot = GetComponent<ShootingHandler>();
        if (shoot)
        {
            shoot.preventAttacks = true;
        }
        MovementHandler move = GetComponent<MovementHandler>();
        if (move)
        {
            // Caps speed at 4 without raising slower enemies.
            move.speed = Mathf.Min(4.0f, move.speed);
        }

        AIHandler ai = GetComponent<AIHandler>();
        // When the attached AI is a subclass, it is replaced by a plain AIHandler holding copies
        // of its public instance field values; private fields and properties are not carried over.
        if (_aiHandler && ai.GetType() != typeof(AIHandler))
        {
            AIHandler newai = gameObject.AddComponent<AIHandler>();
            // now we should copy all fields
            List<FieldInfo> fields = typeof(AIHandler).GetFields(BindingFlags.Public | BindingFlags.Instance).ToList();
            for (int i = 0; i < fields.Count; i++)
            {
                fields[i].SetValue(newai, fields[i].GetValue(ai));
            }
            Destroy(ai);
        }
        if(!_isLiveEventFight)
        {
            SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
            eb.AddParam("bossName", "Boss " + (GameData.Instance.getSessionLevel() + 1));
            eb.AddParam("missionId", GameData.Instance.getTotalMissionNo());
            SWRVE.SendEvent("mission.bossFight", eb);
            SWRVE.SendUserAttributes(false);
        }

        _healthHandler.healthbar = MissionController.Instance.BossHealthBar;
        _healthHandler.healthBarRoot = MissionController.Instance.BossHealthUI;
        StartCoroutine(addOnDeathCallback());
    }

    private IEnumerator addOnDeathCallback()
    {
        // Registration waits until the end of the frame in which the boss was enabled.
        yield return new WaitForEndOfFrame();
        _healthHandler.addOnDeathCallback(onDeath);
    }

    protected virtual void onDeath()
    {
        HealthHandler playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
        // Pins the player's minimum health to its current value once the boss is down.
        playerHealthHandler.setMinHealth(playerHealthHandler.getHealth());

        if (!_isUltraBossLevel && !_isLiveEventFight)
        {
            spawnGemsForStarsAchieved();
        }

        transform.localScale /= _bossModeScaler;

        _healthHandler.maxHealth = (int) _initialHealth;
        _healthHandler.healthBarRoot.SetActive(false);
        _healthHandler.deathEffect = _initialDeathEffect;
        _healthHandler.deathEffectScale = _initialDeathEffectScale;
        GetComponentInChildren<Renderer>().material = _initialMaterial;
        Destroy(_bossAuraEfect);
        Destroy(_collectibleSource);
        if (_shakeComponent)
        {
            Destroy(_shakeComponent);
        }
        
        if(!DoNotDestroyOnDeath) //That condition does not destroy the ultra boss prefab
        {
            // Only this component is destroyed; the GameObject itself is just deactivated.
            gameObject.SetActive(false);
            Destroy(this);
        }
    }

    private void spawnGemsForStarsAchieved()
    {
        int stars = GameData.Instance.getEarnedStars();
        // AddComponent triggers this source's OnEnable, which registers a death drop. spawnGems
        // removes that registration before the component is destroyed below.
        CollectibleSource gemSource = gameObject.AddComponent<CollectibleSource>();
        gemSource.minSpawnCount = Mathf.RoundToInt(stars);
        gemSource.maxSpawnCount = Mathf.RoundToInt(stars);
        gemSource.dropChance = 1;
        gemSource.coinSource = CoinsSources.SOURCE_MANDATORY_OBJECTIVE;
        gemSource.currencyType = GameCurrency.GEMS;
        // Gems go under the player's parent. spawnCollectible adds two more units of height, so
        // they start three units above the boss.
        gemSource.spawnCollectibles(LevelController.Instance.player.transform.parent, gameObject.transform.position + Vector3.up);
        Destroy(gemSource);
    }

    public void setAuraEffectVisiblity(bool visibility)
    {
        if (_bossAuraEfect)
        {
            // Does nothing once onDeath has destroyed the aura.
            _bossAuraEfect.SetActive(visibility);
        }
    }
}
