/*
 * Drives the space-base entry panel in the menu. It shows whether the base is unlocked, the
 * building under construction, the stored crystals and a countdown to the next attack, and it
 * decides how entering base-building mode proceeds. OnEnable computes the lock state, clears the
 * completed-building notification and sets _needUpdate, after which LateUpdate refreshes the panel
 * every frame. startBaseBuildingMode checks in order for a running transition, an attack in
 * progress (offering defend or quick result) and a lost connection (offering a retry) before it
 * switches scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuSpaceBaseHandler : MonoBehaviour {

    public MenuPanelsManager panelsManager;
    public MenuPanel galaxyMapPanel;

    public BaseController baseController;
    public PopupHandler popupScreen;
    public GameObject attackResultPopup;
    public CheckInternetConnection checkInternetConnection;

    public Text buildingName;
    public Text buildingLevel;
    public Text buildingTimeLeft;
    public Text resourceAmount;
    public Text timeToNextAttack;

    public GameObject lockIcon;
    public GameObject playButton;
    public Text hintText;

    public GameObject buttonBackToMission;
    public GameObject buttonBackToGalaxyMap;

	/// <summary>
	/// Set in OnEnable and never cleared in this class, so once the panel has been enabled it
	/// refreshes on every LateUpdate.
	/// </summary>
	bool _needUpdate = false;
    bool _spaceBaseLocked = false;

    #region Unity Methods

    private void OnEnable()
    {
        GameData.Instance.setAndroidBackButtonAction(backToGalaxyMap);

		// With an unlock level of 10, a level-9 player sees the lock icon and hint, and a level-10
		// player sees the play button.
		_spaceBaseLocked = (GameData.Instance.getPlayerLevel() < BaseBuildingConfig.Instance.BaseBuildingUnlockLevel);

		_needUpdate = true;

		clearNotifications ();
        initializePanelObjectVisibility();
		sendSWRVEEvent ();
    }

	private void OnDisable()
	{
		GameData.Instance.setAndroidBackButtonAction(null);
		clearNotifications ();
	}

	void LateUpdate () {
        if (_needUpdate)
        {
            updatePanel();
        }
    }

    #endregion

    private void initializePanelObjectVisibility(){

        lockIcon.SetActive(_spaceBaseLocked);
        playButton.SetActive(!_spaceBaseLocked);
        showLockHint();
    }

	private void clearNotifications(){
		// -1 means no pending notification. Player data is saved only when a notification was
		// pending, so repeated calls do not write again.
		if(GameData.Instance && GameData.Instance.GetBaseBuilderData().BuildingCompletedSlotIdForNotification >= 0)
		{
			GameData.Instance.GetBaseBuilderData().BuildingCompletedSlotIdForNotification = -1;
			GameData.Instance.savePlayerData();
		}

		baseController.MenuSpaceBaseNotificationHint.SetActive (false);
		baseController.UpdateMenuNotification ();
	}

    private void updatePanel()
    {
        BuildingBeingBuilt currentBuildingBeingBuilt = baseController.GetBuildingBeingBuilt();

        buildingTimeLeft.text = Utils.timeInSecondsToDHMS(currentBuildingBeingBuilt.TimeLeft, 3);
        buildingName.text = currentBuildingBeingBuilt.Name;
		buildingLevel.text = Localizer.text("LEVEL_PREFIX") + " " + (currentBuildingBeingBuilt.Level + 1);
        // The level shown is the stored level plus one. The row is hidden for the BUILDING_BASE
        // type and while the base is locked.
        buildingName.transform.parent.gameObject.SetActive(currentBuildingBeingBuilt.BuildingType != BaseBuildingType.BUILDING_BASE && !_spaceBaseLocked);

        int resource = baseController.GetGrindedOffline(BuildingResourceType.RESOURCE_CRYSTAL);
        int resourceMax = baseController.GetMaximumStorageCapacity(BuildingResourceType.RESOURCE_CRYSTAL);

        // The amount is capped at capacity: 1200 gathered with a capacity of 1000 shows "1000 /
        // 1000". The row appears only when some crystals have been gathered.
        resourceAmount.text = Mathf.Min(resource, resourceMax) + " / " + resourceMax;
        resourceAmount.transform.parent.gameObject.SetActive(resource > 0 && !_spaceBaseLocked);

        if(baseController.IsBaseUnderAttack())
        {
            timeToNextAttack.transform.parent.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            BaseAttack newAttack = baseController.GetBaseAttack();

            long timeToNextAttackInSeconds = 0;
            if (newAttack != null)
            {
                // Seconds until the attack starts. The row below is shown only when this is
                // positive, so once the start time has passed the countdown hides.
                timeToNextAttackInSeconds = newAttack.Start - Utils.getSystemTimestamp();
                timeToNextAttack.text = Utils.timeInSecondsToHMS(timeToNextAttackInSeconds);
            }

            timeToNextAttack.transform.parent.transform.parent.gameObject.SetActive(newAttack != null && !_spaceBaseLocked && timeToNextAttackInSeconds > 0);
        }
    }

    private void defendSpaceBase() {
        SWRVE.SendEvent("menu.playDefend");
        SWRVE.SendUserAttributes(false);

        GameData.Instance.setAndroidBackButtonAction(null);

        startBaseBuildingMode();
    }

	private bool checkBaseAttacks()
	{
		// The popup opens only if it is not already active. Returning true makes
		// startBaseBuildingMode stop before switching scenes.
		if(baseController.IsBaseUnderAttack() && !popupScreen.gameObject.activeSelf)
		{
			// While the popup is open, the back button closes it and then clears its own binding.
			GameData.Instance.setAndroidBackButtonAction(delegate {
				//RESTORE BACK ACTION
				GameData.Instance.setAndroidBackButtonAction(null);
				popupScreen.gameObject.SetActive(false);
			});

			popupScreen.ShowPopup(Localizer.text("BASE_IS_UNDER_ATTACK"),
				Localizer.text("BASE_WOULD_YOU_LIKE_TO_DEFEND"),
				"SPACE_BASE_DEFEND_POPUP",
				Localizer.text("BASE_PLAY_REWARD"),
				Localizer.text("BASE_QUICK_RESULT"),
				string.Empty,
				string.Empty,
				false,
				false,
				false,
				delegate {
					defendSpaceBase();
				},
				delegate {
					GameData.Instance.setAndroidBackButtonAction(null);
					// Enabling attackResultPopup runs its OnEnable, which resolves the attacks and
					// shows the summary.
					quickResult();
				},
				null);

			return true;
		}

		return false;
	}

    public void sendSWRVEEvent(){
		SWRVE.SendEvent("menu.clickSpaceBase");
    }


	#region Enter to BaseBuilding

	private void RetryCheckConnection()
	{
		StartCoroutine (RetryCheckConnectionRoutine ());
	}

	private IEnumerator RetryCheckConnectionRoutine()
	{
		// Uses a realtime wait, so the retry still fires when Time.timeScale is 0.
		yield return new WaitForSecondsRealtime(0.1f);
		startBaseBuildingMode();
	}

    public void startBaseBuildingMode() {
        if (TransitionManager.Instance.isTransitioning() || checkBaseAttacks())
        {
            return;
        }

		// The offline check applies only after the tutorial is completed, and it blocks entry only
		// when showPopup returns true. RetryCheckConnection is passed as the retry callback, and
		// it re-runs this whole method after 0.1 seconds.
		if (InternetConnectionManager.Instance.isConnected () == false && GameData.Instance.isTutorialCompleted () && checkInternetConnection.showPopup (RetryCheckConnection))
		{
			return;
		}

        SWRVE.SendEvent("menu.enterSpaceBase");

        TransitionManager.Instance.transitionTo("BaseBuilding");
    }

    public void quickResult() {
        SWRVE.SendEvent("menu.autoDefend");
        SWRVE.SendUserAttributes(false);

        attackResultPopup.SetActive(true);
    }


	#endregion

	#region LOCK HINT

	private void showLockHint()
    {
        // activeSelf, read right after it is set, equals _spaceBaseLocked, so the hint text is
        // filled and restarted only when the base is locked.
        hintText.transform.parent.gameObject.SetActive(_spaceBaseLocked);

        if (!hintText.transform.parent.gameObject.activeSelf)
		{
			return;
		}

        // The "{0}" in the localized string is replaced by the unlock level.
        hintText.text = Localizer.text("UNLOCKED_AT_LEVEL_X").Replace("{0}", BaseBuildingConfig.Instance.BaseBuildingUnlockLevel.ToString());
        hintText.transform.parent.gameObject.SetActive(true);

        hintText.GetComponent<Typewriter>().reset();
    }

    private IEnumerator hideHint()
    {
        yield return new WaitForSeconds(5);

        hintText.transform.parent.gameObject.SetActive(false);
    }

	#endregion

	public void backToGalaxyMap()
    {
        // Bound as the back-button action in OnEnable.
        panelsManager.ChangeActivePanel(galaxyMapPanel);
    }






}
