/*
 * Runs a base-building level: the player's spawn point, start-up, end-of-attack results, and a
 * revive flow when the player dies while enemies remain. gameRunning guards BaseAttackResult and
 * endGame so only the first call acts, and ReactivatePlayer sets it back. The scene's
 * BaseController is looked up by name each time it is needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseBuildingLevelController : LevelController
{
    public BaseMissionResultsScreenHandler BaseMissionResultsScreen;
    private static BaseBuildingLevelController _instance;
    
    /// <summary>
    /// Caches the first BaseBuildingLevelController found in the scene. If none exists it stays
    /// null, and the search runs again on the next access.
    /// </summary>
    public static BaseBuildingLevelController Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<BaseBuildingLevelController>();
            }
            return _instance;
        }
    }
    /// <summary>
    /// Only player spawns use the base config point; every other type falls back to the base
    /// lookup.
    /// </summary>
    public override Vector3 FindSpawnPosition(SpawnType type)
    {
        if (type == SpawnType.SPAWN_TYPE_PLAYER)
        {
            return BaseBuildingConfig.Instance.BasePlayerSpawnPoint;
        }
        else
        {
            return base.FindSpawnPosition(type);
        }
    }

    public override void Start()
    {
        base.Start();

        LevelController.Instance.gameRunning = true;
        GameObject.Find("BaseController").GetComponent<BaseController>().SetBaseShaderParams();
    }

    public void activateIngameActionPanel()
    {
        var ingameActionPanel = GameObject.Find("IngameActionPanel");
        if (ingameActionPanel)
        {
            ingameActionPanel.SetActive(true);
        }
    }

    private IEnumerator delayedAttackResults(float delay){
	    yield return new WaitForSeconds(delay);
	    displayEndResults();
	}

	public void BaseAttackResult(float delay) {
		if (this.gameRunning) {
            this.gameRunning = false;
            StartCoroutine (delayedAttackResults (delay));
			// Turns off the player's health handler, so the player takes no hits while the results
			// are pending.
			this._playerHealthHandler.enabled = false;	
		}
	}

    public override void displayEndResults()
    {
        // Results appear only when all mandatory objectives are complete; otherwise this call does
        // nothing.
        if (MissionController.Instance.AreAllMandatoryObjectivesCompleted())
        {
            BaseBuildingMissionController.Instance.EndBaseMission();
            this.BaseMissionResultsScreen.ShowResults(true);
        }
    }

    public override void endGame(float delay) {
		if (this.gameRunning) {	
            this.gameRunning = false;
            this._playerHealthHandler.enabled = false;
            GameObject.Find("BaseController").GetComponent<BaseController>().SetBuildingsHandlersActive(false);
            BaseController controller = GameObject.Find("BaseController").GetComponent<BaseController>();
            // If enemies are left, the failure/revive screen appears after delay. If none are
            // left, the base attack restarts at once.
            if (controller.GetNumberOfEnemiesLeftToKill() > 0)
            {
                StartCoroutine(delayedRevivePanel(delay));
            }
            else
            {
                controller.RestartBaseWhilePlayingAttack();
            }
		}
	}

    private IEnumerator delayedRevivePanel(float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowRevivePanel();
    }

    private void ShowRevivePanel()
    {
        this.BaseMissionResultsScreen.ShowBaseBuildingFailureScreen();
    }

    public void ReactivatePlayer()
    {
        // Reverses endGame: the game runs again, the player respawns at the beacon, health and
        // building handlers turn back on, and the results screen is hidden.
        gameRunning = true;
        player.GetComponent<PlayerController>().respawnPlayer(playerBeacon.transform.position);
        this._playerHealthHandler.enabled = true;
        GameObject.Find("BaseController").GetComponent<BaseController>().SetBuildingsHandlersActive(true);
        BaseMissionResultsScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// The body is empty, so the base class's handling never runs.
    /// </summary>
    protected override void OnApplicationPause(bool pause)
    {
    }
}
