/*
 * Shows or hides the space-base menu entry and raises an unlock hint. Update waits until the
 * BaseController found in Start reports ControllerFinishedStart, then sets the button's visibility
 * once. After that, each frame compares the cached player level, kept current by the
 * PlayerLevelChanged subscription, with the unlock level and shows the localized hint while the
 * base tutorial is unseen.
 */
using UnityEngine;
using System.Collections;

public class SpaceBaseButtonUpdater : MonoBehaviour {
	public MenuPanelsManager	menuPanelsManager;
	public MenuPanel			spaceBasePanel;
	public GameObject			spaceBase;
	public BaseDetailsPopupHandler BaseDetailsPopupHandlerRef;

	/// <summary>
	/// -1 means no level has been read yet; Update fills it in lazily.
	/// </summary>
	private int LastPlayerLevelChecked = -1;
	private BaseController _baseController;
	private bool _initialized;

	void Start()
	{
		_baseController = GameObject.Find("BaseController").GetComponent<BaseController>();
	}

	void OnEnable() 
	{
		PlayerLevelChangedAction();
		GameData.Instance.PlayerLevelChanged += PlayerLevelChangedAction;
	}

	void OnDisable() 
	{
		GameData.Instance.PlayerLevelChanged -= PlayerLevelChangedAction;
	}

	private void PlayerLevelChangedAction ()
	{
		LastPlayerLevelChecked = GameData.Instance.getPlayerLevel();
	}

	void Update () 
	{
		if (_initialized == false)
		{
			// The enabled state is read only after the controller reports that its start finished,
			// and only once.
			if (_baseController.ControllerFinishedStart == true) 
			{
				_initialized = true;

				updateSpaceBaseButton();
			}
		}
		else
		{
			if (LastPlayerLevelChecked == -1)
				LastPlayerLevelChecked = GameData.Instance.getPlayerLevel();

			if (LastPlayerLevelChecked >= BaseBuildingConfig.Instance.BaseBuildingUnlockLevel && !_baseController.GetTutorialSeen())
			{
				_baseController.SetMenuNotificationHint(Localizer.text("BASE_SPACE_BASE_UNLOCKED"), true);
			}
		}
	}

	void updateSpaceBaseButton()
	{
		if (_baseController.GetEnabled() == false)
		{
			// A disabled base hides the notification counter's parent as well as the button.
			_baseController.MenuNotificationCount.transform.parent.gameObject.SetActive(false);
		}

		spaceBase.SetActive(_baseController.GetEnabled());
	}

	public void spaceBaseButtonPressed()
	{
		// Pressing again while the popup is already shown does nothing.
		if(!BaseDetailsPopupHandlerRef.gameObject.activeInHierarchy)
			BaseDetailsPopupHandlerRef.gameObject.SetActive(true);
	}

	private IEnumerator hideHint()
	{
		yield return new WaitForSeconds(5f);
		_baseController.MenuSpaceBaseNotificationHint.SetActive(false);
	}
}
