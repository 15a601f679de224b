/*
 * Adds player rules to the shared shooting logic. Firing is gated by the control scheme, the
 * attack button, auto-attack and an outside allow flag. Equipping applies skill-based upgrades,
 * and a skill adds a damage bonus at low health. Each Update also works with the required
 * OverheatHandler: once firing stops it ends looping weapon sounds and, after the cooling pause,
 * ends the attack and starts cooling; while firing it stops cooling, and on overheat it shows a
 * one-time message. playAttackSound picks a sound per weapon and throttles looping ones, and
 * SetTargetForPlayerShoot aims each bullet with per-weapon spread and height.
 */
using UnityEngine;

[RequireComponent(typeof(OverheatHandler))]
public class PlayerShootingHandler : ShootingHandler {
    private HealthHandler _healthHandler;
    private PlayerController _playerController;
    /// <summary>
    /// When set through setAutoAttack, the weapon may fire without the attack button in the
    /// stick-and-button scheme.
    /// </summary>
    private bool _autoAttack;
    /// <summary>
    /// Outside veto; when false it forces allowAttack off whatever the controls say.
    /// </summary>
    private bool _allowAttack = true;
    private WeaponSpecs _activeWeapon;
    /// <summary>
    /// Marks a continuous sound that plays until stopped, so Update and playerWeaponOverheated stop
    /// it explicitly.
    /// </summary>
    private bool isLongSound;
    private bool isWeaponSpawned;
    private float passiveLowHealthDamageIncreaseValue;
    /// <summary>
    /// When the current looping or overheat sound last started; used to hold off replaying it until
    /// its interval passes.
    /// </summary>
    private float soundPlayTimeStamp;
    /// <summary>
    /// Last frame in which the weapon was firing; the cooling pause is measured from it.
    /// </summary>
    private float fireTimeStamp;
    
    public Animator weaponAnimator;
    public AttackButton attackButton;
    /// <summary>
    /// Fraction of max health below which getDamageModifier adds the low-health bonus.
    /// </summary>
    public float lowHealthLimit;
    public float stackDecayTime;
    public int stackFirerateMaxStacks;

    private WeaponEffectHandler effectHandler;

    void Awake() {
        base.Awake();

        // Only read here; the weapon is equipped in Start after the health and controller
        // components are fetched.
        _activeWeapon = GameData.Instance.getActiveWeapon();
    }

    protected override void Start() {
        base.Start();

        _healthHandler = GetComponent<HealthHandler>();
        _playerController = GetComponent<PlayerController>();
        
        equipWeapon(_activeWeapon);
        
        PioneerSkills skills = GameData.Instance.getSkills();
        if (!skills.PassiveLowHealthDamageIncrease.IsLocked()) {
            // Skill values are percentages; 20 becomes a 0.2 damage bonus.
            passiveLowHealthDamageIncreaseValue =  GameData.Instance.getSkillValue(skills.PassiveLowHealthDamageIncrease.Id) / 100f;
        } else {
            passiveLowHealthDamageIncreaseValue = 0;
        }
    }

