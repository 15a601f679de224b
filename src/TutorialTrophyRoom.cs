/*
 * Runs the trophy room tutorial as a chain of TutorialStep objects built in Awake. When a step
 * executes, it sets highlights, hint text and the tutorial hand through TutorialManager, then
 * registers the button whose press executes the next step. StartTutorial, called after Awake,
 * shows the background fade, makes the FinishTutorial trophy claimable, locks the scroll view and
 * runs the first step. The last step records completion, saves player data and unlocks scrolling.
 * DeactivateTutorial removes the overlay early. Helper coroutines delay hand and hint placement by
 * one frame or by a number of seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTrophyRoom : MonoBehaviour
{
	public GameObject Fade;

	[HideInInspector]
	public GameObject FirstTrophy;

	[HideInInspector]
	public GameObject ClaimReward;

	public GameObject TapToOpen;

	public GameObject Continue;

	public GameObject CardsContinue;

	public RectMask2D mask;

	/// <summary>
	/// Set by StartTutorial to re-enable the trophy scroll view. Only endStep invokes it.
	/// </summary>
	private Action OnTutorialEnd;

	/// <summary>
	/// Kept as a field because StartTutorial executes it, while the later steps are locals captured
	/// by the step delegates.
	/// </summary>
	private TutorialStep step0_clickAnywhere = new TutorialStep();

	public void Awake()
	{
		// Installs a back-button handler with an empty body for the duration of the tutorial.
		AndroidBackButtonManager.Instance.SetAndroidBackButton(delegate
		{
		});
		TutorialStep firstStep = new TutorialStep();
		TutorialStep claimStep = new TutorialStep();
		TutorialStep continueStep = new TutorialStep();
		TutorialStep cardsContinueStep = new TutorialStep();
		TutorialStep clickOnAnywhereStep = new TutorialStep();
		TutorialStep endStep = new TutorialStep();
		// Step order is step0, first, claim, continue, cardsContinue, clickOnAnywhere, end. Claim
		// may skip straight to cardsContinue.
		step0_clickAnywhere.AddOnExecuteAction(delegate
		{
			SWRVE.SendEvent("trophyTutorial", new SWRVE.EventBuilder().AddParam("action", "start"));
			// The end button is the background fade itself, so a tap anywhere on it advances to
			// firstStep.
			step0_clickAnywhere.SetEndButton(TutorialManager.Instance.BackgroundFade.GetComponent<Button>(), delegate
			{
				firstStep.Execute();
			});
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: true);
			StartCoroutine(delayedHandMovement(TutorialManager.Instance.TutorialHint.gameObject, new Vector2(0.5f, 0f)));
			TutorialManager.Instance.TutorialHint.gameObject.SetActive(value: true);
			StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));
			TutorialManager.Instance.SetHintText(Localizer.text("TROPHY_TUTORIAL_1"));
			TutorialManager.Instance.SetTutorialHintRelativePosition(Fade.GetComponent<RectTransform>(), new Vector2(-0.3f, -1.5f));
		});
		firstStep.AddOnExecuteAction(delegate
		{
			// Each later step begins with StopAllCoroutines, which cancels any delayed hand or
			// hint still pending from the previous step so it cannot appear late on the wrong
			// target.
			StopAllCoroutines();
			TutorialManager.Instance.HighlightUIElement(FirstTrophy);
			firstStep.SetEndButton(ClaimReward.GetComponent<Button>(), delegate
			{
				claimStep.Execute();
			});
			TutorialManager.Instance.SetHintText(Localizer.text("TROPHY_TUTORIAL_2"));
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: true);
			StartCoroutine(delayedHandMovement(ClaimReward, new Vector2(0.5f, 0f)));
			// The claim button is made interactable because its press is what ends this step.
			ClaimReward.GetComponent<Button>().interactable = true;
		});
		claimStep.AddOnExecuteAction(delegate
		{
			StopAllCoroutines();
			TutorialManager.Instance.RemoveUIElementFromHightlight(FirstTrophy);
			// With no reward unlocked at the bronze trophy tier, the tap-to-open and continue
			// screens are skipped and the flow jumps to cardsContinueStep.
			if (GameData.Instance.GetRewardUnlockedByTrophies(GameData.Instance.getTrophies().BronzeTier) == null)
			{
				cardsContinueStep.Execute();
			}
			else
			{
				TutorialManager.Instance.FadeBackgroundOut();
				claimStep.SetEndButton(TapToOpen.GetComponentInChildren<Button>(), delegate
				{
					continueStep.Execute();
				});
				TutorialManager.Instance.TutorialHint.gameObject.SetActive(value: false);
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: false);
			}
		});
		continueStep.AddOnExecuteAction(delegate
		{
			TutorialManager.Instance.FadeBackgroundOut();
			continueStep.SetEndButton(Continue.GetComponentInChildren<Button>(), delegate
			{
				cardsContinueStep.Execute();
			});
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: false);
			// The hint appears after 5 s and the hand after 6 s. The cards step below uses 2 s and
			// 3 s, so in both cases the hint comes one second before the hand.
			StartCoroutine(delayedHandMovement(Continue, 6f, new Vector2(0.5f, 0f)));
			StartCoroutine(delayedHint(5f, "TROPHY_TUTORIAL_3"));
		});
		cardsContinueStep.AddOnExecuteAction(delegate
		{
			StopAllCoroutines();
			// The back-button handler is cleared, then set again to an empty one.
			AndroidBackButtonManager.Instance.ClearAndroidBackButton();
			AndroidBackButtonManager.Instance.SetAndroidBackButton(delegate
			{
			});
			TutorialManager.Instance.FadeBackgroundOut();
			cardsContinueStep.SetEndButton(CardsContinue.GetComponentInChildren<Button>(), delegate
			{
				clickOnAnywhereStep.Execute();
			});
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: false);
			StartCoroutine(delayedHandMovement(CardsContinue, 3f, new Vector2(0.5f, 0f)));
			StartCoroutine(delayedHint(2f, "TROPHY_TUTORIAL_4"));
		});
		clickOnAnywhereStep.AddOnExecuteAction(delegate
		{
			StopAllCoroutines();
			AndroidBackButtonManager.Instance.ClearAndroidBackButton();
			AndroidBackButtonManager.Instance.SetAndroidBackButton(delegate
			{
			});
			clickOnAnywhereStep.SetEndButton(Fade.GetComponentInChildren<Button>(), delegate
			{
				endStep.Execute();
			});
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: true);
			TutorialManager.Instance.TutorialHint.gameObject.SetActive(value: true);
			TutorialManager.Instance.FadeBackgroundIn();
			StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));
			TutorialManager.Instance.SetHintText(Localizer.text("TROPHY_TUTORIAL_5"));
			TutorialManager.Instance.SetTutorialHintRelativePosition(Fade.GetComponent<RectTransform>(), new Vector2(-0.3f, -1.5f));
			StartCoroutine(delayedHandMovement(TutorialManager.Instance.TutorialHint.gameObject, new Vector2(0.5f, 0f)));
		});
		endStep.AddOnExecuteAction(delegate
		{
			StopAllCoroutines();
			TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
			TutorialManager.Instance.FadeBackgroundOut();
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: false);
			TutorialManager.Instance.TutorialHint.gameObject.SetActive(value: false);
			// BackgroundFade is deactivated one second later, after FadeBackgroundOut has been
			// started.
			StartCoroutine(delayedFadeOutActive(TutorialManager.Instance.BackgroundFade.gameObject, 1f));
			GameData.Instance.tutorialTrophyRoomCompleted = true;
			GameData.Instance.savePlayerData();
			// Toggles the RectMask2D off for one frame and then back on.
			StartCoroutine(refreshMask());
			AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
			SWRVE.SendEvent("trophyTutorial", new SWRVE.EventBuilder().AddParam("action", "end"));
			// OnTutorialEnd is null if StartTutorial was never called.
			if (OnTutorialEnd != null)
			{
				OnTutorialEnd();
			}
		});
	}

	public void StartTutorial(TrophyRoomPanelHandler trophyHandler)
	{
		TutorialManager.Instance.BackgroundFade.gameObject.SetActive(value: true);
		TutorialManager.Instance.FadeBackgroundIn();
		// If the FinishTutorial trophy is not claimable or has negative progress, it is set to
		// progress 1 and ready to claim. FirstTrophy's tile is then refreshed and the trophy
		// counts recomputed.
		SavedTrophyData savedTrophyData = GameData.Instance.GetTrophiesData()[GameData.Instance.getTrophies().FinishTutorial.Id];
		if (!savedTrophyData.ReadyToClaim || savedTrophyData.Progress < 0)
		{
			savedTrophyData.Progress = 1;
			savedTrophyData.ReadyToClaim = true;
			FirstTrophy.GetComponent<TrophyTileHandler>().Refresh();
			GameData.Instance.InitTrophiesAmount();
		}
		// Scrolling stays disabled until endStep invokes OnTutorialEnd.
		trophyHandler.scrollTo.GetComponent<ScrollRect>().enabled = false;
		OnTutorialEnd = delegate
		{
			trophyHandler.scrollTo.GetComponent<ScrollRect>().enabled = true;
		};
		step0_clickAnywhere.Execute();
	}

	private IEnumerator delayedHint(float delay, string hint)
	{
		// Clears highlights after the frame ends, waits the delay, then shows the hint
		// highlighted. It is always positioned relative to CardsContinue, even when continueStep
		// calls it.
		yield return new WaitForEndOfFrame();
		TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
		yield return new WaitForSeconds(delay);
		TutorialManager.Instance.TutorialHint.gameObject.SetActive(value: true);
		TutorialManager.Instance.HighlightUIElement(TutorialManager.Instance.TutorialHint.gameObject);
		StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));
		TutorialManager.Instance.SetHintText(Localizer.text(hint));
		TutorialManager.Instance.SetTutorialHintRelativePosition(CardsContinue.GetComponent<RectTransform>(), new Vector2(-1f, 0.5f));
	}

	private IEnumerator delayedTextHint(GameObject target, Vector2 relativeOffset)
	{
		// Waits for the end of the frame, then positions the hint relative to the target.
		yield return new WaitForEndOfFrame();
		TutorialManager.Instance.SetTutorialHintRelativePosition(target.GetComponent<RectTransform>(), relativeOffset);
	}

	private IEnumerator delayedHandMovement(GameObject target, Vector2 offset)
	{
		// Positions the hand once the current frame has finished.
		yield return new WaitForEndOfFrame();
		TutorialManager.Instance.SetTutorialHand(target, offset);
	}

	private IEnumerator delayedHandMovement(GameObject target, float seconds, Vector2 offset)
	{
		// This overload waits real seconds and reactivates the hand before positioning it, since
		// the steps that use it hide the hand first.
		yield return new WaitForSeconds(seconds);
		TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: true);
		TutorialManager.Instance.SetTutorialHand(target, offset);
	}

	private IEnumerator delayedFadeOutActive(GameObject target, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		target.SetActive(value: false);
	}

	private IEnumerator refreshMask(bool withDeactivateTutorial = false)
	{
		// When withDeactivateTutorial is true, this object is deactivated after the mask is
		// re-enabled.
		mask.enabled = false;
		yield return new WaitForEndOfFrame();
		mask.enabled = true;
		if (withDeactivateTutorial)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	public void DeactivateTutorial()
	{
		// Unlike endStep, this does not mark the tutorial completed, save data, send the end event
		// or invoke OnTutorialEnd. It hides the overlay at once and deactivates this object a
		// frame later through refreshMask.
		StopAllCoroutines();
		TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
		TutorialManager.Instance.BackgroundFade.gameObject.SetActive(value: false);
		TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(value: false);
		TutorialManager.Instance.TutorialHint.gameObject.SetActive(value: false);
		StartCoroutine(delayedFadeOutActive(TutorialManager.Instance.BackgroundFade.gameObject, 1f));
		AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
		StartCoroutine(refreshMask(withDeactivateTutorial: true));
	}
}
