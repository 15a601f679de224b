/*
 * Every 0.3 seconds, the coroutine polls LiveEventsController for the seconds left in the current
 * event and updates the countdown, unless a listed menu panel is active. It also shows a "!" badge
 * only when each stored tournament-end message has a positive id and known rewards.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static SWIMManager;

public class LiveEventsTimerHandler : MonoBehaviour
{
	public GameObject TimerRoot;
	public Text TimerText;
	public GameObject NotificationRoot;
	public Text NotificationText;
	public MenuPanel[] HideInsideThisMenuPanels;
	[Tooltip("Needed for HideInsideThisMenuPanels")]
	public MenuPanelsManager MenuPanelsManagerRef;
	private long TimeLeftInSeconds;

	public void OnEnable()
	{
		// Each enable starts a new coroutine, and one WaitForSeconds is reused for every wait.
		WaitForSeconds ws = new WaitForSeconds(0.3f);
		StartCoroutine(TimerUpdate(ws));
	}

	IEnumerator TimerUpdate(WaitForSeconds ws)
	{
		while (true)
		{
			TimeLeftInSeconds = LiveEventsController.Instance.getRemainingTimeOfCurrentEvent();
			updateTimeOnMenuPanel();
			showHordeNotification();
			yield return ws;
		}
	}


	private void updateTimeOnMenuPanel()
	{
		bool isUpdate = true;
		// If a listed panel is current, hideRedTimerOnMenu has already hidden the timer, and it is
		// left untouched.
		isUpdate = hideRedTimerOnMenu(isUpdate);

		if (isUpdate)
		{
			// Zero or negative time left hides the timer.
			if (TimeLeftInSeconds <= 0)
			{
				TimerRoot.SetActive(false);
			}
			else
			{
				if (TimerRoot.activeSelf == false && GameData.Instance.getLastTournamentEndTimestamp() <= 0)	// so that the live events timer is not on if the panel is open
				{
					TimerRoot.SetActive(true);
				}
				TimerText.text = Utils.timeInSecondsToDHMS(TimeLeftInSeconds, 3, false);
			}
		}
	}

	private void showHordeNotification()
	{
		if (LeaderboardController.Instance != null)
		{
			if (GameData.Instance.GetTournamentEndMessages().Count == 0)
			{
				NotificationRoot.SetActive(false);
				return;
			}

			bool messagesInvalid = false;
			List<SWIMManager.TournamentEndMessage> tournamentMessages = GameData.Instance.GetTournamentEndMessages();

			for (int i = 0; i < tournamentMessages.Count; i++)
			{
				SWIMManager.TournamentEndMessage tournamentMessage = new SWIMManager.TournamentEndMessage();
				try
				{
					tournamentMessage = tournamentMessages[i];
				}
				catch (System.Exception)
				{
					messagesInvalid = true;
					break;
				}

				if (tournamentMessage.tid < 1)
				{
					messagesInvalid = true;
					break;
				}

				List<TournamentReward> allRewards = LeaderboardController.Instance.getTournamentRewards(tournamentMessage.tid);
				if (allRewards.Count == 0)
				{
					messagesInvalid = true;
					break;
				}
			}

			// Any bad message discards all stored results and messages, resets the end timestamp
			// to -1, and saves. The next tick then finds no messages and keeps the badge hidden.
			if (messagesInvalid)
			{
				GameData.Instance.clearLastLiveEventTournamentsResults();
				GameData.Instance.RemoveTournaentAllMessages();
				GameData.Instance.setLastTournamentEndTimestamp(-1);
				GameData.Instance.savePlayerData();
				NotificationRoot.SetActive(false);
				NotificationText.text = string.Empty;
			}
			else
			{
				NotificationRoot.SetActive(true);
				NotificationText.text = "!";
			}
		}
	}

	private bool hideRedTimerOnMenu(bool show)
	{
		// With no listed panels or no manager reference, show is returned unchanged.
		if (HideInsideThisMenuPanels.Length > 0 && MenuPanelsManagerRef != null)
		{
			foreach (MenuPanel mp in HideInsideThisMenuPanels)
			{
				if (mp == MenuPanelsManagerRef.currentActivePanel)
				{
					show = false;
					TimerRoot.SetActive(false);
					break;
				}
			}
		}

		return show;
	}
}
