/*
 * Runs a two-step tutorial that shows the background fade, sends analytics, and highlights a
 * continue button. The hand appears on that button only after a 2-second delay. Clicking continue
 * executes the second step, which cancels the delayed hand if it has not shown yet and hides the
 * fade.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialChestOpening : MonoBehaviour
{
    public GameObject ContinueButton;
    /// <summary>
    /// Keeps the delayed-hand coroutine so step 2 can stop it if continue is clicked before the 2
    /// seconds pass.
    /// </summary>
    Coroutine continueHandMovementCoroutine;
    protected virtual void Start()
    {
        var step1_clickContinue = new TutorialStep();
        var step2_selectCard = new TutorialStep();

        TutorialManager.Instance.BackgroundFade.gameObject.SetActive(true);

        SWRVE.SendEvent("tutorial.chestLottery", null);

        SWRVE.SendUserAttributes(false);

        step1_clickContinue.AddOnExecuteAction(
            delegate
            {
                step1_clickContinue.SetEndButton(ContinueButton.GetComponent<Button>(), () =>
                {
                    step2_selectCard.Execute();
                });

                continueHandMovementCoroutine = StartCoroutine(delayedHandShow(ContinueButton, 2f));
                TutorialManager.Instance.HighlightUIElement(ContinueButton);
            });

        step2_selectCard.AddOnExecuteAction(
            () => {
                // Stops the delayed hand from appearing on a button the player has already
                // clicked.
                StopCoroutine(continueHandMovementCoroutine);

                TutorialManager.Instance.BackgroundFade.gameObject.SetActive(false);
            });

        step1_clickContinue.Execute();
    }

    IEnumerator delayedHandShow(GameObject target, float delay)
    {
        yield return new WaitForSeconds(delay);
        TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
        TutorialManager.Instance.SetTutorialHand(target);
    }
}
