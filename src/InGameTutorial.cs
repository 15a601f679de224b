/*
 * Runs a step-by-step in-game tutorial as a state machine held in _tutorialState, which LateUpdate
 * dispatches on every frame. Start picks the route: steps 1–24 for the first gameplay session,
 * steps 100–102 for the medkit lesson, or it disables the component once the tutorial is complete.
 * Each step method waits for its condition, such as a distance, a button press, a skill cooldown
 * or an objective change. When the condition is met it shows text, focuses a button and increments
 * the state. Pausing steps freeze the game through stopGame, and a real-time coroutine advances
 * the state; startGame resumes play and re-enables input.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class InGameTutorial : MonoBehaviour
{
	public CameraFollow cameraScript;
	public GameObject    handIndicator;
	public GameObject    joystick;
	public GameObject    joystickTutorialArrow;
	public GameObject    attackButton;	
	public DelayedButton pauseButton;
	/// <summary>
	/// Start parks this tracker at x = 500 during the first tutorial, and moveStickToRun tweens it
	/// back to the safe-area edge.
	/// </summary>
	public RectTransform objectivesTracker;
	public TalkingPortraits talkingPortraits;

	/// <summary>
	/// 0 matches no case, so nothing runs. Cases with an empty body (5, 9, 16, 19, 101) are waiting
	/// states that only stopGameCoroutine or delayStep ends by incrementing. After 24 the state
	/// becomes 25, which matches no case, so the route stops.
	/// </summary>
	protected int _tutorialState = 0;
	protected LevelController _levelController;

	private GameObject _robotFriend;
	private IngameTextHandler _robotFriendText;
	protected GameObject      _player;
	private PlayerHealthHandler _playerHealth;
	private Vector3 _playerInitialPosition;
	private Vector3 _joystickTutorialArrowPosition;
	private Vector3 _joystickPosition;
	private int _attackButtonUseCount = 0;
	/// <summary>
	/// Baseline of getItemUsed for the medkit slot; any later value above it means a medkit was
	/// used after Start.
	/// </summary>
	private int _medkitUseCount = 0;
	/// <summary>
	/// Stays -1 when the health pack is not an active skill; otherwise it is also the slot index
	/// passed to getSlot.
	/// </summary>
	private int _medkitSkillIndex = -1;

	// Nest
	private const float NEST_ACTIVATION_RADIUS = 5.0f;
	private GameObject      _nest;
	private ObjectiveCircle _nestObjectiveCircle;
	/// <summary>
	/// Last known circle state; plantBomb shows a text only when the activation differs from this
	/// value.
	/// </summary>
	private bool            _inTheCircle = false;
	
	/// <summary>
	/// The branch order matters: the first-gameplay route wins over the medkit route. If neither
	/// route applies and the tutorial is not complete, the state stays 0 and only LateUpdate's
	/// lookups and medkit check run.
	/// </summary>
	protected virtual void Start() 
	{
		_levelController = LevelController.Instance;


		// find medkit skill
		_medkitSkillIndex = -1;
		// The loop stops at the first match, so the index is the position of the first health pack
		// among the active skills.
		SkillIds[] skills = GameData.Instance.getActiveSkills();
		for(int i = 0; i < skills.Length; i++)
		{
			if(skills[i] == SkillIds.PLAYER_SKILL_HEALTH_PACK)
			{
				_medkitSkillIndex = i;
				break;
			}
		}

		if(GameData.Instance.tutorialFirstGameplayCompleted == false && GameData.Instance.getSessionLevel() == 0)
		{
			_tutorialState = 1;

			// Slots 0 and 1 stay hidden until showUseGrenade and showTurretButton re-enable them.
			_levelController.getSlot(0).gameObject.SetActive(false);
			_levelController.getSlot(1).gameObject.SetActive(false);
			_levelController.getSlot(1).setSkillDelay(2.5f);
			
			objectivesTracker.anchoredPosition = new Vector2(500, 0);
		}
		else if(GameData.Instance.tutorialMedkitGameplayCompleted == false && _medkitSkillIndex >= 0)
		{
			_tutorialState = 100;
			_medkitUseCount = GameData.Instance.getItemUsed(_medkitSkillIndex);
		}
		else if(GameData.Instance.isTutorialCompleted() == true)
		{
			gameObject.SetActive(false);
		}

		// These cached positions are the anchor the joystick arrow bobs around in moveStickToRun.
		_joystickTutorialArrowPosition = joystickTutorialArrow.transform.position;
		_joystickPosition = joystick.transform.position;

	}

	/// <summary>
	/// Each lookup repeats every frame while its reference is null, so the steps can start once
	/// those objects exist. initMoveStickToRun waits for both the robot friend and the player, and
	/// the later steps of that route use them without null checks.
	/// </summary>
	protected virtual void LateUpdate() 
	{
		if(_nest == null)
		{
			_nest = GameObject.Find("OBJECTIVE_DESTROY_NEST");

			if(_nest)
			{
				_nestObjectiveCircle = _nest.GetComponentInChildren<ObjectiveCircle>();
			}
		}

		if(_robotFriend == null)
		{
			_robotFriend = GameObject.FindGameObjectWithTag("RobotFriend");
			if(_robotFriend)
			{
				_robotFriendText = _robotFriend.GetComponent<IngameTextHandler>();

				// prevent first spawn comment
				_robotFriend.GetComponent<RobotFriendController>().commentDeltaTime = -1.0f;
			}
		}

		if(_player == null)
		{
			_player = GameObject.FindGameObjectWithTag("Player");
			if(_player)
			{
				_playerInitialPosition = _player.transform.position;
				_playerHealth = _player.GetComponent<PlayerHealthHandler>();

				// small damage on the first two missions
				if(GameData.Instance.isTutorialCompleted() == false && GameData.Instance.getHighestCompletedLevel()+1 < 3)
				{
					_playerHealth.setMinHealth(_playerHealth.getMaxHealth() * 0.25f); // set minimum health equal 25% of maximum health
				}

				// first level requires no startup texts
				if(GameData.Instance.getHighestCompletedLevel() == 0)
				{
					_player.GetComponent<IngameTextHandler>().showText(string.Empty);
				}
			}
		}


		// This runs in every state, so using a medkit at any time sets the flag and saves once;
		// after that the first condition is false and nothing is saved again.
		if(GameData.Instance.tutorialMedkitGameplayCompleted == false && _medkitSkillIndex >= 0 && GameData.Instance.getItemUsed(_medkitSkillIndex) > _medkitUseCount)
		{
			GameData.Instance.tutorialMedkitGameplayCompleted = true;
			GameData.Instance.savePlayerData();
		}


		switch(_tutorialState)
		{
		case 1: initMoveStickToRun();break;
		case 2: moveStickToRun();break;


		case 3: followTheArrowIndicator(); break; // steps: 3,4,5
		case 4: ambush(15.0f,1.0f,2.0f,3); break;
		case 5: break;
		case 6: showTapToShot(); break; // steps: 6,7
		case 7: tapToShot(); break;
		case 8: showTurretButton(); break; // steps 8,9,10,11
		case 9: break;
		case 10: placeTurret(); break;
		case 11: enterTheCircle(); break;
		case 12: initEliminateEnemiesFromTheHive(); break; // steps 12,13
		case 13: eliminateEnemiesFromTheHive(); break;
		case 14: plantBomb(); break;


		// Incrementing before starting delayStep makes this case run for one frame only; delayStep
		// then moves 16 to 17 after 3 real seconds.
		case 15: 
			_tutorialState++; 
			StartCoroutine(delayStep(3.0f)); 
			break; // steps 15,16,17,18
		case 16: break;
		case 17: followTheArrowIndicator(); break;
		case 18: ambush(28.0f,3.0f,2.0f,5); break;
		case 19: break;
		case 20: showUseGrenade(); break; // steps 20,21
		case 21: useGrenade(); break;
		case 22: showKillElite(); break; // steps 22,23,24
		case 23: killElite(); break;
		case 24: showLocateTheWarp(); break;

		case 100: showMedkitButton(); break; 
		case 101: break;
		case 102: useMedkit(); break;
		}
	}


	/// <summary>
	/// Does nothing when no hand indicator is assigned.
	/// </summary>
	protected void setHandIndicatorUIPosition(GameObject uiItem, bool hideHand = false)
	{
		if(handIndicator)
		{
			handIndicator.SetActive(true);
			handIndicator.GetComponent<TutorialHandHandler>().setUIPosition(uiItem, hideHand);
		}
	}

	/// <summary>
	/// Slots 0–2 are the skill buttons; attack and all three are toggled together.
	/// </summary>
	private void lockActionButtons()
	{
		attackButton.GetComponent<Button>().interactable = false;

		for(int i=0; i<3; i++)
		{
			_levelController.getSlot(i).setButtonInteractable(false);
		}
	}

	private void unlockActionButtons()
	{
		attackButton.GetComponent<Button>().interactable = true;
		
		for(int i=0; i<3; i++)
		{
			_levelController.getSlot(i).setButtonInteractable(true);
		}
	}

	/// <summary>
	/// Locks everything, then re-enables only the attack button, so the hand indicator's target is
	/// the only usable control.
	/// </summary>
	protected void focusAttackButton()
	{
		lockActionButtons();
		attackButton.GetComponent<Button>().interactable = true;
	}

	private void focusSkillButton(int skillIndex)
	{
		lockActionButtons();
		_levelController.getSlot(skillIndex).setButtonInteractable(true);
	}

	private void initMoveStickToRun()
	{
		if(_robotFriend && _player)
		{
			_tutorialState++;

			showTutorialBar(false);
			talkingPortraits.SetText(Localizer.text("TUTORIAL_MOVE_STICK"));
			joystickTutorialArrow.SetActive(true);


			SWRVE.SendEvent("tutorial.walkingInfo");
			SWRVE.SendUserAttributes(false);
		}
	}

	/// <summary>
	/// The arrow's anchor follows the joystick whenever the joystick moves.
	/// </summary>
	private void moveStickToRun()
	{
		if(_joystickPosition != joystick.transform.position)
		{
			_joystickPosition = joystick.transform.position;
			_joystickTutorialArrowPosition = _joystickPosition;
		}

		// (Time.time * 0.5) % 0.5 climbs from 0 to 0.5 each second, so r rises from 0 to 1 and
		// snaps back. At t = 0.25 s, r = sin(π·0.125) ≈ 0.38.
		float r = 1.0f * Mathf.Sin(Mathf.PI * ((Time.time * 0.5f) % 0.5f));
		float angle = joystickTutorialArrow.transform.eulerAngles.z * Mathf.PI /180.0f;
		
		// (-sin a, cos a) is the arrow's local up direction for a z rotation of a; at 90° the
		// arrow bobs along -x.
		float x = _joystickTutorialArrowPosition.x - r * Mathf.Sin(angle);
		float y = _joystickTutorialArrowPosition.y + r * Mathf.Cos(angle);

		joystickTutorialArrow.transform.position = new Vector3(x, y, _joystickTutorialArrowPosition.z);


		// A squared distance of 2 means about 1.41 units from where the player stood when first
		// found.
		float sqrDist = (_player.transform.position - _playerInitialPosition).sqrMagnitude;
		if(sqrDist > 2.0f)
		{
			_tutorialState++;

			_robotFriendText.hideText();
			joystickTutorialArrow.SetActive(false);

			hideTutorialBar(false);

			// The tracker slides back from x = 500 to the left safe-area inset, using rect
			// positioning.
			Rect safeArea = SafeAreaHelper.ScreenHelper.SafeArea;
			Hashtable hash2 = new Hashtable();
			hash2.Add("easeType", iTween.EaseType.easeInSine);
			hash2.Add("x", -safeArea.x);
			hash2.Add("time", 1.0f);
			hash2.Add("isrect", true);
			    
			iTween.MoveTo(objectivesTracker.gameObject, hash2);


			SWRVE.SendEvent("tutorial.walkingStick");
			SWRVE.SendUserAttributes(false);
		}
	}

	private void followTheArrowIndicator()
	{
		_tutorialState++;

		_robotFriendText.showText(Localizer.text("TUTORIAL_FOLLOW_ARROW"), 0.0f);
	}

	/// <summary>
	/// Each enemy is placed by sweeping angles from the player's forward in 10° steps, starting at
	/// startAngle, at distance spawnRadius × distaneToPlayer. It sphere-casts down from 20 units
	/// above and accepts only hits on the TerrainPlane layer. A full failed sweep adds 1 to
	/// spawnRadius and sweeps again. Example: ambush(15,1,2,3) spawns 3 enemies starting 2 units
	/// out.
	/// </summary>
	private IEnumerator spawnEnemies(int numEnemies, float spawnRadius, float distaneToPlayer)
	{
		int startAngle = 0;
		float enemyRadius = 0;
		int enemyLayer = LayerMask.NameToLayer("TerrainPlane");

		Vector3 spawnPoint;


		for(int i = 0; i < numEnemies; i++)
		{
			GameObject go = EnemyConfig.getFromPool(EnemyIds.ENEMY_DESERT_INFANTRY);
			// The enemy radius is measured once, from the first pooled enemy's collider, as the
			// larger of its x and z bounds.
			if(enemyRadius == 0)
			{
				Collider col = go.GetComponent<Collider>();
				if(col)
				{
					enemyRadius = col.bounds.size.x;
					if(col.bounds.size.z > enemyRadius)
						enemyRadius = col.bounds.size.z;
				}
			}
			
			
			
			spawnPoint = Vector3.zero;
			
			for(int spawnAngle = startAngle; spawnAngle <= 360; spawnAngle += 10)
			{
				spawnPoint = _player.transform.position + Quaternion.AngleAxis(spawnAngle, Vector3.up) *  _player.transform.forward * spawnRadius * distaneToPlayer + Vector3.up * 20.0f;
				
				RaycastHit hit;
				if(Physics.SphereCast(spawnPoint, 1.0f + enemyRadius, -Vector3.up, out hit) && hit.collider.gameObject.layer == enemyLayer)
				{
					spawnPoint = hit.point;
					
					startAngle += 10; // this prevent enemies to spawn too near
					break;
				}
				else if(spawnAngle == 360)
				{
					spawnRadius+= 1.0f;
					spawnAngle = startAngle;
				}
			}
			
			
			if(go)
			{
				GameData.Instance.IncreaseEnemySpawnCount();

				go.transform.position = spawnPoint;
				// WaitForSeconds follows Time.timeScale; 3 spawns take 0.15 s of game time, well
				// inside the 1 real second before stopGame freezes the game.
				yield return new WaitForSeconds(0.05f);
			}
		}
	}

	/// <summary>
	/// Like spawnEnemies, but the sweep covers only 0–40° in 5° steps. Each failed sweep shrinks
	/// spawnRadius by 0.1 and restarts at 0°, so the enemies bunch in front of the player. Example:
	/// ambush(28,3,2,5) starts at 2 × 3 = 6 units, and each failed sweep brings the distance 0.3
	/// closer.
	/// </summary>
	private IEnumerator spawnEnemiesForGranade(int numEnemies, float spawnRadius, float distaneToPlayer)
	{
		int startAngle = 0;
		float enemyRadius = 0;
		int enemyLayer = LayerMask.NameToLayer("TerrainPlane");
		
		Vector3 spawnPoint;

		
		for(int i = 0; i < numEnemies; i++)
		{
			GameObject go = EnemyConfig.getFromPool(EnemyIds.ENEMY_DESERT_INFANTRY);
			if(enemyRadius == 0)
			{
				Collider col = go.GetComponent<Collider>();
				if(col)
				{
					enemyRadius = col.bounds.size.x;
					if(col.bounds.size.z > enemyRadius)
						enemyRadius = col.bounds.size.z;
				}
			}
			
			
			
			spawnPoint = Vector3.zero;
			
			for(int spawnAngle = startAngle; spawnAngle <= 40; spawnAngle += 5)
			{
				spawnPoint = _player.transform.position + Quaternion.AngleAxis(spawnAngle, Vector3.up) *  _player.transform.forward * distaneToPlayer * spawnRadius + Vector3.up * 20.0f;
	
				RaycastHit hit;
				if(Physics.SphereCast(spawnPoint, enemyRadius, -Vector3.up, out hit) && hit.collider.gameObject.layer == enemyLayer)
				{
					spawnPoint = hit.point;
					
					startAngle += 5; // this prevent enemies to spawn too near
					break;
				}
				else if(spawnAngle == 40)
				{
					spawnRadius -= 0.1f;
					startAngle = 0;

					spawnAngle = startAngle;
				}
			}
			
			
			if(go)
			{
				GameData.Instance.IncreaseEnemySpawnCount();
				// The pool hands back enemies killed earlier, so each one is healed for its new life.
				go.GetComponent<HealthHandler>().reset();

				go.transform.position = spawnPoint;
				yield return new WaitForSeconds(0.05f);
			}
		}
	}

	/// <summary>
	/// t runs 0→1 with easing 1−cos(tπ/2). At t = 1, yOffset goes from 17.5 to 12.5 and xOffset
	/// from −12.5 to −8.5; at t = 0.5 they are about 16.04 and −11.33.
	/// </summary>
	private void cameraTween(float t)
	{
		cameraScript.yOffset = 17.5f - (1.0f - Mathf.Cos(t * Mathf.PI * 0.5f)) * 5.0f;
		cameraScript.xOffset = -12.5f + (1.0f - Mathf.Cos(t * Mathf.PI * 0.5f)) * 4.0f;
	}
	
	/// <summary>
	/// iTween.Stop cancels any running zoom on this object so the new tween does not fight a
	/// previous one.
	/// </summary>
	protected void showTutorialBar(bool cameraZoom = true)
	{
		_robotFriendText.showText(string.Empty);

		iTween.Stop(gameObject);

		if(cameraZoom)
		{
			iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.66f, "onupdate", "cameraTween" ));
		}
		talkingPortraits.ShowTalkingHead();
	}
	
	protected void hideTutorialBar(bool cameraZoom = true)
	{
		iTween.Stop(gameObject);

		if(cameraZoom)
		{
			iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.66f, "onupdate", "cameraTween" ));
		}
		talkingPortraits.HideTalkingHead(1.0f);
	}

	/// <summary>
	/// The wait uses real time, so it still ends when the time scale changes. The increment after
	/// freezing is what ends waiting states 5, 9, 19 and 101.
	/// </summary>
	private IEnumerator stopGameCoroutine(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		Time.timeScale = 0;
		_tutorialState++;
	}
	
	/// <summary>
	/// The pause button stays disabled from this call until startGame re-enables it.
	/// </summary>
	protected void stopGame(float delay = 0f)
	{
		pauseButton.interactable = false;
		StartCoroutine(stopGameCoroutine(delay));
	}

	/// <summary>
	/// Counterpart of stopGame: re-enables the player, hides the hand and restores normal time.
	/// </summary>
	protected void startGame()
	{
		_player.GetComponent<PlayerController>().enablePlayer();
		handIndicator.SetActive(false);

		Time.timeScale = 1;
		pauseButton.interactable = true;
	}

	/// <summary>
	/// Returns a squared distance. If the nest is not found, 99999 exceeds every threshold used
	/// here, so the steps that depend on it keep waiting.
	/// </summary>
	private float distanceToNest()
	{
		if(_nest)
		{
			return (_player.transform.position - _nest.transform.position).sqrMagnitude;
		}

		return 99999.0f; // HUGE VALUE
	}

	private float distanceToCurrentObjective()
	{
		GameObject go = MissionController.Instance.getCurrentObjectiveGameObject();
		if(go)
		{
			return (_player.transform.position - go.transform.position).sqrMagnitude;
		}

		return 99999.0f;
	}

	/// <summary>
	/// A negative distanceToObjective triggers at once; otherwise the squared distance is compared,
	/// e.g. 15 gives 225. The text and spawner are chosen by the incremented state: the call from
	/// case 4 yields 5, the call from 18 yields 19. stopGame(1) then freezes the game after 1 real
	/// second and advances to 6 or 20.
	/// </summary>
	private void ambush(float distanceToObjective, float distanceToPlayer, float spawnRadius, int numEnemies)
	{

		if(distanceToObjective < 0.0f || distanceToCurrentObjective() < distanceToObjective * distanceToObjective)
		{
			_tutorialState++;

			
			showTutorialBar(true);
			
			float pause = 1.0f;
			if(_tutorialState == 5)
			{
				talkingPortraits.SetText(Localizer.text("TUTORIAL_HOLD_TO_SHOT"));
				StartCoroutine(spawnEnemies(numEnemies, spawnRadius, distanceToPlayer));
			}

			if(_tutorialState == 19)
			{
				talkingPortraits.SetText(Localizer.text("TUTORIAL_USE_GRENADE"));
				StartCoroutine(spawnEnemiesForGranade(numEnemies, spawnRadius, distanceToPlayer));
				pause = 1.0f;
			}


			_player.GetComponent<PlayerController>().disablePlayer();
			_player.GetComponent<AttackHandler>().preventAttacks = false;
			
			if(_tutorialState == 5)
			{
				SWRVE.SendEvent("tutorial.shot");
				SWRVE.SendUserAttributes(false);
			}

			stopGame(pause);
		}
	}

	private void showTapToShot()
	{
		_tutorialState++;
		
		
		// A snapshot of the click count, so tapToShot advances on the first click after this
		// point.
		_attackButtonUseCount = attackButton.GetComponent<AttackButton>().getClickCount();
		setHandIndicatorUIPosition(attackButton);
		focusAttackButton();
	}

	private void tapToShot()
	{
		if(attackButton.GetComponent<AttackButton>().getClickCount() > _attackButtonUseCount)
		{
			_tutorialState++;

			startGame();
			hideTutorialBar();
			unlockActionButtons();

			_robotFriendText.showText(Localizer.text("TUTORIAL_FOLLOW_ARROW"), 0.0f);
			
			SWRVE.SendEvent("tutorial.enemies1");
			SWRVE.SendUserAttributes(false);
		}
	}

	private void showUseGrenade()
	{
		_tutorialState++;


		_levelController.getSlot(0).gameObject.SetActive(true);
		setHandIndicatorUIPosition(_levelController.getSlot(0).gameObject);
		focusSkillButton(0);
		
		SWRVE.SendEvent("tutorial.enemies2");
		SWRVE.SendUserAttributes(false);

		SWRVE.SendEvent("tutorial.granadeInfo");
		SWRVE.SendUserAttributes(false);
	}

	private void useGrenade()
	{
		// The slot entering cooldown is taken as proof that the grenade was thrown.
		if(_levelController.getSlot(0).isInCooldown())
		{
			_tutorialState++;
			
			startGame();
			hideTutorialBar();
			unlockActionButtons();
			
			SWRVE.SendEvent("tutorial.granadeTap");
			SWRVE.SendUserAttributes(false);
		}
	}

	private void enterTheCircle()
	{
		_tutorialState++;
		
		_robotFriendText.showText(Localizer.text("TUTORIAL_ENTER_THE_CIRCLE"), 0.0f);
		
		SWRVE.SendEvent("tutorial.objectiveInfo");
		SWRVE.SendUserAttributes(false);
	}

	private void initEliminateEnemiesFromTheHive()
	{
		// Waits until the player has activated the nest's objective circle.
		if(_nestObjectiveCircle.isActivated())
		{
			_tutorialState++;
			
			_robotFriendText.showText(string.Empty, 0.0f);

			
			SWRVE.SendEvent("tutorial.objectiveCircle");
			SWRVE.SendUserAttributes(false);
		}
	}

	private void eliminateEnemiesFromTheHive()
	{
		if(MissionController.Instance.getCurrentObjectiveProgress() >= 1.0f)
		{
			_tutorialState++;

			_robotFriendText.showText(string.Empty);

			// Storing the opposite of the current activation makes plantBomb show exactly one
			// message on its first frame: stay-in if the circle is active, plant-bomb if it is
			// not.
			_inTheCircle = (_nestObjectiveCircle.isActivated() == false);


			SWRVE.SendEvent("tutorial.enemyHiveKilled");
			SWRVE.SendUserAttributes(false);

			
			SWRVE.SendEvent("tutorial.objective1Done");
			SWRVE.SendUserAttributes(false);
		}
	}

	private void plantBomb()
	{
		// check if player planted a bomb
		if(GameObject.Find("bomb(Clone)"))
		{
			_tutorialState++;

			_robotFriendText.showText(string.Empty);
		}


		if(_nestObjectiveCircle.isActivated())
		{
			if(_inTheCircle == false)
			{
				_robotFriendText.showText(Localizer.text("TUTORIAL_STAY_IN"), 0.0f);
			}

			_inTheCircle = true;
		}
		else
		{
			if(_inTheCircle == true)
			{
				_robotFriendText.showText(Localizer.text("TUTORIAL_PLANT_BOMB"), 0.0f);
			}
			
			_inTheCircle = false;
		}
	}

	private void showTurretButton()
	{
		float activateDistance = 7.0f;
		// 7 units compared as a square, against 49.
		if(distanceToNest() < activateDistance * activateDistance)
		{
			_tutorialState++;
			showTutorialBar(true);
			talkingPortraits.SetText(Localizer.text("TUTORIAL_TAP_TO_DEPLOY_TURRET"));

			_levelController.getSlot(1).gameObject.SetActive(true);
			setHandIndicatorUIPosition(_levelController.getSlot(1).gameObject); // Move it to turret
			focusSkillButton(1);

			// disable stuff
			_player.GetComponent<PlayerController>().disablePlayer();
			_player.GetComponent<AttackHandler>().preventAttacks = false;

			SWRVE.SendEvent("tutorial.turretInfo");
			SWRVE.SendUserAttributes(false);

			stopGame(1.0f);
		}
	}

	private void placeTurret()
	{
		// Advances once slot 1 reports exactly one placed instance.
		if(_levelController.getSlot(1).getInstanceCount() == 1)
		{
			_tutorialState++;
			
			startGame();
			hideTutorialBar();
			unlockActionButtons();
			
			SWRVE.SendEvent("tutorial.turretTap");
			SWRVE.SendUserAttributes(false);
		}
	}

	/// <summary>
	/// Real-time wait, so the step still advances if the time scale is not 1.
	/// </summary>
	private IEnumerator delayStep(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		_tutorialState++;
	}

	private void showKillElite()
	{
		_tutorialState++;
		
		
		_robotFriendText.showText(Localizer.text("TUTORIAL_KILL_THE_ELITE"), 0.0f);
		SWRVE.SendEvent("tutorial.elite_info");
		SWRVE.SendUserAttributes(false);
	}

	private void killElite()
	{
		// Advances as soon as the current objective is no longer the elite kill, whatever it
		// changed to.
		if(MissionController.Instance.getCurrentObjectiveName() != "OBJECTIVE_KILL_ELITE")
		{
			_tutorialState++;
			
			_robotFriendText.showText(string.Empty);
			
			SWRVE.SendEvent("tutorial.objective2Done");
			SWRVE.SendUserAttributes(false);
		}
	}

	private void showLocateTheWarp()
	{
		_tutorialState++;
		
		_robotFriendText.showText(Localizer.text("TUTORIAL_LOCATE_WARP"), 0.0f);
	}


	/// <summary>
	/// Triggers only while the player is alive and below 80% health, e.g. 79 of 100. It never
	/// triggers if a medkit was already used after Start.
	/// </summary>
	private void showMedkitButton()
	{
		if(_medkitSkillIndex < 0)
			return;

		if(GameData.Instance.getItemUsed(_medkitSkillIndex) > _medkitUseCount)
			return;

		if(_playerHealth && _playerHealth.getHealth() > 0 && _playerHealth.getHealthPercentage() < 0.8f)
		{
			_tutorialState++;
			showTutorialBar(true);
			talkingPortraits.SetText(Localizer.text("TUTORIAL_USE_MEDKIT"));

			_levelController.getSlot(_medkitSkillIndex).gameObject.SetActive(true);
			setHandIndicatorUIPosition(_levelController.getSlot(_medkitSkillIndex).gameObject);
			focusSkillButton(_medkitSkillIndex);

			// disable stuff
			_player.GetComponent<PlayerController>().disablePlayer();
			_player.GetComponent<AttackHandler>().preventAttacks = false;

			// hit effect
			_playerHealth.setHitEffectIntensity(0.5f);

			stopGame(1.0f);
		}
	}

	private void useMedkit()
	{
		// The medkit slot entering cooldown is taken as proof that it was used; the hit effect set
		// in showMedkitButton is cleared before play resumes.
		if(_levelController.getSlot(_medkitSkillIndex).isInCooldown())
		{
			_tutorialState++;
			
			// disable hit effect
			_playerHealth.setHitEffectIntensity(0);


			startGame();
			hideTutorialBar();
			unlockActionButtons();
		}
	}

}
