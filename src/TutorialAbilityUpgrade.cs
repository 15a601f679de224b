/*
 * Runs a guided tutorial that leads the player through upgrading one skill and then starting a
 * mission from the galaxy map. Each TutorialStep gets an execute action that highlights a target,
 * moves the tutorial hand and registers an end button whose click executes the next step, so
 * control only advances when the player clicks. Start builds the whole chain first and then picks
 * the entry point from the skill's saved level. If the skill has no level, it trims tokens to one,
 * saves and starts at step 1; otherwise it jumps to planet selection. The coroutines at the bottom
 * delay hand and hint placement.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialAbilityUpgrade : MonoBehaviour
{
    public GameObject SkillsSectionButton;
    public SkillsPanelHandler SkillsPanelHandler;
    public GameObject AbilityUpgradeButton;
    public GameObject UpgradeConfirmButton;
    public GameObject ClosePopupButton;
    public GameObject PopupBgButton;
    public GameObject PlaySectionButton;
    public ChapterMapUIHandler ChapterMap;
    public GameObject CloseMissionPopupButton;
    public ScrollRect GalaxyMapScroll;

    public GameObject PlayButton;

    /// <summary>
    /// The skill being upgraded: its Id picks the starting step, and its UpgradePrices give the
    /// cost checked in step 1.
    /// </summary>
    public Skill UpgradedSkill;

    public void Start()
    {
        var step1_ClickSkills = new TutorialStep();
        var step2_UpgradeToken = new TutorialStep();
        var step3_ConfirmUpgrade = new TutorialStep();
        var step4_ClosePopup = new TutorialStep();
        var step5_ClickPlaySection = new TutorialStep();
        var step6_SelectPlanet = new TutorialStep();
        var step7_ClickPlay = new TutorialStep();

        TutorialManager.Instance.BackgroundFade.gameObject.SetActive(true);
        TutorialManager.Instance.FadeBackgroundIn();

        step1_ClickSkills.AddOnExecuteAction(delegate
        {
            step1_ClickSkills.SetEndButton(SkillsSectionButton.GetComponent<Button>(), () =>
            {
                step2_UpgradeToken.Execute();
            });

            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
            StartCoroutine(delayedHandMovement(SkillsSectionButton));

            TutorialManager.Instance.HighlightUIElement(SkillsSectionButton);

            // Grants coins if the player cannot afford the level-0 price. It adds the full cost
            // rather than the shortfall, so a cost of 100 with 30 coins leaves 130.
            PriceListSpecs priceList = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(UpgradedSkill.UpgradePrices);
            int cost = priceList.getPriceAtLevel(0);
            int coins = GameData.Instance.getCoins();
            if (coins < cost)
            {
                GameData.Instance.addCoins(cost, "Tutorial", true);
            }

            // Destroys the first ScaleAnimOnEnable found under the popup background, so that
            // animation no longer runs when the background is enabled.
            Destroy(PopupBgButton.GetComponentInChildren<ScaleAnimOnEnable>());
        });

        step2_UpgradeToken.AddOnExecuteAction(delegate
        {
            // Turns off scrolling of the skills panel so the highlighted upgrade button cannot
            // move away from the hand.
            SkillsPanelHandler.GetComponentInChildren<ScrollRect>().enabled = false;
            SWRVE.SendEvent("tutorial.skillMenuOpen", null);
            TutorialManager.Instance.FadeBackgroundOutIn();

            step2_UpgradeToken.SetEndButton(AbilityUpgradeButton.GetComponent<Button>(), () =>
            {
                step3_ConfirmUpgrade.Execute();
            });

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            TutorialManager.Instance.SetTutorialHand(AbilityUpgradeButton);
            TutorialManager.Instance.HighlightUIElement(AbilityUpgradeButton);
            
            // The popup's close button stays disabled until step 4 re-enables it, so the popup
            // cannot be closed before the upgrade is confirmed.
            ClosePopupButton.GetComponent<Button>().enabled = false;
        });

        step3_ConfirmUpgrade.AddOnExecuteAction(delegate
        {
            SWRVE.SendEvent("tutorial.skillUpgrade", null);
            TutorialManager.Instance.TutorialHint.gameObject.SetActive(true);
            StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));
            TutorialManager.Instance.SetHintText(Localizer.text("UPGRADE_HEALTH"));
            TutorialManager.Instance.SetTutorialHintRelativePosition(UpgradeConfirmButton.GetComponent<RectTransform>(), new Vector2(-0.3f, -1.5f));

            step3_ConfirmUpgrade.SetEndButton(UpgradeConfirmButton.GetComponent<Button>(), () =>
            {
                step4_ClosePopup.Execute();
            });

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            TutorialManager.Instance.SetTutorialHand(UpgradeConfirmButton);
            TutorialManager.Instance.HighlightUIElement(UpgradeConfirmButton);
            TutorialManager.Instance.HighlightUIElement(TutorialManager.Instance.TutorialHint.gameObject);

            // Disabling the background button stops a tap outside the popup from closing it during
            // confirmation.
            PopupBgButton.GetComponent<Button>().enabled = false;
        });

        step4_ClosePopup.AddOnExecuteAction(delegate
        {
            step4_ClosePopup.SetEndButton(ClosePopupButton.GetComponent<Button>(), () =>
            {
                step5_ClickPlaySection.Execute();
            });

            // Step 4 does not clear earlier highlights, so the confirm button and hint stay
            // highlighted next to the close button.
            TutorialManager.Instance.SetHintText(Localizer.text("HEALTH_UPGRADED"));
            TutorialManager.Instance.SetTutorialHand(ClosePopupButton);
            TutorialManager.Instance.HighlightUIElement(ClosePopupButton);

            ClosePopupButton.GetComponent<Button>().enabled = true;
        });

        step5_ClickPlaySection.AddOnExecuteAction(delegate
        {
            // Locks the galaxy map scroll so the highlighted targets stay in place under the hand.
            GalaxyMapScroll.enabled = false;
            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);

            step5_ClickPlaySection.SetEndButton(PlaySectionButton.GetComponent<Button>(), () =>
            {
                step6_SelectPlanet.Execute();
            });

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            // Places the hand at the end of the frame instead of immediately, so it uses the
            // target's position after this frame's updates.
            StartCoroutine(delayedHandMovement(PlaySectionButton));
            TutorialManager.Instance.HighlightUIElement(PlaySectionButton);
            TutorialManager.Instance.FadeBackgroundOutIn();
            
            TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);
        });

        step6_SelectPlanet.AddOnExecuteAction(
            () => {
                GalaxyMapScroll.enabled = false;

                TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
               
                // Takes the planet handler for index 2 and grabs its 3D planet and select button.
                // The button is highlighted, and the planet is hidden again when that button is
                // clicked.
                PlanetUIHandler handler = ChapterMap.GetPlanetHandler(2);
                var planet3D = handler.PlanetRotator.gameObject;
                var selectButton = handler.PlanetSelectButton.gameObject;

                step6_SelectPlanet.SetEndButton(selectButton.GetComponent<Button>(), () =>
                {
                    planet3D.SetActive(false);
                    step7_ClickPlay.Execute();
                });

                // Moves the planet and all its children onto the UI layer and sets only its local
                // z to -100, keeping x and y.
                planet3D.SetLayerRecursively(LayerMask.NameToLayer("UI"));
                var pos = planet3D.transform.localPosition;
                planet3D.transform.localPosition = new Vector3(pos.x, pos.y, -100f);
             
                TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
                StartCoroutine(delayedHandMovement(selectButton));
                TutorialManager.Instance.HighlightUIElement(selectButton);
                TutorialManager.Instance.FadeBackgroundOutIn();
               
                TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);

                // Hides the mission popup's close button so the player can only continue through
                // the highlighted select button.
                CloseMissionPopupButton.SetActive(false);
        });

        step7_ClickPlay.AddOnExecuteAction(
            () => {
                SWRVE.SendEvent("tutorial.skillPlay", null);

                // The last step's end button only sends an analytics event; no further step
                // follows.
                step7_ClickPlay.SetEndButton(PlayButton.GetComponent<Button>(), () =>
                {
                    SWRVE.SendEvent("tutorial.secondMissionStart", null);
                });

                TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
                // Uses the timed overload, so the hand appears 0.3 seconds after this step starts
                // rather than at the end of the frame.
                StartCoroutine(delayedHandMovement(PlayButton, 0.3f));
                TutorialManager.Instance.HighlightUIElement(PlayButton);
                TutorialManager.Instance.FadeBackgroundOutIn();

            });

        var skillID = UpgradedSkill.Id;

        int level = GameData.Instance.getSkillLevel(skillID);

        // A nonzero level means the upgrade is already done, so steps 1 to 5 are skipped and the
        // tutorial resumes at planet selection.
        if (level != 0)
        {
            step6_SelectPlanet.Execute();
        }
        else
        {
            int tokens = GameData.Instance.getTokenCount(skillID);

            // we only want to leave one token available
            if (tokens != 1)
            {
                // Adds the difference needed to leave exactly one token: 4 tokens adds -3, and 0
                // tokens adds +1.
                GameData.Instance.addTokens(skillID, -(tokens - 1));
            }

            GameData.Instance.SendSkillStatusEvent();
            GameData.Instance.setActiveSkill(2, SkillIds.PLAYER_SKILL_HEALTH_PACK);
            // Saves the token change and the active skill before the first step runs.
            GameData.Instance.savePlayerData();

            step1_ClickSkills.Execute();
        }
    }

    /// <summary>
    /// Waits until the end of the frame before positioning the hint relative to the target's
    /// RectTransform, using the given offset.
    /// </summary>
    IEnumerator delayedTextHint(GameObject target, Vector2 relativeOffset)
    {
        yield return new WaitForEndOfFrame();
        TutorialManager.Instance.SetTutorialHintRelativePosition(target.GetComponent<RectTransform>(), relativeOffset);
    }

    IEnumerator delayedHandMovement(GameObject target)
    {
        yield return new WaitForEndOfFrame();

        TutorialManager.Instance.SetTutorialHand(target);
    }

    /// <summary>
    /// Overload that waits a set number of seconds instead of one frame before placing the hand.
    /// </summary>
    IEnumerator delayedHandMovement(GameObject target, float delay)
    {
        yield return new WaitForSeconds (delay);

        TutorialManager.Instance.SetTutorialHand(target);
    }
}
