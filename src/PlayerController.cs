/*
 * Drives the player character from the state of its shooting, health, status and movement
 * components. Start registers debug console commands and caches components. It switches off every
 * child collider except the root one, applies god mode, and registers the player with the level.
 * Each Update, unless disabled, picks and drops targets, sets the look target, and writes the Fire
 * or Fire_shotgun animator float, depending on the weapon. On death, Update disables the player,
 * turns it into a ragdoll and, if end results are shown, ends the game after 3.5 s. respawnPlayer
 * undoes the ragdoll state and enables the player again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;
using UnityEngine.UI;

[RequireComponent(typeof(HealthHandler))]
[RequireComponent(typeof(ShootingHandler))]

public class PlayerController : MonoBehaviour {

	public GameObject respawnEffect;

	private ShootingHandler _attackHandler;
	private MovementHandler _movementHandler;
	private ThirdPersonCharacter _character;
	private StatusEffectHandler _statusHandler;
	private HealthHandler _healthHandler;
	public LevelController levelController;
	private SoundSpecs _footsteps;
	private Collider _collider;

	private Collider[] _allColliders;

	private bool _isDisabled;

	public GameObject standaloneGun;
	public GameObject heldGun;

	public GameObject joystick;

	public GameObject playerNameBillboarder;
	public Text playerNameText;

	private bool _autoTargeting;
	private float _lastLookTargetTime;

	private bool _showEndResults = true;

	// Use this for initialization
	void Start ()
	{
		ConsoleCommandManager.RegisterConsoleCommand("debugswitchcontrols", switchControls, "Switching player's controls");
		ConsoleCommandManager.RegisterConsoleCommand("debugswitchcontrolstotype", switchControlsToType, "Switchting player's controls to given type [1, 2 or 3]");
		
		ConsoleCommandManager.RegisterConsoleCommand("changecoinsrange", changeCoinsAttractRange, "Changing range between pioneer and coins needed to attract coins");

		ConsoleCommandManager.RegisterConsoleCommand("mobs", spawnEnemies, "Spawning x enemies around you");
		
		_attackHandler = GetComponent<ShootingHandler>();
		_movementHandler = GetComponent<MovementHandler>();
		_character = GetComponent<ThirdPersonCharacter>();
		_statusHandler = GetComponent<StatusEffectHandler>();
		_healthHandler = GetComponent<HealthHandler>();
		// The footstep sound comes from the footSteps id in the level specs of the current session
		// planet.
		_footsteps = ListConfig<SoundSpecs, SoundIds>.getSpecs(ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).footSteps);
		_collider = GetComponent<Collider>();

		_isDisabled = false;

		// gathers all colliders in its children, including its own
		_allColliders = GetComponentsInChildren<Collider>();
		// Child colliders stay off while alive, leaving only the root collider for movement.
		// GetComponentsInChildren includes the root, so it is switched back on right after.
		foreach (Collider c in _allColliders)
		{
			c.enabled = false;
		}
		_collider.enabled = true;

		_healthHandler.setGodMode(ConsoleManager.Instance.godMode);
		
		LevelController.Instance.registerPlayer(this.gameObject);
	}

	// Update is called once per frame
	void Update ()
	{
		if (_isDisabled)
		{
			return;
		}
		
		// While staggered, the character is stopped every frame.
		if (_statusHandler.isEffectActive(StatusEffectIds.STATUS_STAGGERED))
		{
			_character.Stop();
		}
		
		if (_attackHandler.getTarget() != null)
		{
			// This timestamp keeps the look target for 0.2 s after the target is lost; see the
			// check below.
			_lastLookTargetTime = Time.time;
			_character.setLookTarget(_attackHandler.getTarget());
			// With a target but unable to fire (attacks blocked, reloading or out of range), the
			// fire float goes to 0. Only the float matching the current weapon is written.
			if(_attackHandler.allowAttack == false || _attackHandler.isReloading() || _attackHandler.isInAttackRange() == false)
			{
				if(_attackHandler.weaponId != WeaponIds.WEAPON_PLAYER_SHOTGUN)
				{
					_character.m_Animator.SetFloat("Fire", 0); //standing animation
				}
				else
                {
					_character.m_Animator.SetFloat("Fire_shotgun", 0); //standing animation
				}
			}
			else if(_attackHandler.weaponId != WeaponIds.WEAPON_PLAYER_SHOTGUN)
			{
				_character.m_Animator.SetFloat("Fire", 1);
			}
            else
            {
				_character.m_Animator.SetFloat("Fire_shotgun", 1);
			}
		}
		
		// Auto-targeting runs either when enabled by setAutoTargeting or under the auto-attack
		// control scheme. It only fills an empty target and never replaces one while firing.
		if (_autoTargeting || GameData.Instance.getControlsType() == ControlsType.CONTROLS_STICK_AUTO_ATTACK)
		{
			if (_attackHandler.isTargetingAllowed() && _attackHandler.getTarget() == null && _attackHandler.isFiring() == false)
			{
				_attackHandler.setClosestTarget();
			}
		}
		// Targets that leave attack range are dropped, even one chosen just above this frame.
		if (_attackHandler.getTarget() != null && _attackHandler.isInAttackRange() == false)
		{
			_attackHandler.setTarget(null);
		}
		if (_attackHandler.enabled == false || _attackHandler.preventAttacks || _attackHandler.getTarget() == null)
		{
			// The look target is cleared only after 0.2 s without a target, so a brief loss of
			// target does not snap the head away.
			if (Time.time >= _lastLookTargetTime + 0.2f)
			{
				_character.setLookTarget(null);
			}
			if(_attackHandler.weaponId != WeaponIds.WEAPON_PLAYER_SHOTGUN)
			{
				_character.m_Animator.SetFloat("Fire", 0);
			}
			else
            {
				_character.m_Animator.SetFloat("Fire_shotgun", 0);
			}
		}
		
		// Runs last among the fire checks, so firing wins over any 0 written earlier in the same
		// frame.
		if (_attackHandler.isFiring() && !_attackHandler.isReloading())
		{
			if(_attackHandler.weaponId != WeaponIds.WEAPON_PLAYER_SHOTGUN)
			{
				_character.m_Animator.SetFloat("Fire", 1);
			}
			else
            {
				_character.m_Animator.SetFloat("Fire_shotgun", 1);
			}
		}
		
		// disablePlayer sets _isDisabled, so Update returns early from the next frame on. This
		// death block therefore runs once per death.
		if (_healthHandler.isDead())
		{
			disablePlayer();
			setAsRagdoll();
			if(_showEndResults)
			{
				StartCoroutine(callEndGame());
			}
			AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_DEATH);
		}
	}
	
	/// <summary>
	/// Waits delay seconds, then calls the public overload.
	/// </summary>
	private IEnumerator respawnPlayer(float delay, Vector3 spawnPosition)
	{
		yield return new WaitForSeconds(delay);
		
		respawnPlayer(spawnPosition);
	}
	
	/// <summary>
	/// Resets health and shooting, returns the colliders to the alive layout used in Start, makes
	/// the body non-kinematic, and turns the animator and held gun back on. It then moves the
	/// player and enables it.
	/// </summary>
	public void respawnPlayer(Vector3 spawnPosition)
	{
		_healthHandler.enabled = true;
		_healthHandler.reset();
		_healthHandler.healthBarRoot.SetActive(true);
		_attackHandler.reset();
		
		// gathers all colliders in its children, including its own
		_allColliders = GetComponentsInChildren<Collider>();
		foreach (Collider c in _allColliders)
		{
			c.enabled = false;
		}
		_collider.enabled = true;
		
		GetComponent<Rigidbody>().isKinematic = false;

		GetComponent<Animator>().enabled = true;
		
		heldGun.SetActive(true);
		standaloneGun.SetActive(false);
		
		transform.position = spawnPosition;
		enablePlayer();

		// With a respawn effect, the object is deactivated right after being passed to
		// activateObject with 1.
		if (respawnEffect)
		{
			GameObject fxRespawn = Instantiate(respawnEffect);
			fxRespawn.transform.position = spawnPosition;
			LevelController.Instance.activateObject(this.gameObject, 1);
			this.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Enables every collider, gives each one's Rigidbody an upward velocity plus the fatal damage
	/// direction, and freezes the root body. The loop reads a Rigidbody on every collider. The
	/// dropped gun copies the held gun's pose before the two swap visibility.
	/// </summary>
	public void setAsRagdoll()
	{
		_allColliders = GetComponentsInChildren<Collider>();
		foreach (Collider c in _allColliders)
		{
			c.enabled = true;
			c.GetComponent<Rigidbody>().velocity = Vector3.up * 2 + GetComponent<PlayerHealthHandler>().fatalDamageDirection.normalized * 3;
		}
		_collider.enabled = false;
		GetComponent<Rigidbody>().isKinematic = true;
		
		GetComponent<Animator>().enabled = false;

		standaloneGun.transform.position = heldGun.transform.position;
		standaloneGun.transform.rotation = heldGun.transform.rotation;
		
		heldGun.SetActive(false);
		standaloneGun.SetActive(true);
	}
	
	/// <summary>
	/// Animation event: a footstep plays only for clips weighted above 0.5, so blended-out clips
	/// stay silent.
	/// </summary>
	public void playerTookStep(AnimationEvent evt)
	{
		if (evt.animatorClipInfo.weight > 0.5f)
		{
			AudioManager.Instance.playSound(_footsteps);
		}
	}

	/// <summary>
	/// Each component is null-checked before use. All four animator floats are zeroed so the
	/// character stands still.
	/// </summary>
	public void disablePlayer()
	{
		_isDisabled = true;

		if(_attackHandler)
		{
			_attackHandler.setTarget(null);
			_attackHandler.preventAttacks = true;
		}
		if(_movementHandler)
		{
			_movementHandler.enabled = false;
			_movementHandler.setTarget(null);
		}
		if(_statusHandler)
		{
			_statusHandler.enabled = false;
		}
		if(_character)
		{
			_character.Stop();
			_character.m_Animator.SetFloat("Fire", 0);
			_character.m_Animator.SetFloat("Fire_shotgun", 0);
			_character.m_Animator.SetFloat("Forward", 0);
			_character.m_Animator.SetFloat("Turn", 0);
		}
	}

	private IEnumerator callEndGame()
	{
		yield return new WaitForSeconds(3.5f);
		levelController.endGame(0);
	}
	
	/// <summary>
	/// Re-enables only the attack, movement and status components. Targets and preventAttacks are
	/// left as they are.
	/// </summary>
	public void enablePlayer()
	{
		_isDisabled = false;
		
		_attackHandler.enabled = true;
		_movementHandler.enabled = true;
		_statusHandler.enabled = true;
	}
	
	private GameObject findTarget()
	{	
		// Searches from the collider centre for hostiles within the current weapon range.
		GameObject t = LevelInfo.Instance.findClosestPriorityAdjusted (_collider.bounds.center, true, HealthType.TYPE_HOSTILE, _attackHandler.getRange());
		return t;
	}
	
	private void switchControls()
	{
		// Cycles TAP → STICK_ATTACK_BUTTON → STICK_AUTO_ATTACK → TAP; any other value is left as
		// is.
		switch(GameData.Instance.getControlsType())
		{
			case ControlsType.CONTROLS_TAP:
				GameData.Instance.setControlsType(ControlsType.CONTROLS_STICK_ATTACK_BUTTON);
				break;
			case ControlsType.CONTROLS_STICK_ATTACK_BUTTON:
				GameData.Instance.setControlsType(ControlsType.CONTROLS_STICK_AUTO_ATTACK);
				break;
			case ControlsType.CONTROLS_STICK_AUTO_ATTACK:
				GameData.Instance.setControlsType(ControlsType.CONTROLS_TAP);
				break;
		}
	}
	
	private void switchControlsToType(string type)
	{
		// The argument is a 1-based index into Enum.GetValues, so "1" picks the first value.
		// Non-numeric text throws FormatException, and an index out of range throws
		// IndexOutOfRangeException.
		GameData.Instance.setControlsType((ControlsType)System.Enum.GetValues(typeof(ControlsType)).GetValue(System.Int32.Parse(type) - 1));
	}

	private void changeCoinsAttractRange(string range)
	{
		// float.Parse throws on text that is not a number.
		CollectibleHandler.ATTRACT_DISTANCE = float.Parse(range);
	}
	
	public void RecordCollectible(GameCurrency currency, int amount, CoinsSources coinSource)
	{
		GameData.Instance.recordCollectible(currency, amount, coinSource);
	}

	public float GetPlayerSpeed()
	{
		return _character.GetSpeed();
	}

	public float GetPlayerForwarAmount()
	{
		// Only the sign is returned: 1 for zero or forward, -1 for backward.
		float forwardAmountSign = _character.GetForwardAmount() >= 0 ? 1 : -1;
		return forwardAmountSign;
	}

	public Vector3 GetPlayerMovementVector()
	{
		return _character.getMovementVector();
	}
	
    private void spawnEnemies(string enemiesNumber)
    {
        int enemyNumber = int.Parse(enemiesNumber);
        for (int i = 0; i < enemyNumber; i++)
        {
            // Enemies spread evenly on a circle of radius 4 around a point one unit ahead.
            // Example: 4 enemies land at 0°, 90°, 180° and 270°. With 0, the loop body never runs.
            Vector3 rotation = Quaternion.AngleAxis(i * (360f / enemyNumber), Vector3.up) * Vector3.forward * 4;
            GameObject enemy = EnemyConfig.getFromPool(EnemyIds.ENEMY_DESERT_INFANTRY);
            // The pool may return nothing, and that enemy is then skipped.
            if(enemy)
            {
                enemy.transform.position = this.transform.position + transform.forward + rotation;
            }
        }
    }
	
	public void setAutoTargeting(bool enabled)
	{
		_autoTargeting = enabled;
	}

	public void setShowingEndResults(bool enabled)
    {
		_showEndResults = enabled;
    }

	public void setPlayerName(string name)
    {
		// An empty name hides the name billboard.
		playerNameBillboarder.SetActive(name != string.Empty);
		playerNameText.text = name;
    }

	public void setPlayerColor(int colorIndex)
	{
		GameObject model = GetComponent<PlayerLevelupHandler>().getPioneerModel();
		if(model)
        {
			// colorIndex & 15 keeps 0–15, and each step moves the texture V offset by 1/16.
			// Example: 18 → 2 → 0.125.
			float offset = 0.0625f * (colorIndex & 15);
			model.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTextureOffset = new Vector2(0, offset);
		}
	}

    public void OnDrawGizmosSelected()
    {
		// Draws the attack range only once Start has cached the shooting handler.
		if(_attackHandler != null)
        {
			Gizmos.DrawWireSphere(transform.position, _attackHandler.getSpecs().range);
		}
    }
}