    protected override void Update() {
        // Computed before base.Update each frame: always true in other control schemes, and in the
        // stick-and-button scheme only while the button is held or auto-attack is on.
        allowAttack = GameData.Instance.getControlsType() != ControlsType.CONTROLS_STICK_ATTACK_BUTTON || attackButton.isPressed() || _autoAttack;
        
        if (!_allowAttack) {
            allowAttack = false;
        }

        base.Update();

        // This branch runs after firing stops while the weapon still holds heat and has not
        // overheated.
        if (!isFiring() && !_overheatHandler.IsOverheat && _overheatHandler.WeaponTemperature > 0 )
        {

            // The flamethrower loop is swapped for its end sound. The tesla and ray gun loops are
            // stopped, and the timestamp moves 4.5 s back so that from the next frame the restart
            // check in playAttackSound passes at once.
            if (isLongSound)
            {
                switch (attackSound)
                {
                    case (SoundIds.SOUND_PLAYER_FLAMETHROWER):
                        AudioManager.Instance.stopSound(attackSound);
                        attackSound = SoundIds.SOUND_PLAYER_FLAMETHROWER_END;
                        AudioManager.Instance.playSound(attackSound);
                        break;
                }

                switch (attackSound)
                {
                    case (SoundIds.SOUND_PLAYER_TESLA_GUN):
                        AudioManager.Instance.stopSound(attackSound);
                        soundPlayTimeStamp = Time.time - 4.5f;
                        attackSound = SoundIds.SOUND_NONE;
                        break;

                }

                switch (attackSound)
                {
                    case (SoundIds.SOUND_PLAYER_RAY_GUN_LOOP):
                        AudioManager.Instance.stopSound(attackSound);
                        soundPlayTimeStamp = Time.time - 4.5f;
                        attackSound = SoundIds.SOUND_NONE;
                        break;
                  }

            }

            // Example: with a CoolingPause of 0.5, the attack ends and cooling starts once half a
            // second has passed without firing.
            if (Time.time - fireTimeStamp > _overheatHandler.CoolingPause)
            {
                attackEnded();
                _overheatHandler.StartWeaponCoolingProcess();
            }
            
        } else {
            // Reached while firing, while overheated, or when the weapon has no heat left.
            if(isFiring()){
                fireTimeStamp = Time.time;
            }
            if (!_overheatHandler.IsOverheat)
            {
                // Firing again during cooling ends the previous attack and stops cooling.
                if (_overheatHandler.IsCooling)
                {
                    attackEnded();
                    _overheatHandler.StopWeaponCoolingProcess();
                }
            }
            else
            {
                playerWeaponOverheated();
            }
        }
    }

    public void setActiveWeapon(WeaponSpecs weapon) {
        // The weapon is re-equipped only when it differs from the current one, so repeated calls
        // do not reapply upgrades.
        if (weapon != _activeWeapon) {
            equipWeapon(weapon);
        }

        _activeWeapon = weapon;
    }

    public WeaponSpecs getActiveWeapon() {
        return _activeWeapon;
    }



