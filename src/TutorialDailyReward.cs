/*
 * Runs a six-step guided tutorial for claiming a free reward chest. Start creates each
 * TutorialStep, gives it an execute action that highlights one control, places the tutorial hand
 * and hint, and sets an end button whose click runs the next step. Step 1 branches: players who
 * already hold free chests jump to step 5; the others go through the chest tile, opening the chest
 * and a timed wait for its animation. Step 5 turns on notifications, and step 6 waits for the play
 * button, then completes and saves the tutorial. Two private events carry the analytics sends;
 * Start subscribes them and OnDisable removes them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialDailyReward : MonoBehaviour
{
	// GameObject sent from inspector
	public GameObject StoreNavigationButton;
	public GameObject FreeChestButton;
	public GameObject TapToOpenButton;
	public GameObject PlayNavigationButton;
	public GameObject ContinueButton;
	public Button ClosePopupFadeButton;
	public PopupHandler PopupHandler;

	// acquired from the scene setup
	public ScrollToObjectHandler ScrollHandler;
	public RectTransform FreeChestsTile;

	// Tutorial step objects
	private TutorialStep step1_clickStore;

	protected virtual void Start ()
	{
		// Tutorial step object(s)
		step1_clickStore = new TutorialStep ();
		TutorialStep step2_tapFreeChestTile = new TutorialStep ();
		TutorialStep step3_tapOpenChest = new TutorialStep ();
		TutorialStep step4_waitForAnimation = new TutorialStep ();
		TutorialStep step5_pressContinue = new TutorialStep ();
		TutorialStep step6_popupDailyRewardsPushes = new TutorialStep ();

		// These handlers are removed in OnDisable, so the events only reach them while the
		// component is enabled.
		tutorialEventRewardChest += SendEventTutorialRewardChest;
		tutorialEventFinish += SendEventTutorialFinish;

		// Because of the fade in: the background should be active at the start of the scene
		TutorialManager.Instance.BackgroundFade.gameObject.SetActive (true);
		TutorialManager.Instance.FadeBackgroundIn ();

		// prepare tutorial steps
		step1_clickStore.AddOnExecuteAction (delegate () 
			{
				step1_clickStore.SetEndButton (StoreNavigationButton.GetComponent<Button> (), () => 
					{
						// For example, a total of 2 free chests hides the hand and hint and skips
						// steps 2–4; a total of 0 continues to the chest tile.
						if (GameData.Instance.GetTotalFreeChests() > 0) 
						{
							TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
							TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);
							step5_pressContinue.Execute();
						}
						else
						{
							step2_tapFreeChestTile.Execute();
						}
					});

				TutorialManager.Instance.TutorialHint.gameObject.SetActive (true);
				TutorialManager.Instance.SetPortraitSide (TutorialManager.ETutorialHintPortraitSide.HINT_PORTRAIT_SIDE_RIGHT);
				StartCoroutine( TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f) );
				// The hint is positioned at the end of the frame, offset by (0.6, -1.8) relative
				// to the store button's RectTransform.
				StartCoroutine( delayedTextHint(StoreNavigationButton, new Vector2(0.6f, -1.8f)) );
				TutorialManager.Instance.SetHintText (Localizer.text ("CLAIM_YOUR_REWARD"));
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive (true);
				StartCoroutine( delayedHandMovement (StoreNavigationButton));
				TutorialManager.Instance.HighlightUIElement(StoreNavigationButton);
			});

		step2_tapFreeChestTile.AddOnExecuteAction (delegate ()
			{
				step2_tapFreeChestTile.SetEndButton (FreeChestButton.GetComponent<Button>(), () =>
					{
						TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
						TutorialManager.Instance.FadeBackgroundOut();
						TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
						step3_tapOpenChest.Execute();
					});

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight ();
				TutorialManager.Instance.HighlightUIElement(FreeChestButton);
				TutorialManager.Instance.TutorialHint.gameObject.SetActive (false);
				ScrollHandler.ScrollHorizontally(FreeChestsTile);
				// Scrolling is turned off after centring the tile so the player cannot move the
				// highlighted chest button away from the hand; step 5 turns it back on.
				ScrollHandler.GetComponent<ScrollRect>().enabled = false;
				StartCoroutine( delayedHandMovement (FreeChestButton, 1f));
			});

		step3_tapOpenChest.AddOnExecuteAction (delegate ()
			{
				step3_tapOpenChest.SetEndButton (TapToOpenButton.GetComponent<Button>(), () =>
					{
						// The continue button is only wired when step 4 runs, four seconds after
						// the tap, which leaves time for the opening animation.
						StartCoroutine(delayedTutorialStep(step4_waitForAnimation, 4f));
					});

				// Stops the popup's fade background from closing the popup while the player is
				// meant to tap open.
				ClosePopupFadeButton.enabled = false;
				TutorialManager.Instance.HighlightUIElement(TapToOpenButton);
			});

		step4_waitForAnimation.AddOnExecuteAction (delegate ()
			{
				if (tutorialEventRewardChest != null)
				{
					tutorialEventRewardChest();
				}
				step4_waitForAnimation.SetEndButton (ContinueButton.GetComponent<Button>(), () =>
					{
						step5_pressContinue.Execute();
						TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
					});

				// fade-in in the background, dimming the screen for good
				TutorialManager.Instance.FadeBackgroundIn();
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
				TutorialManager.Instance.HighlightUIElement(ContinueButton);
				StartCoroutine(delayedHandMovement(ContinueButton));
			});

		step5_pressContinue.AddOnExecuteAction (delegate ()
			{
				// On the shortcut from step 1 scrolling was never disabled, so this only matters
				// after step 2.
				ScrollHandler.GetComponent<ScrollRect>().enabled = true;
				PushNotificationsManager.Instance.Register(); // Display OS dialog to ask for notifications auth
				GameData.Instance.allowedNotifications = true;
				
				// A 0.05 second delay before step 6 runs.
				StartCoroutine(delayedTutorialStep(step6_popupDailyRewardsPushes, 0.05f));
			});

		step6_popupDailyRewardsPushes.AddOnExecuteAction (delegate ()
			{
				step6_popupDailyRewardsPushes.SetEndButton (PlayNavigationButton.GetComponent<Button>(), () =>
					{
						// reset tutorial assets
						TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
						TutorialManager.Instance.BackgroundFade.gameObject.SetActive(false);
						TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);

						// The trophy and the completed flag are set before savePlayerData so the
						// single save stores both.
						Trophy finishTutorialTrophy = GameData.Instance.getTrophies().FinishTutorial;
						TrophiesManager.SetTrophyProgressToCompleted(finishTutorialTrophy);

						GameData.Instance.completeTutorial();

						GameData.Instance.savePlayerData();

						if (tutorialEventFinish != null)
						{
							tutorialEventFinish();
						}
						// Turns the connection check back on once the tutorial has ended.
						FindObjectOfType<CheckInternetConnection>().enabled = true; //unpause game check
					});

				this.PopupHandler.BackgroundImage.enabled = true;
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				StartCoroutine(this.delayedHandMovement(this.PlayNavigationButton));
				TutorialManager.Instance.HighlightUIElement(this.PlayNavigationButton);
			});

		step1_clickStore.Execute();
	}

	void OnDisable ()
	{
		tutorialEventRewardChest -= SendEventTutorialRewardChest;
		tutorialEventFinish -= SendEventTutorialFinish;
	}

	/// <summary>
	/// Waits a given number of seconds before moving the hand, for targets that appear after a
	/// transition.
	/// </summary>
	private IEnumerator delayedHandMovement(GameObject target, float seconds)
	{
		yield return new WaitForSeconds (seconds);
		TutorialManager.Instance.SetTutorialHand (target);
	}
	
	/// <summary>
	/// Waits until the end of the current frame so the target's layout is settled before the hand
	/// is placed.
	/// </summary>
	private IEnumerator delayedHandMovement(GameObject target)
	{
		yield return new WaitForEndOfFrame ();
		TutorialManager.Instance.SetTutorialHand (target);
	}

	private IEnumerator delayedTutorialStep(TutorialStep step, float delay)
	{
		yield return new WaitForSeconds (delay);
		step.Execute ();
	}

	// Because of how the buttons are set and restored: delayed displays were needed
	private IEnumerator delayedTextHint(GameObject target, Vector2 relativeOffset)
	{
		yield return new WaitForEndOfFrame ();
		TutorialManager.Instance.SetTutorialHintRelativePosition (target.GetComponent<RectTransform>(), relativeOffset);
	}

	/// <summary>
	/// Raised in step 4 when the chest wait ends.
	/// </summary>
	private event System.Action tutorialEventRewardChest;

	void SendEventTutorialRewardChest() {
		SWRVE.SendEvent("tutorial.openRewardChest");
		SWRVE.SendUserAttributes();
	}

	/// <summary>
	/// Raised after the tutorial has been marked complete and saved.
	/// </summary>
	private event System.Action tutorialEventFinish;

	void SendEventTutorialFinish() {
		SWRVE.SendEvent("tutorial.finish");
		SWRVE.SendUserAttributes();
		SelroVex.AppsFlyerIntegration.TrackEvent("af_tutorial_completion");
	}
}
