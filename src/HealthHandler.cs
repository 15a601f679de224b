/*
 * Tracks a character's hit points and turns each incoming hit into health loss, visual feedback,
 * status effects and, at zero, death handling. Awake computes maxHealth from healthBase and the
 * session's difficulty, skill and multiplayer multipliers, then reset fills health. Start marks
 * the component live, which isDead needs before it can report death. getHit is the single damage
 * path: it flashes the hit color, scales and clamps damage, may stagger or stun through
 * StatusEffectHandler, and on a fatal hit runs death callbacks, sounds, trophy progress and player
 * lifeleech. Update and LateUpdate then ease the health bar, the tint and the hit-bone rotation
 * back toward rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthHandler : MonoBehaviour, IResetable
{
    /// <summary>
    /// Read only in getInitialHealth; when false, a multiplayer session leaves the multiplayer
    /// factor at 1.
    /// </summary>
    public bool healthScalesInMultiplayer = true;
    /// <summary>
    /// Checked on a fatal hit, and the bar is hidden only when healthBarRoot is also assigned.
    /// </summary>
    public bool hideHealthBarOnDeath = true;
    /// <summary>
    /// Passed to ScaleableEffect on the spawned death effect; at the default of 1 the component
    /// lookup is skipped.
    /// </summary>
    public float deathEffectScale = 1;
    /// <summary>
    /// Played on death only when the object has a BossEnemyHandler; a boss with this left at NONE
    /// plays no death sound, since SmallDeathSound is checked only for non-bosses.
    /// </summary>
    public SoundIds DeathSound = SoundIds.SOUND_NONE;
    [Tooltip("Will be Used if DeathSound is not used because it's not a boss... and the small version is spawned")]
    public SoundIds SmallDeathSound = SoundIds.SOUND_NONE;

    public HealthType type;
    public float healthBase;
    /// <summary>
    /// Sum of non-heal damage since getHit or reset last cleared it.
    /// </summary>
    private float _damageCounter;
    /// <summary>
    /// Time the damage counter was last cleared; getHit clears it at most once per 0.2 s.
    /// </summary>
    private float _lastShownCounterStamp;

    public bool healthScalesWithDifficulty;
    [Tooltip("This value will be calculated from minDifficultyHealth and maxDifficulty health based on current planet level.")]
    [HideInInspector]
    public int maxHealth;
    [Tooltip("Must be assigned if displayDamageText or hideBarAtFullHealth is true.")]
    public GameObject healthBarRoot;
    [Tooltip("Drag the filled image assigned as the health bar here.")]
    public Image healthbar;
    /// <summary>
    /// Displayed fill that Update eases toward health / maxHealth; it starts at 0 and reset does
    /// not touch it, since reset writes healthbar.fillAmount directly.
    /// </summary>
    private float _healthFillAmount;
    [Tooltip("If this sound is set, it will be played instead of the default bullet hit sound. !!Setting this to NONE will still play a sound!!")]
    public SoundIds bulletHitSound;

    [Tooltip("healthBarRoot must be assigned for this to work.")]
    public bool displayDamageText;
    [Tooltip("healthBarRoot must be assigned for this to work.")]
    public bool hideBarAtFullHealth;
    [Tooltip("If enabled, HealthHandler will set this object inactive and display deathEffect. If disabled, set this object inactive manually after isDead() returns true.")]
    public bool useGenericDeath;
    public PoolIds deathEffect;

    public AttackedCallback attackedCallback;
    [Tooltip("Optional. This transform will be randomly rotated when character is hit.")]
    public Transform hitAnimationBone;
    public float hitRotationAmount;
    public Vector3 hitRotationAxis;

    /// <summary>
    /// Fetched in Awake from the same object and may be null, in which case getHit applies no
    /// stagger or stun.
    /// </summary>
    StatusEffectHandler _effectHandler;
    /// <summary>
    /// Created on the first add; onDeath runs it and then drops it, so each callback fires once per
    /// death and must be added again for a later life.
    /// </summary>
    List<SimpleCallback> _onDeathCallbacks;

    /// <summary>
    /// Called with the final scaled damage only on hits that leave the object alive; kill clears
    /// it.
    /// </summary>
    public Action<float> _onHitAction;

    /// <summary>
    /// Multiplies every hit's damage after god mode has zeroed it; reset puts it back to 1.
    /// </summary>
    public float StunModeHitDamageMultiplier { get => InStunModeHitDamageMultiplier; set => InStunModeHitDamageMultiplier = value; }
    private float InStunModeHitDamageMultiplier = 1;

    protected virtual void Awake()
    {
        // Computed before reset so that reset fills _health with the scaled maximum.
        maxHealth = getInitialHealth();
        // _renderer and _materialBlock are still null at this point, so reset skips its color
        // restore and the lines below set up the tint instead.
        reset();
        _effectHandler = GetComponent<StatusEffectHandler>();
        _renderer = GetComponentInChildren<Renderer>();
        // Cached shader property id that reset and Update use for the hit tint.
        _colorId = Shader.PropertyToID("_HitColor");
        _color = Color.white;
        _materialBlock = new MaterialPropertyBlock();
    }

    protected virtual void Start()
    {
        // Until this is set, isDead reports false, so an object at 0 health before its first frame
        // is not treated as dead.
        _hasStarted = true;

        if (LevelInfo.Instance != null)
        {
            // Paired with the removal in OnDestroy.
            LevelInfo.Instance.register(gameObject);
        }
    }

    public void addOnDeathCallback(SimpleCallback callback)
    {
        if (_onDeathCallbacks == null)
        {
            _onDeathCallbacks = new List<SimpleCallback>();
        }

        // Duplicates are ignored, so adding the same callback twice still invokes it once.
        if (_onDeathCallbacks.Contains(callback))
        {
            return;
        }

        _onDeathCallbacks.Add(callback);
    }

    public void removeOnDeathCallback(SimpleCallback callback)
    {
        if (_onDeathCallbacks == null) return;
        if (!_onDeathCallbacks.Contains(callback)) return;
        _onDeathCallbacks.Remove(callback);
    }

    public void increaseMaxHealth(float modifier)
    {
        // The product is truncated to int and health is refilled to the new maximum; for example
        // 150 with a modifier of 1.25 gives 187.5, stored as 187.
        maxHealth = (int)(maxHealth * modifier);
        _health = maxHealth;
    }

    public void setMaxHealth(int health)
    {
        maxHealth = health;
        // Like increaseMaxHealth, changing the maximum also fully heals.
        _health = maxHealth;
    }


    /// <summary>
    /// Multiplies healthBase by three factors that each default to 1 and rounds to the nearest int.
    /// Example: healthBase 100, difficulty 1.5, no skill and a multiplayer factor of 2 give 300.
    /// </summary>
    public int getInitialHealth()
    {
        float difficultyMultiplier = 1;

        if (healthScalesWithDifficulty)
        {
            // Live events use their own health multiplier instead of the normal difficulty one.
            if (GameData.Instance.isLiveEventSession())
            {
                difficultyMultiplier = GameData.Instance.getSessionLiveEvent().difficultyHealthMultiplier;
            }
            else
            {
                difficultyMultiplier = GameData.Instance.getHealthDifficultyMultiplier();
            }
        }

        float skillHelathMultiplier = 1;

        if (healthIncreaseSkill)
        {
            // Dividing by healthBase cancels the base in the final product, so the result becomes
            // the skill value times the other factors; a skill value of 120 on a base of 100 gives
            // a factor of 1.2.
            skillHelathMultiplier = GameData.Instance.getSkillValue(healthIncreaseSkill.Id, 0, GameData.Instance.getSkills().ArmourIncreaseUpgrade) / healthBase;
        }

        float multiplayerMultiplier = 1;

        if (healthScalesInMultiplayer && GameData.Instance.isMultiplayerSession())
        {
            // Read through SWRVE from the DifficultyBalance resource, with GameData's
            // multiplayerEnemyHealthScale passed as the third argument.
            multiplayerMultiplier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "MultiplayerHealthMultiplier", GameData.Instance.multiplayerEnemyHealthScale);
        }


        return Mathf.RoundToInt(healthBase * difficultyMultiplier * skillHelathMultiplier * multiplayerMultiplier);
    }

    public bool playBulletHitSound()
    {
        // Returns false and plays nothing when bulletHitSound is NONE.
        if (bulletHitSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(bulletHitSound);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restores a full, unhurt state for reuse: full health, a full bar, the bar hidden if
    /// configured, cleared damage totals, a white tint and a stun multiplier of 1. Death callbacks,
    /// _minHealth, god mode and the displayed fill value are left as they are.
    /// </summary>
    public virtual void reset()
    {

        _health = maxHealth;

        if (healthbar)
        {
            healthbar.fillAmount = 1;
        }

        if (hideBarAtFullHealth && healthBarRoot)
        {
            healthBarRoot.SetActive(false);
        }

        _damageCounter = 0;

        _totalDamageFromGear = 0;
        _totalDamage = 0;

        if (_renderer != null && _materialBlock != null)
        {
            _color = Color.white;
            _materialBlock.SetColor(_colorId, _color);
            _renderer.SetPropertyBlock(_materialBlock);
        }
        InStunModeHitDamageMultiplier = 1;
    }


    public void setHealth(float health)
    {
        // Writes health directly, with no clamping to the maximum or to _minHealth and no death
        // handling.
        _health = health;
    }

    public float getHealth()
    {
        return _health;
    }

    public int getMaxHealth()
    {
        return maxHealth;
    }

    public float getHealthPercentage()
    {
        // Returns 0 rather than dividing when the maximum is 0.
        return getMaxHealth() > 0 ? getHealth() / getMaxHealth() : 0f;
    }


    /// <summary>
    /// Rewritten by every getHit on a living object: true only when the attacker is the player and
    /// the damage is not from gear.
    /// </summary>
    public bool isLastDamageFromPlayer;

    /// <summary>
    /// Floor that getHit clamps health to. At its default of 0 it has no effect; a positive value
    /// keeps getHit from ever reaching the death branch.
    /// </summary>
    float _minHealth;

    public void setMinHealth(float minHealth)
    {
        this._minHealth = minHealth;
    }

    /// <summary>
    /// Running totals of positive damage taken, cleared by reset.
    /// </summary>
    float _totalDamageFromGear;

    public float getTotalDamageFromGear()
    {
        return _totalDamageFromGear;
    }

    float _totalDamage;

    public float getTotalDamage()
    {
        return _totalDamage;
    }

    /// <summary>
    /// Hits on a dead object are dropped. The flash is decided before god mode zeroes the damage,
    /// so a god-mode hit still flashes. The stun multiplier is applied afterwards, so it cannot
    /// undo god mode. Because health is reduced by the damage and then capped at the maximum,
    /// negative damage raises health.
    /// </summary>
    public virtual void getHit(Vector3 force, float damage, DamageType type, GameObject attacker = null, bool isDamageFromGear = false, string sourceId = "")
    {
        if (isDead())
        {
            return;
        }

        isLastDamageFromPlayer = (attacker == LevelController.Instance.player) && !isDamageFromGear;

        // The flash and the hit rotation restart at most once per 0.25 s, and never for poison or
        // for zero damage.
        if ((damage > 0) && (Time.time - _hitEffectTimestamp) > 0.25f && type != DamageType.TYPE_POISON)
        {
            _color = hitColor;
            _hitRotation = hitRotationAmount;
            _hitEffectTimestamp = Time.time;
        }

        if (_godMode)
        {
            damage = 0;
        }

        damage *= InStunModeHitDamageMultiplier;

        // Called for every hit on a living object, including zero-damage and god-mode hits.
        if (attackedCallback != null)
        {
            attackedCallback(attacker);
        }

        if (type != DamageType.TYPE_HEAL)
        {
            _damageCounter += damage;
        }

        if (!isDead() && displayDamageText)
        {
            // The counter is cleared only after at least one whole point has built up or on a
            // heal, at most once every 0.2 s, and only with healthBarRoot assigned; otherwise it
            // keeps accumulating.
            if (_damageCounter >= 1 || type == DamageType.TYPE_HEAL)
            {
                if ((Time.time - _lastShownCounterStamp) > 0.2f && healthBarRoot)
                {
                    _damageCounter = 0;
                    _lastShownCounterStamp = Time.time;
                }
            }
        }

        _health -= damage;

        // Health is clamped to the maximum first, then to _minHealth. Example: with _minHealth 1,
        // health 5 and damage 10, health ends at 1 and the object survives.
        if (_health > getMaxHealth())
            _health = getMaxHealth();

        if (_health < _minHealth)
            _health = _minHealth;

        if (damage > 0)
        {
            _totalDamage += damage;
            if (isDamageFromGear)
                _totalDamageFromGear += damage;
        }

        // A stagger needs a nonzero force; its chance comes from getStaggerChance, which
        // subclasses override.
        if (_effectHandler && force != Vector3.zero && UnityEngine.Random.value <= getStaggerChance())
        {
            _effectHandler.applyStatusEffect(StatusEffectIds.STATUS_STAGGERED, 0.2f, 0f, null);
        }

        // Charge damage stuns whenever a StatusEffectHandler exists, whatever the damage amount.
        if (_effectHandler && type == DamageType.TYPE_CHARGE)
        {
            _effectHandler.applyStatusEffect(StatusEffectIds.STATUS_STUNNED, 1, 0f, null);
        }

        if (_health <= 0)
        {
            _health = 0;
            if (healthBarRoot && hideHealthBarOnDeath)
            {
                healthBarRoot.gameObject.SetActive(false);
            }
            // With useGenericDeath, kill deactivates the object and spawns an effect. Otherwise
            // only the callbacks and the sound run, and the object stays active.
            if (useGenericDeath)
            {
                kill();
            }
            else
            {
                onDeath();
            }

            // Gear kills report the caller's sourceId; all other kills report the currently active
            // weapon's id.
            string sourceID = isDamageFromGear ? sourceId : GameData.Instance.getActiveWeapon().id.ToString();
            // UnityEngine.Object converts to true when the component exists.
            bool boss = gameObject.GetComponent<BossEnemyHandler>();
            if (this.type == HealthType.TYPE_HOSTILE && attacker == LevelController.Instance.player)
            {
                var trophies = GameData.Instance.getTrophies().KillEnemiesTrophies;
                int addValue = 1;
                Dictionary<string, string> activeKeysWithValues = new Dictionary<string, string>();
                activeKeysWithValues.Add("SOURCE", sourceID);
                TrophiesManager.AddListTrophyProgress(trophies, addValue, activeKeysWithValues);
                if (boss)
                {
                    int currentLevel = GameData.Instance.getSessionLevel();
                    int highestCompletedLevel = GameData.Instance.getHighestCompletedLevel();
                    // The general boss trophy counts only on a level the player has not completed
                    // before; the concrete-boss trophy below counts every time.
                    if (highestCompletedLevel < currentLevel)
                    {
                        var trophies2 = GameData.Instance.getTrophies().KillBossesTrophies;
                        int addValue2 = 1;
                        activeKeysWithValues = new Dictionary<string, string>();
                        activeKeysWithValues.Add("SOURCE", sourceID);
                        TrophiesManager.AddListTrophyProgress(trophies2, addValue2, activeKeysWithValues);
                    }
                    var trophies3 = GameData.Instance.getTrophies().KillConcreteBossesTrophies;
                    int addValue3 = 1;
                    activeKeysWithValues = new Dictionary<string, string>();
                    activeKeysWithValues.Add("SOURCE", sourceID);
                    // PLANET is the session level plus one, so session level 0 is reported as "1".
                    activeKeysWithValues.Add("PLANET", (currentLevel + 1).ToString());
                    TrophiesManager.AddListTrophyProgress(trophies3, addValue3, activeKeysWithValues);
                }
                else
                {
                    if (!GameData.Instance.isLiveEventSession())
                    {
                        EliteEnemyHandler eliteTest = GetComponent<EliteEnemyHandler>();
                        if (eliteTest != null)
                        {
                            int currentChapter = GameData.Instance.getCurrentChapterNumber();
                            // Elite kills count only outside live events and from chapter 12 on.
                            if (currentChapter >= 12)
                            {
                                TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().KillEliteEnemiesOnChapters12AndUpTrophies, 1, null);
                            }
                        }
                    }
                }
            }
            // Unlike the trophies above, this check does not require the player to be the
            // attacker.
            if (this.type == HealthType.TYPE_HOSTILE)
            {
                if (boss && GameData.Instance.isWithoutShootingFromGun())
                {
                    TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().KillBossWithoutShooting);
                }
            }



            // Gear kills do not trigger lifeleech.
            if (this.type == HealthType.TYPE_HOSTILE && attacker == LevelController.Instance.player && !isDamageFromGear)
            {
                // lifeleech
                PlayerHealthHandler playerGetHit = LevelController.Instance.player.GetComponent<PlayerHealthHandler>();
                playerGetHit.ActivateLifeleech();
            }
            return;
        }
        else
        {
            // Fatal hits return above, so this runs only for hits the object survives.
            if(_onHitAction != null)
            {
                _onHitAction(damage);
            }
        }
    }

    protected virtual float getStaggerChance()
    {
        // Base chance; getHit compares it against Random.value.
        return 0f;
    }

    public bool hasTakenDamage()
    {
        // Compares float health to the int maximum, so any fractional loss counts as damage taken.
        return _health < maxHealth;
    }

    /// <summary>
    /// Runs onDeath, spawns the pooled death effect at the object's x and z at a height of 0.1,
    /// then deactivates the object. An unassigned effect id or an empty pool skips the effect but
    /// not the deactivation.
    /// </summary>
    public void kill()
    {
        onDeath();
        if (deathEffect != PoolIds.POOLED_UNNASSIGNED)
        {
            var effect = ListConfig<PoolSpecs, PoolIds>.getFromPool(deathEffect);
            if (effect != null)
            {
                effect.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);

                if (deathEffectScale != 1)
                {
                    ScaleableEffect effectScaler = effect.GetComponent<ScaleableEffect>();
                    if (effectScaler)
                    {
                        effectScaler.setScale(deathEffectScale);
                    }
                }
            }
        }

        // Hit listeners must be set again if the object is reused.
        _onHitAction = null;
        gameObject.SetActive(false);

    }

    /// <summary>
    /// Invokes each registered death callback in order, then drops the list so none of them can
    /// fire again.
    /// </summary>
    void onDeath()
    {
        for (int i = 0; _onDeathCallbacks != null && i < _onDeathCallbacks.Count; i++)
        {
            _onDeathCallbacks[i]();
        }
        _onDeathCallbacks = null;

            // Bosses use DeathSound and non-bosses use SmallDeathSound; either is skipped when set
            // to NONE.
            if (DeathSound != SoundIds.SOUND_NONE && gameObject.GetComponent<BossEnemyHandler>() != null)
             {
                 AudioManager.Instance.playSound(DeathSound);
             }
             else if (SmallDeathSound != SoundIds.SOUND_NONE && gameObject.GetComponent<BossEnemyHandler>() == null)
             {
                 AudioManager.Instance.playSound(SmallDeathSound);
             }
    }

    public bool isDead()
    {
        // Also requires Start to have run; see _hasStarted.
        return ((_health <= 0) && _hasStarted);
    }

    public void setGodMode(bool enable)
    {
        _godMode = enable;
    }

    public bool getGodMode()
    {
        return _godMode;
    }

    private bool _godMode; // Always zero damage

    [Tooltip("Set this if force should be applied to the hit body")]
    public Rigidbody affectedBody;
 
    /// <summary>
    /// When set, getInitialHealth effectively replaces healthBase with this skill's value.
    /// </summary>
    public Skill healthIncreaseSkill;

    // Hit Effect stuff

    public Color hitColor;

    /// <summary>
    /// Kept as a float so that fractional per-frame damage, such as MeleeHandler's damage times
    /// Time.deltaTime, accumulates.
    /// </summary>
    protected float _health;

    protected Color _color;

    protected Renderer _renderer;
    protected MaterialPropertyBlock _materialBlock;
    int _colorId;

    /// <summary>
    /// Set to hitRotationAmount on a flash and eased back toward 0 in LateUpdate.
    /// </summary>
    protected float _hitRotation;

    private bool _hasStarted;

    /// <summary>
    /// Time of the last flash, used to limit flashes to one per 0.25 s.
    /// </summary>
    private float _hitEffectTimestamp;

    protected virtual void Update()
    {
        // Each frame the displayed fill closes a fraction Time.deltaTime * 4 of the gap to the
        // real ratio, which is about 6.7% of the gap per frame at 60 fps.
        if (healthbar)
        {
            // lerp filled amount
            _healthFillAmount -= (_healthFillAmount - _health / maxHealth) * (Time.deltaTime * 4);
            _healthFillAmount = Mathf.Clamp(_healthFillAmount, 0, 1);
            healthbar.fillAmount = _healthFillAmount;
        }

        // The tint returns to white at 2 per second per channel, so a black hitColor is gone after
        // 0.5 s; alpha is forced to 1.
        if (_color.r < 1 || _color.g < 1 || _color.b < 1)
        {
            _color.r = Mathf.Min(1, _color.r + Time.deltaTime * 2);
            _color.g = Mathf.Min(1, _color.g + Time.deltaTime * 2);
            _color.b = Mathf.Min(1, _color.b + Time.deltaTime * 2);
            _color.a = 1;

            if (_materialBlock != null && _renderer != null)
            {
                _materialBlock.SetColor(_colorId, _color);
                _renderer.SetPropertyBlock(_materialBlock);
            }
        }

        if (hideBarAtFullHealth && healthBarRoot != null)
        {
            // Uses exact equality, so the bar stays visible until health returns precisely to the
            // maximum.
            if (_health == maxHealth && healthBarRoot.activeInHierarchy)
            {
                healthBarRoot.SetActive(false);
            }
            else if (_health < maxHealth && !healthBarRoot.activeInHierarchy)
            {
                healthBarRoot.SetActive(true);
            }
        }
    }

    void LateUpdate()
    {
        // Decays with unscaled time, so the rotation still settles while Time.timeScale is 0.
        _hitRotation = Mathf.Lerp(_hitRotation, 0, Time.unscaledDeltaTime * 5);
        // Without a status effect handler, the hit rotation is applied unconditionally.
        if (hitAnimationBone
            && (!_effectHandler || (!_effectHandler.isEffectActive(StatusEffectIds.STATUS_STUNNED) &&
            !_effectHandler.isEffectActive(StatusEffectIds.STATUS_STAGGERED) &&
            !_effectHandler.isEffectActive(StatusEffectIds.STATUS_FROZEN))))
        {
            // Rotate is relative, so the remaining angle is added on top of the bone's current
            // rotation every frame.
            hitAnimationBone.Rotate(hitRotationAxis.x * _hitRotation, hitRotationAxis.y * _hitRotation, hitRotationAxis.z * _hitRotation);
        }
    }

    private void OnDestroy()
    {
        // Undoes the registration made in Start.
        if (LevelInfo.Instance)
        {
            LevelInfo.Instance.remove(gameObject);
        }
    }
}