    /// <summary>
    /// One-shot weapons play their sound on every shot. Looping weapons replay only when their
    /// interval has passed since soundPlayTimeStamp: 4.5 s for tesla and ray gun, 0.5 s for the
    /// flamethrower. While overheated, the overheat sound replaces every weapon sound.
    /// </summary>
    protected override void playAttackSound(bool Attenuation = false, float AttenuationPercentage = 1.0f) {

        if (!_overheatHandler.IsOverheat)
        {
            
            switch (weaponId)
            {

                case (WeaponIds.WEAPON_PLAYER_DEFAULT):
                    if (attackSound != SoundIds.SOUND_PLAYER_WEAPON)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_WEAPON;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_SHOTGUN):
                    if (attackSound != SoundIds.SOUND_PLAYER_SHOTGUN)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_SHOTGUN;
                    }
                   
                    isLongSound = false;                 
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_HAND_CANNON):
                    if (attackSound != SoundIds.SOUND_PLAYER_HAND_CANNON)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_HAND_CANNON;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_LASER_GUN):
                    if (attackSound != SoundIds.SOUND_PLAYER_LASER_GUN)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_LASER_GUN;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_TESLA_GUN):
                    if (attackSound != SoundIds.SOUND_PLAYER_TESLA_GUN)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_TESLA_GUN;
                    }


                    isLongSound = true;

                    if (Time.time - soundPlayTimeStamp > 4.5f)
                    {
                        soundPlayTimeStamp = Time.time;
                        AudioManager.Instance.playSound(attackSound);
                    }

                    break;

                case (WeaponIds.WEAPON_PLAYER_FLAMER):
                    if (attackSound != SoundIds.SOUND_PLAYER_FLAMETHROWER)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_FLAMETHROWER;
                    }

                    isLongSound = true;

                    if (Time.time - soundPlayTimeStamp > 0.5f)
                    {
                        soundPlayTimeStamp = Time.time;
                        AudioManager.Instance.playSound(attackSound);
                    }
                    break;

                case (WeaponIds.WEAPON_PLAYER_RAY_GUN):
                    if (attackSound != SoundIds.SOUND_PLAYER_RAY_GUN_LOOP)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_RAY_GUN_LOOP;
                    }

                    // The ray gun start sound plays on every call; only the loop is throttled.
                    AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_RAY_GUN_START);
                    isLongSound = true;

                    if (Time.time - soundPlayTimeStamp > 4.5f)
                    {
                        soundPlayTimeStamp = Time.time;
                        AudioManager.Instance.playSound(attackSound);
                    }
                    break;

                case (WeaponIds.WEAPON_PLAYER_MACHINE_GUN):
                    if (attackSound != SoundIds.SOUND_PLAYER_MINIGUN)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_MINIGUN;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_ENERGY_SHOTGUN):
                    if (attackSound != SoundIds.SOUND_PLAYER_ELECTRO_SHOTGUN)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_ELECTRO_SHOTGUN;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_PULSE_CARBINE):
                    if (attackSound != SoundIds.SOUND_PLAYER_PULSE_MACHINEGUN)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_PULSE_MACHINEGUN;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

                case (WeaponIds.WEAPON_PLAYER_PLASMA_EMITTER):
                    if (attackSound != SoundIds.SOUND_PLAYER_PLASMA_EMITER_SHOT)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_PLASMA_EMITER_SHOT;
                    }

                    isLongSound = false;
                    AudioManager.Instance.playSound(attackSound);
                    break;

               // Unlisted weapons fall back to the default weapon sound and leave isLongSound as
               // it was.
               default:
                    if (attackSound != SoundIds.SOUND_PLAYER_WEAPON)
                    {
                        attackSound = SoundIds.SOUND_PLAYER_WEAPON;
                    }
                    
                    AudioManager.Instance.playSound(attackSound);
                    break;
            }
        }

        else

        {

            if (attackSound != SoundIds.SOUND_PLAYER_OVERHEAT)
                {
                    attackSound = SoundIds.SOUND_PLAYER_OVERHEAT;
                }

                isLongSound = false;

                // Example: shots at 0, 0.1, 0.2 and 0.3 s play the overheat sound at 0 and 0.3
                // only. The timestamp is shared with the looping sounds.
                if (Time.time - soundPlayTimeStamp > 0.25f)
                {
                    
                    soundPlayTimeStamp = Time.time;
                    AudioManager.Instance.playSound(attackSound);
                    
                }


            
        }
        
        
    }
    

    public override void startReload(bool instantReload = false) {
        base.startReload(instantReload);

        // Only reloads longer than one second show the reloading text, for two seconds.
        if (_reloadTime > 1f) {
            _playerController.gameObject.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_RELOADING"), 2f);
        }
    }

    private void playerWeaponOverheated()
    {
        // Called every Update while overheated, so recordOverheat runs on each such frame.
        GameData.Instance.recordOverheat();
        // The message and attackEnded run once per overheat, guarded by the handler's
        // SentOverheatMessage flag, which this class only sets.
        if (!_overheatHandler.SentOverheatMessage)
        {
            
            _playerController.gameObject.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_WEAPON_OVERHEAT"), 2f);
            _overheatHandler.SentOverheatMessage = true;
            attackEnded();
        }
        if (isLongSound)
        {
            AudioManager.Instance.stopSound(attackSound);
        }
        
    }

    public override float getReloadTime()
    {
        // The console cheat makes reloads instant; otherwise the equipped specs decide.
        if (ConsoleManager.Instance.reloadCheat)
        {
            return 0f;
        }
        return _specs.reloadTime;
    }

    protected override float getFirerateModifier() {
        return 1f;
    }

    protected override float getDamageModifier() {
        float dmg = 1f;
        // Example: maxHealth 250 and lowHealthLimit 0.3 give a threshold of 75; at health 60 with
        // a 0.2 bonus the result is 1.2 times dmgModifier.
        if (_healthHandler && _healthHandler.getHealth() < _healthHandler.maxHealth * lowHealthLimit) {
            dmg += passiveLowHealthDamageIncreaseValue;
        }
        return dmg * dmgModifier;
    }

    protected override BulletHandler SpawnedEnemyHandlerBullet( float dmg, float bulletForce, GameObject bullet, DamageType type, int number = 0 ) {
        // Every spawned bullet is counted as a shot, then set up with the weapon's projectile
        // speed.
        GameData.Instance.recordShootFromGun();
        BulletHandler temp = bullet.GetComponent<BulletHandler>();
        temp.init(_specs.projectileSpeed,bulletForce, dmg, type, this, number);
        return temp;
    }

    protected override void SetTargetForPlayerShoot(BulletHandler bh, int nrOfBullet,int _nrOfBullets)
    {
        Vector3 target;

        switch (weaponId)
        {
            // Spread weapons aim at the player position minus a rotated spread vector, scaled by
            // 0.5 to 1.5 for the energy shotgun and -1 to 1 for the machine gun, at half a unit
            // below the target's collider center.
            case WeaponIds.WEAPON_PLAYER_ENERGY_SHOTGUN:
                target = transform.position - getRotatedVectorWithSpread(nrOfBullet, _nrOfBullets, Random.Range(0.5f, 1.5f));
                target.y = _attackTarget.GetComponent<Collider>().bounds.center.y - 0.5f;
                break;
            case WeaponIds.WEAPON_PLAYER_MACHINE_GUN:
                target = transform.position - getRotatedVectorWithSpread(nrOfBullet, _nrOfBullets, Random.Range(-1.0f, 1.0f));
                target.y = _attackTarget.GetComponent<Collider>().bounds.center.y - 0.5f;
                break;
            case WeaponIds.WEAPON_PLAYER_PLASMA_EMITTER:
                target = _attackTarget.GetComponent<Collider>().bounds.center;
                target.y = _attackTarget.GetComponent<Collider>().bounds.center.y - 0.5f;
                break;
            case WeaponIds.WEAPON_PLAYER_DEFAULT:
                target = _attackTarget.GetComponent<Collider>().bounds.center;
                break;
            case WeaponIds.WEAPON_PLAYER_HAND_CANNON:
                target = _attackTarget.GetComponent<Collider>().bounds.center;
                break;
            // Laser and flamer keep the bullet spawn height so shots fly level. Every case needs
            // _attackTarget to carry a Collider.
            case WeaponIds.WEAPON_PLAYER_LASER_GUN:
                target = _attackTarget.GetComponent<Collider>().bounds.center;
                target.y = bulletSpawn.position.y;
                break;
            case WeaponIds.WEAPON_PLAYER_FLAMER:
                target = _attackTarget.GetComponent<Collider>().bounds.center;
                target.y = bulletSpawn.position.y;
                break;
            default:
                target = _attackTarget.GetComponent<Collider>().bounds.center;
                break;
        }

        
        bh.setTarget(target);
    }

    public override void equipWeapon(WeaponSpecs specs) {
        // A null weapon falls back to the default player weapon from ListConfig.
        WeaponSpecs newSpecs = specs != null ? specs : ListConfig<WeaponSpecs, WeaponIds>.getSpecs(WeaponIds.WEAPON_PLAYER_DEFAULT);
        WeaponSpecs temp = newSpecs.copy();
        PioneerSkills skills = GameData.Instance.getSkills();

        temp.overheatTime = newSpecs.getUpgradeValue(skills.WeaponOverheat, 0);
        // Upgrade values are read from newSpecs at index 0 and written into the object returned by
        // copy(). Example: an upgrade damage of 10 with a damageMultiplier of 1.5 gives 15.
        temp.damage = newSpecs.getUpgradeValue(skills.WeaponDamage, 0) * newSpecs.damageMultiplier;
        temp.range = newSpecs.getUpgradeValue(skills.WeaponRange, 0);

        newSpecs = temp;

        // A console value of zero or more replaces the upgraded damage; negative values leave it
        // as is.
        if (ConsoleManager.Instance.playerWeaponDamage >= 0) {
            newSpecs.damage = ConsoleManager.Instance.playerWeaponDamage;
        }

        base.equipWeapon(newSpecs);
    }

    public void setAllowAttack(bool enable) {
        _allowAttack = enable;
    }

    public void setAutoAttack(bool enable) {
        _autoAttack = enable;
    }

    protected override void attackStarted() {
        base.attackStarted();

        setActiveWeaponAnim(true);
    }

    protected override void attackEnded() {
        // Update calls this every frame once the cooling pause has passed; the _isAttackStarted
        // guard keeps the base call and the animation reset to one per attack.
        if(_isAttackStarted) {
            base.attackEnded();
            
            setActiveWeaponAnim(false);
        }
    }

    public void setWeaponAnimator(Animator weaponAnim) {
        weaponAnimator = weaponAnim;
    }

    private void setActiveWeaponAnim(bool isFiring) {
        // The weapon animator is optional; without one, firing state is not animated.
        if (weaponAnimator) {
            weaponAnimator.SetBool("isFiring", isFiring);
        }
    }
}
