using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mission controller. Tracks mission progress and completion.
/// </summary>
public class MissionController : MonoBehaviour
{
	/// <summary>
	/// Instance of mission controller.
	/// </summary>
	private static MissionController _instance;

	/// <summary>
	/// Dictionary with available (not allocated) objective colors.
	/// </summary>
	protected Dictionary<Color, bool> availableObjectiveColors;


	/// <summary>
	/// Gets the instance of mission controller.
	/// </summary>
	/// <value>The instance.</value>
	public static MissionController Instance
	{
		// Resolved lazily on first access and cached. FindObjectOfType returns null when no active
		// MissionController exists, so callers can get null.
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<MissionController>();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Event that is triggered when objective status is changed.
	/// </summary>
	public event Action ObjectivesStatusChanged;
	

	/// <summary>
	/// Is event ObjectivesStatusChanged not null.
	/// </summary>
	/// <returns><c>true</c>, if getting ObjectivesStatusChanged not null, <c>false</c> otherwise.</returns>
	protected bool IsGetObjectivesStatusChangedNotNull()
	{
		return ObjectivesStatusChanged != null;
	}

	/// <summary>
	/// Throws the objectives status changed event.
	/// </summary>
	protected virtual void OnObjectivesStatusChanged()
	{
		if (ObjectivesStatusChanged != null)
		{
			ObjectivesStatusChanged ();
		}
	}

	/// <summary>
	/// OT: Called on script instance discovery.
	/// </summary>
	protected virtual void Start()
	{
		// The mission has to be fetched first: every later step in Start reads _currentMission.
		_currentMission = GameData.Instance.GetCurrentMission();

		// Every mandatory colour starts free. A colour listed twice in MandatoryObjectivesColors
		// makes Add throw here.
		availableObjectiveColors = new Dictionary<Color, bool>();

		for(int i = 0; i < MandatoryObjectivesColors.Count; i++)
		{
			availableObjectiveColors.Add(MandatoryObjectivesColors[i], true);
		}

		Vector3 playerBeaconPosition = LevelController.Instance.playerBeacon.transform.position;

		// Zeroing y puts objectives without their own spawn position on the ground plane under the
		// beacon, not at the beacon's height.
		playerBeaconPosition.y = 0;

		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			GameObject objectiveGameObject = _currentMission.Objectives[i].ObjectiveGameObject;
			if(_currentMission.Objectives[i].Handler.HasSpawnPosition())
			{
				objectiveGameObject.transform.position = LevelController.Instance.FindSpawnPosition(SpawnType.SPAWN_OBJECTIVE);
			}
			else
			{
				objectiveGameObject.transform.position = playerBeaconPosition;
			}
		}

		//Link objectives with their dependency.
		for(int i = 0; i < _currentMission.ObjectivesDependencies.Count; i++)
		{
			ObjectiveDependency objectiveDependency = _currentMission.ObjectivesDependencies[i];
			int parentInex = objectiveDependency.ParentIndex;

			int childIndex = _currentMission.ObjectivesDependencies[i].ChildIndex;
			_currentMission.Objectives[childIndex].ParentObjectives.Add(parentInex);
		}

		updateMissionsStatus();

		int level = GameData.Instance.getSessionLevel();
		bool isBossLevel = GameData.Instance.isBossLevel(level);
		if (isBossLevel)
		{
			BossHealthUI.SetActive(true);

			// The name lookup gets level + 1; for example, session level 4 asks for the boss name
			// of index 5.
			BossHealthUI.GetComponentInChildren<Text>().text = GetBossName(level + 1);

			ObjectivesTracker.SetActive(true);
		}
		else 
		{ 
			// Only this branch checks BossHealthUI for null; the boss branch expects it to be
			// assigned.
			if (BossHealthUI != null)
			{
				BossHealthUI.SetActive(false);
			}
			ObjectivesTracker.SetActive(true);
		}
	}

	/// <summary>
	/// Gets the index of the objective by objective handler.
	/// </summary>
	/// <returns>The objective id.</returns>
	/// <param name="objectiveHandler">Objective handler.</param>
	protected int getObjectiveSettingsIndex(IObjectiveHandler objectiveHandler)
	{
		// Matches by handler reference and returns -1 for a handler not in this mission.
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(_currentMission.Objectives[i].Handler == objectiveHandler)
			{
				return i;
			}
		}

