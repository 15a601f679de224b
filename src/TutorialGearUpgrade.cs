/*
 * Guides the player through upgrading one skill and then starting a mission, using eight
 * TutorialStep objects chained by end-button callbacks. Start first reads the skill's level: a
 * non-zero level skips straight to planet selection (step 7); otherwise the token count is trimmed
 * or raised to exactly one, the data is saved, and the chain starts at the gear button. Step 1
 * tops up coins so the first upgrade is affordable. Along the way the steps disable scrolling and
 * competing buttons so the highlighted control is the one the player can use, and step 5
 * re-enables the close button that step 3 disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialGearUpgrade : MonoBehaviour {
	
	public GameObject GearSectionButton;
	public SkillsPanelHandler GearPanelHandler;
	public GameObject GearUpgradeButton;
	public GameObject UpgradeConfirmButton;
	public GameObject ClosePopupButton;
	public GameObject PopupBgButton;
	public GameObject PlaySectionButton;
	public ChapterMapUIHandler ChapterMap;
	public GameObject CloseMissionPopupButton;
	public ScrollRect GalaxyMapScroll;
	public GameObject PlayButton;

	/// <summary>
	/// The skill whose Id, UpgradePrices and gear-panel button drive steps 1–3 and the token check
	/// in Start.
	/// </summary>
	public Skill UpgradedSkill;

	public void Start()
	{
		// Tutorial step object(s)
		TutorialStep step1_ClickGear = new TutorialStep ();
		TutorialStep step2_SelectUpgrade = new TutorialStep ();
		TutorialStep step3_UpgradeToken = new TutorialStep ();
		TutorialStep step4_ConfirmUpgrade = new TutorialStep ();
		TutorialStep step5_ClosePopup = new TutorialStep ();
		TutorialStep step6_ClickPlaySection = new TutorialStep();
		TutorialStep step7_SelectPlanet = new TutorialStep();
		TutorialStep step8_ClickPlay = new TutorialStep();

		// Because of the fade in: the background should be active at the start of the scene
		TutorialManager.Instance.BackgroundFade.gameObject.SetActive (true);
		TutorialManager.Instance.FadeBackgroundIn ();

		// prepare tutorial steps
		step1_ClickGear.AddOnExecuteAction (delegate ()
			{
				step1_ClickGear.SetEndButton (GearSectionButton.GetComponent<Button>(), () =>
					{
						step2_SelectUpgrade.Execute();
					});

				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
				StartCoroutine(delayedHandMovement(GearSectionButton));
				TutorialManager.Instance.HighlightUIElement(GearSectionButton);

				PriceListSpecs priceListSpecs = ListConfig<PriceListSpecs,PriceListIds>.getSpecs(UpgradedSkill.UpgradePrices);
				// Only the level-0 price is checked, since the tutorial starts only when the skill
				// level is 0.
				int upgradeCost = priceListSpecs.getPriceAtLevel(0);
				int userCoins = GameData.Instance.getCoins();
				
				// Ensure player has enough coins to perform upgrade in tutorial
				if (userCoins < upgradeCost)
				{
					// The full price is added rather than the shortfall: with a price of 100 and
					// 40 coins the player ends with 140.
					GameData.Instance.addCoins(upgradeCost, "Tutorial", true);
				}
				
				// Remove the pop up animation for this popup, since the free to play tutorial has a problem to click this button afterwards
				GameObject.Destroy( this.PopupBgButton.GetComponentInChildren<ScaleAnimOnEnable>() );
			});

		step2_SelectUpgrade.AddOnExecuteAction (delegate ()
			{
				SWRVE.SendEvent("tutorial.gearMenuOpen");
				GameObject gearSkillButton = GearPanelHandler.GetSkillButton(UpgradedSkill);

				// Freezes the gear panel's scroll so the skill button stays under the hand.
				GearPanelHandler.GetComponentInChildren<ScrollRect>().enabled = false;

				step2_SelectUpgrade.SetEndButton (gearSkillButton.GetComponentInChildren<Button>(), () =>
					{
						step3_UpgradeToken.Execute();
					});

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				StartCoroutine(delayedHandMovement(gearSkillButton));
				TutorialManager.Instance.HighlightUIElement(gearSkillButton);
				TutorialManager.Instance.FadeBackgroundOutIn();
			});

		step3_UpgradeToken.AddOnExecuteAction (delegate ()
			{
				step3_UpgradeToken.SetEndButton (GearUpgradeButton.GetComponent<Button>(), () =>
					{
						step4_ConfirmUpgrade.Execute();
					});

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				// Placed immediately, unlike steps 1 and 2, which wait for the end of the frame.
				TutorialManager.Instance.SetTutorialHand (GearUpgradeButton);
				TutorialManager.Instance.HighlightUIElement (GearUpgradeButton);
				// Keeps the player from leaving the upgrade popup before confirming; step 5
				// enables it again.
				ClosePopupButton.GetComponent<Button>().enabled = false;
			});

		step4_ConfirmUpgrade.AddOnExecuteAction (delegate ()
			{
				SWRVE.SendEvent("tutorial.gearUpgrade");
				TutorialManager.Instance.TutorialHint.gameObject.SetActive (true);
				StartCoroutine( TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f) );

				TutorialManager.Instance.SetHintText (Localizer.text ("UPGRADE_HEALTHPACK"));
				// The hint sits at an offset of (-0.3, -1.5) from the confirm button and is
				// highlighted below so it stays above the faded background.
				TutorialManager.Instance.SetTutorialHintRelativePosition (UpgradeConfirmButton.GetComponent<RectTransform>(), new Vector2(-0.3f, -1.5f));

				step4_ConfirmUpgrade.SetEndButton (UpgradeConfirmButton.GetComponent<Button>(), () =>
					{
						step5_ClosePopup.Execute();
					});

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				TutorialManager.Instance.SetTutorialHand (UpgradeConfirmButton);
				TutorialManager.Instance.HighlightUIElement (UpgradeConfirmButton);
				TutorialManager.Instance.HighlightUIElement (TutorialManager.Instance.TutorialHint.gameObject);

				// disable the popup behind
				PopupBgButton.GetComponent<Button>().enabled = false;
			});

		step5_ClosePopup.AddOnExecuteAction (delegate ()
			{
				step5_ClosePopup.SetEndButton (ClosePopupButton.GetComponent<Button>(), () =>
					{
						step6_ClickPlaySection.Execute();
					});

				TutorialManager.Instance.SetHintText (Localizer.text ("HEALTHPACK_UPGRADED"));
				TutorialManager.Instance.SetTutorialHand (ClosePopupButton);
				TutorialManager.Instance.HighlightUIElement (ClosePopupButton);
				ClosePopupButton.GetComponent<Button>().enabled = true;
			});

		step6_ClickPlaySection.AddOnExecuteAction (delegate () 
			{
				// Disabled in both step 6 and step 7 because Start can enter step 7 directly and
				// skip step 6.
				GalaxyMapScroll.enabled = false;
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive (true);

				step6_ClickPlaySection.SetEndButton (PlaySectionButton.GetComponent<Button>(), () =>
					{
						step7_SelectPlanet.Execute();
					});
				
				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				StartCoroutine( delayedHandMovement(PlaySectionButton));
				TutorialManager.Instance.HighlightUIElement(PlaySectionButton);
				TutorialManager.Instance.FadeBackgroundOutIn();
				TutorialManager.Instance.TutorialHint.gameObject.SetActive (false);
			});

		step7_SelectPlanet.AddOnExecuteAction (delegate () 
			{
				GalaxyMapScroll.enabled = false;
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive (true);
				
				// The handler for planet index 3 supplies both the rotating 3D planet and its
				// select button.
				PlanetUIHandler planetlUIHandler = ChapterMap.GetPlanetHandler( 3 );
				GameObject planet3D = planetlUIHandler.PlanetRotator.gameObject;
				GameObject planetSelectButton = planetlUIHandler.PlanetSelectButton.gameObject;

				step7_SelectPlanet.SetEndButton (planetSelectButton.GetComponent<Button>(), () =>
					{
						// different from the planet map animation so just hide it
						planet3D.SetActive( false );
						
						step8_ClickPlay.Execute();
					});

				// sorting layer update to show the planet, leave over the background
				GameObjectExtension.SetLayerRecursively( planet3D, LayerMask.NameToLayer("UI") );
				// push the rotation n backwards so the player does not move on this
				Vector3 tmpPlanetPos = planet3D.transform.localPosition;
				// Keeps x and y and sets z to -100.
				planet3D.transform.localPosition = new Vector3(tmpPlanetPos.x, tmpPlanetPos.y, -100);

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				StartCoroutine( delayedHandMovement(planetSelectButton));
				TutorialManager.Instance.HighlightUIElement(planetSelectButton);
				TutorialManager.Instance.FadeBackgroundOutIn();
				TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);
				
				// Hides the mission popup's close button so play is the only way forward.
				CloseMissionPopupButton.SetActive(false);
			});

		step8_ClickPlay.AddOnExecuteAction(delegate ()
			{
                SWRVE.SendEvent("tutorial.gearPlay");
				// The end callback only sends an event and runs no further step, so the chain ends
				// at this click.
				step8_ClickPlay.SetEndButton(PlayButton.GetComponent<Button>(), () =>
					{
                        SWRVE.SendEvent("tutorial.bossMissionStart");
					});

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				StartCoroutine(delayedHandMovement(PlayButton, 0.3f));
				TutorialManager.Instance.HighlightUIElement(PlayButton);
				TutorialManager.Instance.FadeBackgroundOutIn();
			});
			
		// keep the skill level in stock if bought during the tutorial, so the next times this works as expected
		string skillId = UpgradedSkill.Id;
		// The skill level decides where the tutorial starts.
		int currentSkillLevel = GameData.Instance.getSkillLevel (skillId);

		// don't need steps if the skill has already been upgraded
		if (currentSkillLevel != 0) {
			step7_SelectPlanet.Execute();
		} else {
			// make sure the player has the one that he has to upgrade and only one
			int skillTokens = GameData.Instance.getTokenCount (skillId);
			
			if (skillTokens != 1) {
				// Brings the count to one: 3 tokens adds -2, and 0 tokens adds +1.
				GameData.Instance.addTokens (skillId, -(skillTokens - 1));
			}
			
			// The status event and save run before step 1 so the adjusted token count is stored.
			GameData.Instance.SendSkillStatusEvent();
			GameData.Instance.savePlayerData ();
			
			step1_ClickGear.Execute();
		}
	}

	/// <summary>
	/// Moves the hand after a delay in seconds; step 8 uses 0.3.
	/// </summary>
	private IEnumerator delayedHandMovement(GameObject target, float delay)
	{
		yield return new WaitForSeconds(delay);
		TutorialManager.Instance.SetTutorialHand(target);
	}

	/// <summary>
	/// Moves the hand at the end of the frame, after layout has updated.
	/// </summary>
	private IEnumerator delayedHandMovement(GameObject target)
	{
		yield return new WaitForEndOfFrame();
		TutorialManager.Instance.SetTutorialHand (target);
	}

	// Because of how the buttons are set and restored: delayed displays were needed
	private IEnumerator delayedTextHint(GameObject target, Vector2 relativeOffset)
	{
		yield return new WaitForEndOfFrame ();
		TutorialManager.Instance.SetTutorialHintRelativePosition (target.GetComponent<RectTransform>(), relativeOffset);
	}
}
