/*
 * Extends the shared health handling for the player. On wake it derives max health, a
 * damage-absorbing shield, and the life-leech, regeneration and melee damage-return fractions from
 * the skill data held by GameData. Every hit goes through getHit: it reflects part of melee
 * damage, drains the shield before health, flashes the hit color, then passes the remainder to the
 * base handler, and a coroutine restores the color shortly after. Each frame Update heals by
 * regeneration as negative damage, shows death blood effects, drives the red vignette from hit
 * intensity or low health, and records the lowest health fraction seen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;

public class PlayerHealthHandler : HealthHandler {
    public Image shieldFill;
    /// <summary>
    /// Seconds between regeneration ticks, compared in Update with the time elapsed since
    /// _healTimestamp.
    /// </summary>
    public int autoHealTickRate;
    public bool isBloodDeathEffectVisible;
    /// <summary>
    /// Overwritten in Awake with twice maxHealth, so an inspector value does not survive past wake.
    /// </summary>
    public float fatalDamage;
    public Collider bodyPosition;
    public ParticleSystem deathBloodEffect;
    public ParticleSystem deathBloodPuddle;
    public ParticleSystem hitBloodEffect;

    [HideInInspector]
    public Vector3 fatalDamageDirection;

    protected Material _material;
    /// <summary>
    /// Remaining absorption points and their full amount; the shield bar shows their ratio. Both
    /// stay zero while the absorption skill is locked, so getHit skips the shield step.
    /// </summary>
    private float _shieldPoints;
    private float _shieldMax;
    private float _healTimestamp;
    private float _passiveLifeLeechValue;
    private bool _soundPlayed, _setBloodOnce;
    /// <summary>
    /// Time the under-attack voice last played; starting at -1000 lets the first damaging hit play
    /// it at once.
    /// </summary>
    private float _underAttackStamp;
    private float _passiveHealthRegenPercentage;
    private float _passiveDamageReturnPercentage;
    private bool _showLowHPEffect = true;
    private Coroutine _showBloodPuddleCoroutine;
    private ThirdPersonCharacter _character;
    private Image _gameHitCameraEffect;
    private Color _hitCameraEffectColor;
    private SkinnedMeshRenderer _playerRenderer;
    /// <summary>
    /// Set from outside via setHitEffectIntensity; any positive value overrides the low-health
    /// vignette alpha.
    /// </summary>
    private float _hitEffectIntensity;
    private float _healthPercentage;

    protected override void Awake() {
        base.Awake();

        // Max health always comes from the increased-health skill: its current value when
        // unlocked, otherwise level 0 of its first upgrade type, so a locked skill still yields a
        // base health.
        float playerMaxHealthSkill = 0f;
        PioneerSkills skills = GameData.Instance.getSkills();
        if (!skills.PassiveIncreasedHealth.IsLocked()) {
            playerMaxHealthSkill = GameData.Instance.getSkillValue(GameData.Instance.getSkills().PassiveIncreasedHealth.Id);
        } else {
            // Show skill value that player is about to unlock
            SkillUpgradeType type = skills.PassiveIncreasedHealth.GetSkillUpgrades()[0].UpgradeType;
            playerMaxHealthSkill = skills.PassiveIncreasedHealth.GetSkillValue(type, 0);
        }

        // Calculate player max health;
        float HPMultiplier = 1.0f + GameData.Instance.playerHPBoost;
        // Example: skill value 200 and playerHPBoost 0.25 give a multiplier of 1.25 and maxHealth
        // 250; the int cast drops fractions, so 201 gives 251.25 and becomes 251.
        maxHealth = (int)(playerMaxHealthSkill * HPMultiplier);

        _health = maxHealth;
        fatalDamage = maxHealth * 2;
        _healTimestamp = Time.time;
        if (!GameData.Instance.getSkills().PassiveDamageAbsorbtion.IsLocked()) {
            shieldFill.fillAmount = 1f;
            _shieldMax = GameData.Instance.getSkillValue(GameData.Instance.getSkills().PassiveDamageAbsorbtion.Id);
            _shieldPoints = _shieldMax;
        } else {
            shieldFill.fillAmount = 0f;
        }

        if (!skills.PassiveLifeLeech.IsLocked()) {
            // Skill values are percentages; 10 becomes a 0.1 fraction of max health per
            // ActivateLifeleech call.
            _passiveLifeLeechValue =  GameData.Instance.getSkillValue(skills.PassiveLifeLeech.Id) / 100f;
        } else {
            _passiveLifeLeechValue = 0f;
        }

        _soundPlayed = false;
        _underAttackStamp = -1000;
        _materialBlock = null;
        _character = GetComponent<ThirdPersonCharacter>();
        // The scene needs an object named VignetteEffect with an Image; if Find returns null, the
        // GetComponent call throws.
        _gameHitCameraEffect = GameObject.Find("VignetteEffect").GetComponent<Image>();
        // Pure red at zero alpha, so the vignette starts hidden; Update only ever changes the
        // alpha.
        _hitCameraEffectColor = new Color(1.0f, 0.0f, 0.0f, 0.0f);
        _passiveHealthRegenPercentage = 0;
        if (!skills.PassiveHealthRegeneration.IsLocked()) {
            _passiveHealthRegenPercentage = GameData.Instance.getSkillValue(skills.PassiveHealthRegeneration.Id) / 100f;
        }

        _passiveDamageReturnPercentage = 0f;
        if (!skills.PassiveMeleeDamageReturn.IsLocked())
        {
            _passiveDamageReturnPercentage = GameData.Instance.getSkillValue(skills.PassiveMeleeDamageReturn.Id) / 100f;
        }
    }

    protected override void Start() {
        base.Start();

        _playerRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        Renderer renderer = _playerRenderer.GetComponentInChildren<Renderer>();
        // Reading Renderer.material gives this renderer its own material instance, so later
        // _HitColor changes tint only this player.
        _material = renderer.material;
    }

    public override void reset () {
        base.reset();
        // Stops a pending puddle coroutine so it cannot switch the puddle back on after the reset.
        if (_showBloodPuddleCoroutine != null) {
            StopCoroutine(_showBloodPuddleCoroutine);
            _showBloodPuddleCoroutine = null;
        }

        // Clears the flag so the next death can place a new puddle.
        _setBloodOnce = false;
        deathBloodEffect.gameObject.SetActive(false);
        deathBloodPuddle.gameObject.SetActive(false);
        hitBloodEffect.Stop();
        deathBloodEffect.Stop();
        deathBloodPuddle.Stop();
        
        if (_character != null) {
      		_character.m_Animator.SetFloat ("Hit", 0);
        }
    }

    protected override void Update() {
        base.Update();

        // Example: autoHealTickRate 5, regeneration 0.02 and maxHealth 250 give a -5 damage
        // TYPE_HEAL hit every five seconds. Negative damage skips the shield, the hit flash and
        // the under-attack voice, which all need damage above zero.
        if (Time.time - _healTimestamp > autoHealTickRate) {
            float passiveHealthRegeneration = _passiveHealthRegenPercentage;

            // The timer restarts even when regeneration is zero, so ticks stay evenly spaced once
            // a value is present.
            _healTimestamp = Time.time;

            if (passiveHealthRegeneration > 0f) {
                getHit(Vector3.zero, -maxHealth * passiveHealthRegeneration, DamageType.TYPE_HEAL);
            }
        }

        if (isDead()) {
            healthBarRoot.SetActive(false);
            if (isBloodDeathEffectVisible) {
                if (GameData.Instance.GetPlayerBloodVisible()) {
                    deathBloodEffect.gameObject.SetActive(true);
                    deathBloodEffect.transform.position = bodyPosition.transform.position;
                        
                    // The flag becomes true only inside the coroutine after its delay, and
                    // _showBloodPuddleCoroutine keeps the most recent handle for reset to stop.
                    if (!_setBloodOnce) {
                        _showBloodPuddleCoroutine = StartCoroutine(ShowBloodPuddle());

                    }
                 }
            }
        }

        if (_showLowHPEffect) {
            _healthPercentage = _health / maxHealth;

            // Visibility follows the alpha left from the previous frame, because the alpha is
            // recomputed below this check.
            if (_hitCameraEffectColor.a == 0.0f) {
                _gameHitCameraEffect.gameObject.SetActive(false);
            } else {
                _gameHitCameraEffect.gameObject.SetActive(true);
            }
                
            // Priority is hit intensity first, then low health under 30%, else hidden. Example: at
            // 20% health alpha is 0.5 - 0.2 = 0.3, and at zero health it is 0.5.
            if (_hitEffectIntensity > 0)
            {
                _hitCameraEffectColor.a = _hitEffectIntensity;
            }
            else if (_healthPercentage < 0.3f)
            {
                _hitCameraEffectColor.a = 0.5f - _healthPercentage;
            }
            else
            {
                _hitCameraEffectColor.a = 0f;
            }

            _gameHitCameraEffect.color = _hitCameraEffectColor;

            // Play sound if Health is bellow 20%
            if (_healthPercentage < 0.2f && !_soundPlayed) {
                AudioManager.Instance.playSound(SoundIds.SOUND_VOICE_LOW_HP);
                _soundPlayed = true;
            }
        }

        CheckLowestHP();
    }

    /// <summary>
    /// Waits 1.5 s of real time, so time scale does not stretch it, then restarts the puddle at the
    /// body's x and z on the y = 0 plane.
    /// </summary>
    IEnumerator ShowBloodPuddle() {
        yield return new WaitForSecondsRealtime(1.5f);

        deathBloodPuddle.time = 0;
        deathBloodPuddle.gameObject.SetActive(true);
        if (!_setBloodOnce) {
            Vector3 tempPos;
            tempPos.x = bodyPosition.transform.position.x;
            tempPos.z = bodyPosition.transform.position.z;
            tempPos.y = 0;
            deathBloodPuddle.transform.position = tempPos;
            _setBloodOnce = true;
        }
    }

    public void setHitEffectIntensity(float intensity) {
        _hitEffectIntensity = intensity;
    }

    /// <summary>
    /// Stops all vignette and low-health voice handling in Update; nothing in this class turns it
    /// back on.
    /// </summary>
    public void disableLowHPEffect() {
        _showLowHPEffect = false;
    }

    public override void getHit (Vector3 force, float damage, DamageType type, GameObject attacker = null, bool isDamageFromGear = false, string sourceId = "") {
        // A disabled component ignores every hit, heals included.
        if(!enabled){
            return;
        }
        fatalDamageDirection = force;

        // Damage return uses the full incoming damage before the shield takes any. Example: 40
        // damage with a 0.15 fraction sends 6 back to a melee attacker, with this player named as
        // the attacker.
        if (attacker != null && damage > 0f && _passiveDamageReturnPercentage > 0f)
        {
            AttackHandler attackHandler = attacker.GetComponent<AttackHandler>();
            if (attackHandler && attackHandler.getSpecs().isMeleeAttack)
            {
                attacker.GetComponent<HealthHandler>().getHit(Vector3.zero, damage * _passiveDamageReturnPercentage, DamageType.TYPE_DEFAULT, gameObject);
            }
        }

        // Example: shield 30 and damage 50 leave 20 damage and an empty shield; damage 10 leaves
        // shield 20 and no damage.
        if (_shieldPoints > 0 && damage > 0f) {
            _shieldPoints -= damage;
            if (_shieldPoints < 0) {
                damage = -_shieldPoints;
                _shieldPoints = 0;
            } else {
                damage = 0;
            }
            shieldFill.fillAmount = _shieldPoints/_shieldMax;
        }

        // Hit feedback appears only while alive and only when damage got past the shield.
        if (_health > 0 && damage > 0f) {
            _material.SetColor("_HitColor", Color.red);

            if (GameData.Instance.GetPlayerBloodVisible()) {
                hitBloodEffect.Play();
            }
            
      		_character.m_Animator.SetFloat ("Hit", 1);

        }
        // Started on every call, heals and fully absorbed hits included, so the flash and Hit
        // float always return to rest after 0.2 s.
        StartCoroutine(ClearHitColor());

        // Call base class hit handler
        base.getHit(force, damage, type, attacker);
        
        // The under-attack voice plays at most once per 10 s and only for damage that got past the
        // shield. Above 20% health it may play; at or below 20% it waits until the low-health
        // voice has played.
        if (Time.time - _underAttackStamp > 10f) {
            if (_health / maxHealth > 0.2f || _soundPlayed) {
                if (damage > 0) {
                    AudioManager.Instance.playSound(SoundIds.SOUND_VOICE_UNDER_ATTACK);
                    _underAttackStamp = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Stores in GameData the smallest health fraction reached so far, compared each frame.
    /// </summary>
    private void CheckLowestHP()
    {
        float currentLowestHP = GameData.Instance.getLowestHealthPercentage();
        float currentHP = _health / maxHealth;

        if (currentHP < currentLowestHP)
        {
            GameData.Instance.setLowestHealthPercentage(currentHP);
        }
    }

    /// <summary>
    /// Uses real time so the 0.2 s flash ends even when time scale is zero.
    /// </summary>
    IEnumerator ClearHitColor() {
        yield return new WaitForSecondsRealtime(0.2f);

      	_character.m_Animator.SetFloat ("Hit", 0);
        _material.SetColor("_HitColor", Color.white);
        hitBloodEffect.Stop();
    }

    public void ActivateLifeleech() {
        if (_passiveLifeLeechValue > 0f) {
            // Example: fraction 0.05 and max health 250 heal 12.5 through the same negative-damage
            // path as regeneration.
            getHit(Vector3.zero, -getMaxHealth() * _passiveLifeLeechValue, DamageType.TYPE_HEAL);
        }
    }
}
