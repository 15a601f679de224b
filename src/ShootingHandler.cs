/*
 * Runs a ranged weapon on top of AttackHandler. Equipping copies the weapon specs into local
 * fields and may fill a bullet pool. Each delayed attack then either starts a reload or spawns
 * pooled bullets through coroutines, while Update advances the reload timer, the reload fill image
 * and the targeting marker. Ammo and reloads gate firing unless the overheat system is enabled; in
 * that case OverheatHandler's temperature blocks firing and scales bullet damage, colour and size.
 * Each bullet's target comes from, in order, the barrel line, a stored position with spread, the
 * attack target, or the overridable player hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShootingHandler : AttackHandler {
	[Tooltip("Optional spawn position for the bullets. By default bullets will be fired in front of the object this script is assiged to.")]
	public Transform bulletSpawn;
	
	[Tooltip("Optional spawn position for the bullets for short distanse. By default bullets will be fired in front of the object this script is assiged to.")]
	public Transform bulletSpawnShort;
	
	[Tooltip("For multiple bullet spawns, changed with every shot.")]
	public Transform[] bulletSpawns;
	public Transform FlamethrowerViewfinder;

	[Tooltip("Optional. Must be filled image")]
	public Image reloadIndicator;
	public GameObject reloadIndicatorBase;

	[Tooltip("Optional. An indicator to show under the target enemy")]
	public GameObject targetingIndicatorPrefab;

	[Tooltip("Shoot in the direction our barrel is pointing instead of setting our target as bullet target")]
	public bool shootForward;
	[Tooltip("If clip < 50% and time since last attack is longer than this, reload")]
	public float autoReloadAfterSeconds = -1;
	[Tooltip("If true weapon use overheat system instead clip and reload")]
	public bool isOverheatSystemAvaible = false;
	public bool isDamageFromGear = false;
	bool _isWeaponWithMuzzleFlash = false;
	GameObject _weaponMuzzleFlash;
	public string _weaponMuzzleFlashPath;
	public float _weaponMuzzleFlashTime;

	[Space (4), Header("Audio Attenuation on Player Distance")]
	public bool EnableAudioAttenuationOnPlayerDistance = false;
	public float AttenuationVolumeRangeMin = 1.0f;
	public float AttenuationVolumeRangeMax = 13.0f;

	
	bool _isReloading;
	int _ammo;
	float _bulletForce;
	float _reloadStamp;

	protected WeaponsAttributes _spreadOfFire;
	protected float _reloadTime;

	public OverheatHandler _overheatHandler { get; protected set; }

	int _bulletSpawnIndex;

	int _nrOfBullets;

	GameObject _targetingIndicator;
	Collider _targetCollider;
	GameObject _previousTarget;
	protected Vector3 _attackTargetPosition;

	protected override void Start() {
		// The overheat component is fetched before equipWeapon runs below, so equipWeapon can
		// initialise it; with the flag off it stays null.
		if (isOverheatSystemAvaible) {
			_overheatHandler = GetComponent<OverheatHandler>();
		}

		base.Start();
		equipWeapon(ListConfig<WeaponSpecs, WeaponIds>.getSpecs(weaponId));

		if (_specs.isMeleeAttack) {
			Debug.LogError("Assigned a melee attack for a ranged attack handler!");
		}

		if (targetingIndicatorPrefab) {
			// One marker instance per handler, hidden until Update has a target to show.
			_targetingIndicator = (GameObject)Instantiate(targetingIndicatorPrefab);
			_targetingIndicator.SetActive(false);
		}

		_bulletSpawnIndex = 0;
	}

	public override void reset() {
		base.reset();

		// Spec values are re-read only when specs exist, but the reload state and indicator are
		// reset either way.
		if (_specs != null) {
			_ammo = _specs.clipSize;
			_bulletForce = _specs.bulletForce;
			_nrOfBullets = _specs.nrOfBullets;
			_spreadOfFire = _specs.spreadOfFire;
			_isWeaponWithMuzzleFlash = _specs.isWeaponWithMuzzleFlash;
			_weaponMuzzleFlashPath = _specs.muzzleFlashPath;
			_weaponMuzzleFlashTime = _specs.muzzleFlashTime;
		}

		if (reloadIndicator) {
			reloadIndicator.fillAmount = 1;
		}
		_reloadStamp = -1;
		_isReloading = false;
	}

	/// <summary>
	/// Puts the marker at the bottom centre of the collider bounds, or at the pivot when there is
	/// no collider. Its size comes from the smaller of bounds width and height, e.g. bounds 1.5 x 3
	/// give 1.5 / 7.5 = 0.2. On a target change it starts at double size and iTween shrinks it over
	/// 0.5 s, so the pop plays once per new target.
	/// </summary>
	void setTargetingIndicator(GameObject target, Collider targetCollider) {
		float scale = 0.2f;
		_targetingIndicator.SetActive(true);

		Vector3 position = target.transform.position;
		if (targetCollider) {
			position = targetCollider.bounds.center + Vector3.down * targetCollider.bounds.extents.y;
			scale = Mathf.Min(targetCollider.bounds.size.x, targetCollider.bounds.size.y) / 7.5f;
		}
		_targetingIndicator.transform.position = position;

		if (_previousTarget != target) {
			_previousTarget = target;
			_targetingIndicator.transform.localScale = Vector3.one * scale * 2;
			iTween.ScaleTo(_targetingIndicator, Vector3.one * scale, 0.5f);
		}
	}


	protected override void Update() {
		base.Update();

		if (_isReloading) {
			if (reloadIndicator) {
				// E.g. reload time 2 with 1 s elapsed gives a fill of 0.5.
				reloadIndicator.fillAmount = Mathf.Clamp((Time.time - _reloadStamp) / _reloadTime, 0, 1);
			}

			if (Time.time - _reloadStamp > _reloadTime) {
				weaponReloaded();
			}
		}
		else if (reloadIndicator) {
			reloadIndicator.fillAmount = Mathf.Clamp(_ammo / ((float)_specs.clipSize), 0, 1);
		}

		if (_targetingIndicator) {
			// Marker priority: the current attack target, then, with stick-and-button controls
			// while idle, the closest target, otherwise hidden.
			if (_attackTarget != null) {
				setTargetingIndicator(_attackTarget, _targetCollider);
			} else if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_STICK_ATTACK_BUTTON && isTargetingAllowed() && !isFiring()) {
				GameObject closestTarget = getClosestTarget();
				if (closestTarget) {
					setTargetingIndicator(closestTarget, closestTarget.GetComponent<Collider>());
				} else {
					_targetingIndicator.SetActive(false);
				}
			} else {
				if (_previousTarget && !_previousTarget.activeSelf) {
					_previousTarget = null;
				}
				_targetingIndicator.SetActive(false);
			}
		}

		// A negative setting (default -1) turns this off. clipSize / 2 is integer division, so a
		// clip of 7 reloads only at 2 rounds or fewer.
		if (!_isReloading && autoReloadAfterSeconds > 0 && Time.time - _attackStamp > autoReloadAfterSeconds && _ammo < _specs.clipSize / 2) {
			startReload(false);
		}
	}

	public override void setTarget(GameObject target) {
		// Cleared first so an object target wins over an earlier stored point.
		_attackTargetPosition = Vector3.zero;
		base.setTarget(target);

		if (target != null) {
			_targetCollider = target.GetComponent<Collider>();
		} else {
			_targetCollider = null;
			if (_targetingIndicator != null) {
				_targetingIndicator.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The null overload zeroes the stored point, so the point must be assigned after it.
	/// Vector3.zero doubles as "no point", so aiming exactly at the world origin counts as no
	/// point.
	/// </summary>
	public void setTarget(Vector3 target) {
		setTarget(null);
		_attackTargetPosition = target;
	}

	protected override void playAttackSound(bool Attenuation = false,float AttenuationPercentage = 1f) {
		if (!_isReloading) {
			if (EnableAudioAttenuationOnPlayerDistance == true) {
				// Squared distances avoid a square root. With range 1 to 13 and the player 5 units
				// away: (169 - 25) / 169 ≈ 0.85 volume. At 13 units or more the clamp gives 1 /
				// 169.
				var MaxDistance = AttenuationVolumeRangeMax * AttenuationVolumeRangeMax;
				var MinDistance = AttenuationVolumeRangeMin * AttenuationVolumeRangeMin;
				var CurrentObjectDistance = (this.transform.position - LevelController.Instance.player.transform.position).sqrMagnitude;

				var DistanceAttenuationPercentage = (Mathf.Clamp((MaxDistance - CurrentObjectDistance), MinDistance, MaxDistance)) / MaxDistance;

				base.playAttackSound(true, DistanceAttenuationPercentage);
			}
			else {
				base.playAttackSound();
			}
		}
	}

	/// <summary>
	/// Makes sure the pool is added at most once per handler, whatever later equips happen.
	/// </summary>
	bool isWeaponPoolCreated = false;

	public override void equipWeapon(WeaponSpecs specs) {
		base.equipWeapon(specs);

		if (!isWeaponPoolCreated) {	
			// For objects tagged Player, the pool is built only for the spec matching
			// PlayerShootingHandler's active weapon; any other object builds it on its first
			// equip.
			if (this.gameObject.tag != "Player" || specs.id == GetComponent<PlayerShootingHandler>().getActiveWeapon().id) {
				specs.poolSize = specs.initialPoolSize;
				ListConfig<WeaponSpecs, WeaponIds>.AddNewElementsToPool(specs);
				isWeaponPoolCreated = true;
			}
		}

		// Equipping cancels any reload and refills the clip.
		_isReloading = false;
		if (reloadIndicatorBase && !isOverheatSystemAvaible) {
			reloadIndicatorBase.SetActive(true);
		}
		_bulletForce = specs.bulletForce;
		_spreadOfFire = specs.spreadOfFire;
		_nrOfBullets = _specs.nrOfBullets;
		_ammo = specs.clipSize;
		_isWeaponWithMuzzleFlash = _specs.isWeaponWithMuzzleFlash;

		if (_isWeaponWithMuzzleFlash) {
			_weaponMuzzleFlashPath = _specs.muzzleFlashPath;
			_weaponMuzzleFlashTime = _specs.muzzleFlashTime;

			// The flash is parented to the current bulletSpawn and hidden later by its own
			// coroutine after each shot.
			_weaponMuzzleFlash = Instantiate(Resources.Load(_weaponMuzzleFlashPath) as GameObject, new Vector3(0, 0, 0), Quaternion.Euler(Vector3.zero), bulletSpawn) as GameObject;
			_weaponMuzzleFlash.transform.localPosition = new Vector3(0, 0, 0);				//nullujemy pozycję, bo w starych plikach robiliśmy muzzle flaha jako obiekt dziecko pokrewny z bulletSpawnem i trzeba go bylo przesunąć 
			_weaponMuzzleFlash.transform.localRotation = Quaternion.Euler(Vector3.zero);    //nullujemy rotację, bo muzzle flash ma w strone x kierunek
		}
		if (_overheatHandler && isOverheatSystemAvaible) {
			_overheatHandler.Initialization(specs);
		}
	}

	public bool isReloading() {
		return _isReloading;
	}

	public virtual float getReloadTime() {
		return _specs.reloadTime;
	}

	void weaponReloaded() {
		_isReloading = false;
		_ammo = _specs.clipSize;
		// Backdates the last attack by one fire interval, e.g. firerate 0.5 at time 10 gives 9.5.
		_attackStamp = Time.time - _specs.firerate;

		if (reloadIndicatorBase && !isOverheatSystemAvaible) {
			reloadIndicatorBase.SetActive(true);
		}
	}

	public override bool isAttacking() {
		// With overheat enabled this needs a non-null OverheatHandler.
		if (_isReloading || (isOverheatSystemAvaible && _overheatHandler.IsCooling)) {
			return false;
		}
		return base.isAttacking();
	}

	/// <summary>
	/// Any remaining rounds are discarded. With instantReload the stamp is set back by the full
	/// reload time, so the next Update that sees time advance completes it.
	/// </summary>
	public virtual void startReload(bool instantReload = false) {
		_ammo = 0;
		_isReloading = true;
		_reloadTime = getReloadTime();
		_reloadStamp = instantReload
			? Time.time - _reloadTime
			: Time.time;

		if (reloadIndicatorBase && !isOverheatSystemAvaible) {
			reloadIndicatorBase.SetActive(true);
		}
	}

	protected virtual float getDamageModifier() {
		return dmgModifier;
	}

	protected virtual void createBullet() {
		// Distance is measured when the shot is queued, before any per-bullet delay. With
		// fireWithDelay each pellet waits a random time between 0 and half the fire rate.
		for (int i = 0; i < _nrOfBullets; i++) {
			float delay = (_specs.fireWithDelay)
				? UnityEngine.Random.Range(0, _specs.firerate / 2)
				: 0;
			StartCoroutine(createSingleBullet(getDistanceToTarget(), i, delay));
		}
	}

	IEnumerator createSingleBullet(float distance, int i, float delay = 0) {
		yield return new WaitForSeconds(delay);

		// Re-aims after the delay in case the target was lost meanwhile. The spawn point rotates
		// before the bullet is placed at it.
		setForwardTargetIfNull();
		findBulletSpawnPosition();
		GameObject bullet = ListConfig<WeaponSpecs, WeaponIds>.getFromPool(_specs.id);
		setSpawnPositionToBullet(distance, bullet);

		bullet.SetActive(true);
		
		float dmg = getDamage();
		DamageType type = _specs.damageType;
		dmg *= getDamageModifier();

		if (_specs.heatedDamageMultiplier != null && isOverheatSystemAvaible) {
			// Heat fraction feeds the curve, e.g. temperature 60 of 100 samples it at 0.6.
			float damageMultiplier = _specs.heatedDamageMultiplier.GetValue(_overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature);
			dmg *= damageMultiplier;
		}
		
		BulletHandler bh = SpawnedEnemyHandlerBullet(dmg, _bulletForce, bullet, type, i);
		bh.fireRate = _specs.firerate;


		if (isOverheatSystemAvaible) {
			AddOverheatColorToBullet(bh);
			AddScaleToBullet(bh);
		}

		// Friendly bullets with linear movement are capped at weapon range.
		if (bh.type == HealthType.TYPE_FRIENDLY && bh.MovementHandler is LinearMovementHandler) {
			bh.MaxRange = _specs.range;
		}

		bh.isDamageFromGear = isDamageFromGear;

		if (shootForward && _targetCollider) {
			// Aims along the barrel at the distance of the target collider's centre and at its
			// height, rather than at the target itself.
			Vector3 targetPosition = rotatedTransform.position + rotatedTransform.forward * (_targetCollider.bounds.center - rotatedTransform.position).magnitude;

			targetPosition.y = _targetCollider.bounds.center.y;
			bh.setTarget(targetPosition);
		}
		else if (_attackTargetPosition != Vector3.zero) {
			Vector3 target = _attackTargetPosition;

			// Multi-pellet shots fan out. Shotgun-type weapons stretch each pellet's angle by
			// 0.5–1.5, while a single machine-gun bullet gets a random spread factor from -1 to 1.
			if (_nrOfBullets > 1) {
				float randomSpread = (_specs.id.Equals(WeaponIds.WEAPON_PLAYER_SHOTGUN) || _specs.id.Equals(WeaponIds.WEAPON_PLAYER_ENERGY_SHOTGUN) || _specs.id.Equals(WeaponIds.WEAPON_PLAYER_PLASMA_EMITTER))
					? UnityEngine.Random.Range(0.5f, 1.5f)
					: 1;

				Vector3 rotatedVector = getRotatedVectorWithSpread(i, _nrOfBullets, randomSpread);
				// The rotated vector points backwards, so subtracting it lands 10 units ahead of
				// the shooter along the spread angle.
				target = transform.position - rotatedVector;
				target.y = _attackTargetPosition.y;
			} else {
				if (_specs.id.Equals(WeaponIds.WEAPON_PLAYER_MACHINE_GUN)) {
					float randomSpread = UnityEngine.Random.Range(-1.0f, 1.0f);
					Vector3 rotatedVector = getRotatedVectorWithSpread(i, _nrOfBullets, randomSpread);
					target = transform.position - rotatedVector;
					target.y = _attackTargetPosition.y;
				}
			}
			bh.setTarget(target);
		} else if (!name.Contains("Player")) {
			bh.setTarget(_attackTarget);
		} else {
			SetTargetForPlayerShoot(bh, i, _nrOfBullets);
		}

		if (!isOverheatSystemAvaible) {
			// One round per bullet, so a 5-pellet shot uses 5 rounds.
			_ammo--;
		} else {
			checkOverheat();
		}

		if (attackCallback != null) {
			attackCallback();
		}

		#region ON/OFF Turn On Weapon Muzzle Flash Effect
		if (_isWeaponWithMuzzleFlash && _weaponMuzzleFlash != null && _weaponMuzzleFlashTime > 0) {
			turnOnMuzzleFlashShootEffect();
		}
		#endregion
	}

	private void AddOverheatColorToBullet(BulletHandler bh) {
		if (_specs.heatedColorGradient != null) {
			float heatPercent = _overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature;
			if (bh.RootParticleSystem != null) {
				// Colour follows the heat fraction along the gradient; child particles appear only
				// above 50% heat.
				bh.RootParticleSystem.startColor = _specs.heatedColorGradient.Evaluate(heatPercent);
			}
			if (bh.ChildParticleSystem != null) {
				if (heatPercent > 0.5f) {
					bh.ChildParticleSystem.gameObject.SetActive(true);
				} else {
					bh.ChildParticleSystem.gameObject.SetActive(false);
				}
			}
		}
	}

	private void AddScaleToBullet(BulletHandler bh) {
		if (_specs.heatedScale != null) {
			float heatPercent = _overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature;
			if (bh != null) {
				// The curve value is added to 1, so 0 keeps the start size and 0.5 gives 1.5
				// times.
				bh.transform.localScale = bh.startScale* (_specs.heatedScale.GetValue(heatPercent )+1);
			}
		}
	}

	protected Vector3 getRotatedVectorWithSpread(int nrOfBullet, int _nrOfBullets, float randomSpread = 1) {
		float angle = 0;
		if (_spreadOfFire != null) {
			if (_nrOfBullets > 1)
				angle = randomSpread * nrOfBullet * _spreadOfFire.GetValue(currentAttackDuration) - ((_nrOfBullets - 1) * _spreadOfFire.GetValue(currentAttackDuration) * 0.5f);
			else
				angle = _spreadOfFire.GetValue(currentAttackDuration) * randomSpread;
		}


		Vector3 rotatedVector = Quaternion.Euler(0, angle, 0) * (transform.position - (transform.position + transform.forward * 10));

		return rotatedVector;
	}

	/// <summary>
	/// Only raises IsOverheat at or above the threshold; it does not clear it.
	/// </summary>
	private void checkOverheat() {
		_overheatHandler.SetNewWeaponTemperature();

		if (_overheatHandler.CoolingIndicator) {
			_overheatHandler.CoolingIndicator.fillAmount = Mathf.Clamp(_overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature, 0, 1);
		}

		if (_overheatHandler.WeaponTemperature >= _overheatHandler.OverheatWeaponTemperature) {
			_overheatHandler.IsOverheat = true;
		}
	}

	/// <summary>
	/// Round-robin over barrels, e.g. 3 spawns give 0, 1, 2, 0. It overwrites bulletSpawn, which
	/// the placement and the muzzle flash then use. With an empty array bulletSpawn is left
	/// unchanged.
	/// </summary>
	private void findBulletSpawnPosition() {
		if (bulletSpawns.Length > 0) {
			bulletSpawn = bulletSpawns[_bulletSpawnIndex];
			if (_isWeaponWithMuzzleFlash) {
				_weaponMuzzleFlash.transform.position = bulletSpawn.position;					//W przypadku używania będzie on przypisywany do lufy 
			}

			_bulletSpawnIndex++;

			if (_bulletSpawnIndex > bulletSpawns.Length - 1) {
				_bulletSpawnIndex = 0;
			}
		}
	}

	private float getDistanceToTarget() {
		float distance;
		if (_attackTarget) {
			distance = Vector3.Distance(transform.position, _attackTarget.GetComponent<Collider>().bounds.center);
		} else {
			// -1 marks "no target" for setSpawnPositionToBullet.
			distance = -1f;
		}
		return distance;
	}

	private void setSpawnPositionToBullet(float distance, GameObject bullet) {
		if (_specs.id != WeaponIds.WEAPON_PLAYER_FLAMER) {
			// Targets closer than 3 units use the short spawn when one is set, e.g. distance 2.5
			// picks bulletSpawnShort. The flamer spawns one unit behind bulletSpawn.
			if (distance >= 3f || bulletSpawnShort == null || distance == -1f) {
				bullet.transform.position = ((bulletSpawn == null) ? transform.position + transform.forward : bulletSpawn.position);
			} else {
				bullet.transform.position = ((bulletSpawnShort == null) ? transform.position + transform.forward : bulletSpawnShort.position);
			}
		} else {
			bullet.transform.position = (bulletSpawn.position - transform.forward);
		}
		bullet.transform.localRotation = Quaternion.Euler(Vector3.zero);
	}

	/// <summary>
	/// Override point for how a pooled bullet is initialised.
	/// </summary>
	protected virtual BulletHandler SpawnedEnemyHandlerBullet(float dmg, float bulletForce, GameObject bullet, DamageType type, int number = 0) {
		BulletHandler bh = bullet.GetComponent<BulletHandler>();
		bh.init(_specs.projectileSpeed, bulletForce, dmg, type, this, number);
		return bh;
	}

	/// <summary>
	/// Empty here; reached only for Player-named objects with no object or point target.
	/// </summary>
	protected virtual void SetTargetForPlayerShoot(BulletHandler bh, int nrOfBullet, int _nrOfBullets) {
	}

	private void turnOnMuzzleFlashShootEffect() {
		_weaponMuzzleFlash.SetActive(true);
		StartCoroutine(hideMuzzleFlash());
	}

	IEnumerator hideMuzzleFlash() {
		yield return new WaitForSeconds(_weaponMuzzleFlashTime);

		_weaponMuzzleFlash.SetActive(false);
	}

	/// <summary>
	/// Runs after the contact delay. An empty clip starts a reload instead of firing, which loses
	/// that shot. A clip size of 0 never reloads here.
	/// </summary>
	public override IEnumerator delayedAttack() {
		yield return new WaitForSeconds(_contactDelay);
		
		if (!isOverheatSystemAvaible) {
			if (_ammo <= 0 && _specs.clipSize > 0) {
				if (!_isReloading) {
					startReload();
				}
			} else {
				setForwardTargetIfNull();
				createBullet();

				if (!_isAttackStarted) {
					attackStarted();
				}
			}
		} else {
			if (!_overheatHandler.IsOverheat) {
				setForwardTargetIfNull();
				createBullet();

				if (!_isAttackStarted) {
					attackStarted();
				}
			}
		}
	}

    /// <summary>
    /// Without an object target, aims at a point straight ahead at weapon range.
    /// </summary>
    private void setForwardTargetIfNull() {
		if (_attackTarget == null) {
			Vector3 targetPos = transform.position + transform.forward * getRange();
			setTarget(targetPos);
		}
	}
}