		return -1;
	}

	public static string GetBossName(int levelIndex, bool localize = true)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		return campaign.GetBossName(levelIndex, localize);
	}

	/// <summary>
	/// Gets the current objective's GameObject.
	/// </summary>
	/// <returns>The current objective's GameObject.</returns>
	public GameObject getCurrentObjectiveGameObject()
	{
		// List order decides: the first active, unfinished objective wins even when several are
		// running.
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(_currentMission.Objectives[i].Handler.IsActive() &&
				!_currentMission.Objectives[i].Handler.IsFinished())
			{
				return _currentMission.Objectives[i].ObjectiveGameObject;
			}
		}

		return null;
	}

	public GameObject getCurrentObjectiveGameObjectIncludeOptionals()
	{
		// Works on a copy so RemoveAt leaves the mission's own list intact. Only the first
		// return-to-beacon objective is set aside, and it is returned only when nothing else
		// qualifies.
		List<Objective> objList = new List<Objective>(_currentMission.Objectives);
		Objective specialObjective = null;
		for(int i = 0; i < objList.Count; i++)
		{
			if(objList[i].Handler.GetName().Equals("OBJECTIVE_RETURN_TO_BEACON"))
			{
				specialObjective = objList[i];
				objList.RemoveAt(i);
				break;
			}
		}

		for(int i = 0; i < objList.Count; i++)
		{
			// Unlike getCurrentObjectiveGameObject, this also requires a spawn position and
			// ignores the optional flag.
			if(objList[i].Handler.IsActive() &&
				!objList[i].Handler.IsFinished() &&
				objList[i].Handler.HasSpawnPosition())
			{
				return objList[i].ObjectiveGameObject;
			}
		}

		if (specialObjective == null)
		{
			return null;
		}

		return specialObjective.ObjectiveGameObject;
	}

	/// <summary>
	/// Gets the progress of the current objective.
	/// </summary>
	/// <returns>The current objective progress.</returns>
	public float getCurrentObjectiveProgress()
	{
		// Averages over running objectives; for example, progress 0.5 and 1.0 gives 0.75. It
		// returns 0 when none are running, which avoids dividing by zero.
		float progress = 0;
		int count = 0;

		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(_currentMission.Objectives[i].Handler.IsActive() &&
				!_currentMission.Objectives[i].Handler.IsFinished())
			{
				progress += _currentMission.Objectives[i].Handler.GetProgress();
				count++;
			}
		}

		if (count > 0)
		{
			return progress / count;
		}

		return 0f;
	}

	/// <summary>
	/// Gets the name of the current objective.
	/// </summary>
	/// <returns>The current objective name.</returns>
	public string getCurrentObjectiveName()
	{
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(_currentMission.Objectives[i].Handler.IsActive() &&
				!_currentMission.Objectives[i].Handler.IsFinished())
			{
				return _currentMission.Objectives[i].Handler.GetName();
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Remove objective dependency from all other objectives.
	/// </summary>
	/// <param name="completedObjectiveIndex">Completed objective index.</param>
	protected void removeCompletedDependencies(int completedObjectiveIndex)
	{
		// List.Remove drops one occurrence only, so a duplicated dependency entry would still
		// block the child.
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			List<int> parentObjectives = _currentMission.Objectives[i].ParentObjectives;

			if(parentObjectives.Contains(completedObjectiveIndex))
			{
				parentObjectives.Remove(completedObjectiveIndex);
			}
		}
	}

	/// <summary>
	/// This method is called when one of the objective is completed.
	/// </summary>
	/// <param name="objectiveHandler">Objective handler.</param>
	public virtual void ObjectiveCompleted(IObjectiveHandler objectiveHandler, bool spawnCoins = false)
	{
		// Handlers that do not belong to the current mission are ignored.
		int id = getObjectiveSettingsIndex(objectiveHandler);
		if (id < 0)
		{
			return;
		}

		// Frees the colour so the next objective activated in updateMissionsStatus can reuse it.
		if(availableObjectiveColors.ContainsKey(objectiveHandler.GetColor()))
		{
			availableObjectiveColors[objectiveHandler.GetColor()] = true;
		}

		// Dependencies are cleared before the status update so the children unlocked by this
		// objective activate in the same call. That update can also end the level.
		removeCompletedDependencies(id);
		updateMissionsStatus();

		bool isOptional = _currentMission.Objectives[id].IsOptional;

		//SWRVE MISSION OBJECTIVE
		SWRVE.EventBuilder eventParams = new SWRVE.EventBuilder();
		eventParams.AddParam("playerLevel", GameData.Instance.getPlayerLevel());
		eventParams.AddParam("objective name", _currentMission.Objectives[id].Handler.GetName());
		eventParams.AddParam("missionId", GameData.Instance.getTotalMissionNo());

		// Store achievement progress
		if (_currentMission.Objectives[id].Handler.GetName().Contains("OBJECTIVE_KILL_BOSS") && !isDefeatingBossCounted)
		{
			GameData.Instance.TotalKillsBosses += 1;
			isDefeatingBossCounted = true;
			// Thresholds use exact equality on the running total, so each achievement fires only
			// on the kill that reaches 1 or 3.
			if (!GameData.Instance.AchievementRookieUnlocked && GameData.Instance.TotalKillsBosses == 1)
			{
				GameData.Instance.AchievementRookieUnlocked = true;
				SocialManager.Instance.UnlockAchievement("ROOKIE_ACHIEVEMENT_ID_PLACEHOLDER");
			}
			else if (!GameData.Instance.AchievementHunterUnlocked && GameData.Instance.TotalKillsBosses == 3)
			{
				GameData.Instance.AchievementHunterUnlocked = true;
				SocialManager.Instance.UnlockAchievement("HUNTER_ACHIEVEMENT_ID_PLACEHOLDER");
			}		
		}

	  // Done store achievement progress

		if(spawnCoins)
		{
			// The cast requires every handler passed here to be a MonoBehaviour; coins spawn from
			// its GameObject.
			MissionController.spawnCoins(((MonoBehaviour)objectiveHandler).gameObject, isOptional ? CoinsSources.COINS_SOURCE_MISSION_OPTIONAL : CoinsSources.COINS_SOURCE_MISSION_MANDATORY);
		}

        int objectiveExp = objectiveHandler.GetObjectiveExp();
		if(isOptional)
		{
			SWRVE.SendEvent("mission.objSecondary", eventParams);
			SWRVE.SendUserAttributes(false);
			GameObject objectiveGameObject = _currentMission.Objectives[id].ObjectiveGameObject;
			// The index counts optional objectives only, in list order. Mandatory objectives pass
			// -1 below.
			int optionalIndex = getOptionalObjectiveIndex(objectiveGameObject);
			GameData.Instance.recordObjectiveComplete(objectiveExp, optionalIndex); //Giving reward for optional objective.
		}
		else
		{
			// The mandatory-end event is delayed 0.5 s in real time, so a paused or scaled
			// timeScale does not hold it back.
			StartCoroutine(SendDataToSWRVE(eventParams));
			GameData.Instance.recordObjectiveComplete(objectiveExp, -1);
		}

		//Play objective completed sound.
		AudioManager.Instance.playSound(SoundIds.SOUND_VOICE_OBJECTIVE_COMPLETE);

		// Skip if all objectives completed
		if (!AreAllMandatoryObjectivesCompleted())
		{
			SpawnObjectivePopupComplete(objectiveHandler);
		}

		//Resume spawning enemies.
		EnemySpawner enemySpawner = LevelController.Instance.GetComponent<EnemySpawner>();
		if(enemySpawner)
		{
			// On the first level, the spawner is switched off when the return-to-beacon objective
			// is next. The pause below is still applied afterwards.
			if (GameData.Instance.getHighestCompletedLevel() == 0 && (MissionController.Instance.getCurrentObjectiveName() == "OBJECTIVE_RETURN_TO_BEACON"))
			{
				enemySpawner.enabled = false;
			}

			int level = GameData.Instance.getSessionLevel();
			// Pause length comes from a designer curve sampled at the session level.
			enemySpawner.pauseSpawner(GameData.Instance.spawnerPauseDurationCurve.Evaluate(level));
		}
	}

	/// <summary>
	/// Gets the index of the optional objective.
	/// </summary>
	/// <returns>The optional objective index.</returns>
	/// <param name="objectiveGameObject">Objective game object.</param>
	public int getOptionalObjectiveIndex(GameObject objectiveGameObject)
	{
		// For example, with optional, mandatory, optional, the second optional objective gets
		// index 1.
		int count = 0;

		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(_currentMission.Objectives[i].IsOptional)
			{
				if(_currentMission.Objectives[i].ObjectiveGameObject == objectiveGameObject)
				{
					return count;
				}
				else
				{
					count++;
				}
			}
		}

		return -1;
	}

	//************* SWRVE section ************

	/// <summary>
	/// Sends the data to SWRVE mission controller objective completed.
	/// </summary>
	/// <returns>The data.</returns>
	/// <param name="eventParams">Payload.</param>
	protected IEnumerator SendDataToSWRVE(SWRVE.EventBuilder eventParams)
	{
		yield return new WaitForSecondsRealtime(0.5f);
		SWRVE.SendEvent("mission.objMainEnd", eventParams);
		SWRVE.SendUserAttributes(false);
	}

	//********** end of SWRVE section ********

	/// <summary>
	/// Spawns popup that indicates that objective is complete
	/// </summary>
    private void SpawnObjectivePopupComplete(IObjectiveHandler objectiveHandler)
    {
		// Failures are logged and swallowed so objective completion carries on even if the popup
		// cannot be built.
		try
		{
			// spawn labels in UI
			GameObject popupGameObject = GameObject.FindGameObjectWithTag("ObjectivePopup");
			
			int id = getObjectiveSettingsIndex(objectiveHandler);
			
			// An existing popup tagged ObjectivePopup is reused; the prefab is loaded only when
			// none is present.
			if (popupGameObject == null)
			{
				popupGameObject = Instantiate(Resources.Load("Prefabs/UI/PopupObjectiveComplete", typeof(GameObject))) as GameObject;
			}

			GalaxyCampaign campaign = GameData.Instance.getCampaign();
			int levelIndex = GameData.Instance.getSessionLevel() + 1;
			bool isXeldarFight = campaign.IsXeldarFightMission(levelIndex);
			// True for the last planet before the first planet of the chapter after the last
			// defined one.
			bool isXeldarDefeated =
				campaign.GetChapterFirstPlanetNumber(campaign.GetDefinedChaptersAmount() + 1) - 1 == levelIndex;

			string buildedObjectiveName;
			if (isXeldarDefeated)
			{
				buildedObjectiveName = Localizer.text("XELDAR_DEFEATED");
			} 
			else if(isXeldarFight)
			{
				buildedObjectiveName = Localizer.text("ENEMY_RETREATS");
			}
			else
			{
				buildedObjectiveName = _currentMission.Objectives[id].Handler.GetLocalizedName();
			}

			popupGameObject.GetComponent<ObjectivePopup>().objectiveName.text = buildedObjectiveName;
		}
		catch (Exception e) 
		{
			Debug.LogError("Spawn ObjectivePopup ERROR: " + e);
		}
	}

	/// <summary>
	/// Occurs when the objective fails.
	/// </summary>
	/// <param name="objectiveHandler">Objective handler.</param>
	public void ObjectiveFailed(IObjectiveHandler objectiveHandler)
	{
		AudioManager.Instance.playSound(SoundIds.SOUND_VOICE_OBJECTIVE_FAILED);
		LevelController.Instance.player.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_OBJ_FAILED"), 3.0f);
		LevelController.Instance.player.GetComponent<PlayerController>().disablePlayer();
		// The end of the game is delayed 2 s so the failure text and sound can play.
		LevelController.Instance.endGame (2.0f);

		if(ObjectivesStatusChanged != null)
		{
			ObjectivesStatusChanged();
		}
	}

	/// <summary>
	/// Check if all mandatory objectives are completed.
	/// </summary>
	/// <returns><c>true</c>, if all mandatory objective is completed, <c>false</c> otherwise.</returns>
	public bool AreAllMandatoryObjectivesCompleted()
	{
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(!_currentMission.Objectives[i].IsOptional && !_currentMission.Objectives[i].Handler.IsFinished())
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Gets optional objectives from the current mission.
	/// </summary>
	/// <returns>The optional objectives.</returns>
	public IObjectiveHandler[] getOptionalObjectives()
	{
		List<IObjectiveHandler> list = new List<IObjectiveHandler>();

		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(_currentMission.Objectives[i].IsOptional)
			{
				list.Add(_currentMission.Objectives[i].Handler);
			}
		}

		return list.ToArray();
	}

	/// <summary>
	/// Updates the missions objectives active/complete status.
	/// </summary>
	protected virtual void updateMissionsStatus()
	{
		// An objective activates once it is not finished, not already active, and has no remaining
		// parents. Each pass can activate several objectives.
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			if(!_currentMission.Objectives[i].Handler.IsFinished() &&
				!_currentMission.Objectives[i].Handler.IsActive() &&
				_currentMission.Objectives[i].ParentObjectives.Count == 0)
			{
				int level = GameData.Instance.getSessionLevel();
				bool isBossLevel = GameData.Instance.isBossLevel(level);
				if(_currentMission.Objectives[i].IsOptional)
				{
					_currentMission.Objectives[i].Handler.SetColor(OptionalObjectivesColor);
				}
				else if(i == 0 && isBossLevel == true)
				{
					_currentMission.Objectives[i].Handler.SetColor(BossObjectiveColor);
				}
				else
				{
					Color color = getObjectiveColor();

					availableObjectiveColors[color] = false;
					_currentMission.Objectives[i].Handler.SetColor(color);
				}
					
				_currentMission.Objectives[i].Handler.SetActive();
				
				if(!_currentMission.Objectives[i].IsOptional)
				{
					//SWRVE MISSION OBJECTIVE
					SWRVE.EventBuilder eventParams = new SWRVE.EventBuilder();
					eventParams.AddParam("objName", _currentMission.Objectives[i].Handler.GetName());
					eventParams.AddParam("missionId", GameData.Instance.getTotalMissionNo());
					SWRVE.SendEvent("mission.objMainStart", eventParams);
				}
			}
		}

		// Checked on every update, including the call from Start.
		if(AreAllMandatoryObjectivesCompleted())
		{
			LevelController.Instance.AllObjectivesCompleted();
			LevelController.Instance.endGame(0.5f);
		}

		if(ObjectivesStatusChanged != null)
		{
			ObjectivesStatusChanged();
		}
	}

	/// <summary>
	/// Gets color for the current objective.
	/// </summary>
	/// <returns>The objective color.</returns>
	protected Color getObjectiveColor()
	{
		// Hands out the first free colour in list order. When all are taken, it falls back to the
		// optional colour.
		for(int i = 0; i < MandatoryObjectivesColors.Count; i++)
		{
			if(availableObjectiveColors[MandatoryObjectivesColors[i]])
			{
				return MandatoryObjectivesColors[i];
			}
		}

		return OptionalObjectivesColor;
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	protected virtual void OnDestroy()
	{
		// Clears subscribers so destroyed listeners are not kept referenced or invoked.
		ObjectivesStatusChanged = null;
	}

	public void CompleteObjectives()
	{
		for(int i = 0; i < _currentMission.Objectives.Count; i++)
		{
			// Each DebugFinish can call back into ObjectiveCompleted, so the status update runs
			// once per objective.
			_currentMission.Objectives[i].Handler.DebugFinish();
		}
	}

	/// <summary>
	/// Spawns the coins near game object.
	/// </summary>
	/// <param name="objectiveObject">Objective object.</param>
	/// <param name="coinSource">Coins source.</param>
	public static void spawnCoins(GameObject objectiveObject, CoinsSources coinSource)
    {
		// A temporary source always drops 9 to 12 coins and is destroyed right after spawning.
		CollectibleSource collectibleSource = objectiveObject.AddComponent<CollectibleSource>();
		collectibleSource.minSpawnCount = 9;
		collectibleSource.maxSpawnCount = 12;
		collectibleSource.dropChance = 1;
		collectibleSource.currencyType = GameCurrency.COINS;
		collectibleSource.coinSource = coinSource;

		// In single player, coins appear 1 unit above the player. In multiplayer, they appear at a
		// fixed offset from the objective.
		if (!GameData.Instance.isMultiplayerSession())
		{
			collectibleSource.spawnCollectibles(LevelController.Instance.player.transform.parent, 
		                                   LevelController.Instance.player.transform.position + new Vector3(0, 1, 0));
		}
		else
		{
			collectibleSource.spawnCollectibles(objectiveObject.transform, 
					objectiveObject.transform.position + new Vector3(-5, 0, -3) + new Vector3(0, 1, 0));
		}

        Destroy(collectibleSource);
	}

	/// <summary>
	/// Instance of current mission.
	/// </summary>
	protected Mission _currentMission;

	/// <summary>
	/// List of objective colors.
	/// </summary>
	public List<Color> MandatoryObjectivesColors;

	/// <summary>
	/// Mission's optional objective color
	/// </summary>
	public Color OptionalObjectivesColor;

	/// <summary>
	/// Mission's Boss objective color
	/// </summary>
	public Color BossObjectiveColor;

	/// <summary>
	/// Objective texts and other
	/// </summary>
	public GameObject ObjectivesTracker;

	public GameObject BossHealthUI;

	public Image BossHealthBar;

	private bool isDefeatingBossCounted = false;
}
