/*
 * Runs the base-building tutorial as a numbered state machine driven from LateUpdate, using the
 * inherited _tutorialState from 201 up to 230. Most action states do their work once and step into
 * the following state, which does nothing until something increments it again. That can be an
 * Invoke timer, the slot-selection callback from BaseController, the camera-drag callback, a
 * time-gate check or a public AdvanceToNextState call. Tap and swipe locks on BaseController, plus
 * TypeToLimitTap, keep input narrowed to the step being taught. Analytics events are prefixed and
 * sent at most once per instance.
 */
using Swrve;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BaseBuildingInGameTutorial : InGameTutorial
{
	[Header("Base Building Specific Objects")]
	public GameObject TapBuildButton;

	public GameObject TapCompleteNowButton;

	/// <summary>
	/// Found by name in Start; its slot-change event is subscribed there and unsubscribed in
	/// OnDestroy.
	/// </summary>
	private BaseController BaseController;

	public BaseBuildingPinchToZoomAndSlideToMove BaseBuildingPinchToZoomAndSlideToMove;

	public ObjectiveArrow ObjectiveArrow;

	public JoystickPlacer JoystickPlacer;

	public Color StandardSlotMarkerColor;

	public Color DefenceSlotMarkerColor;

	public GameObject BaseBuildingScrollistRoot;

	public GameObject BaseBuildingScrollistContent;

	public BaseBuildingPanel BuildingUpgradePanel;

	/// <summary>
	/// Hand offset captured in Start, so steps that switch to ButtonHandOffset or
	/// InstantCompleteHandOffset can restore it later.
	/// </summary>
	private Vector3 DefaultHandOffset;

	public Vector3 ButtonHandOffset;

	public Vector3 InstantCompleteHandOffset;

	public BaseBuildingTutorialCompleteScreenHandler TutorialCompleteScreenHandler;

	public Transform SlideMarker0;

	public Transform SlideMarker1;

	public Transform SlideMarker2;

	private GameObject BuildButtonToUse;

	private GameObject CompleteNowButtonToUse;

	/// <summary>
	/// Build button of the scroll-list panel the hand points at; null means state 210 has not found
	/// it yet.
	/// </summary>
	private GameObject ScrollListHandTarget;

	private bool BaseTutorialInitiated;

	private bool Slot0Found;

	private bool Slot1Found;

	/// <summary>
	/// Id of the first slot holding BUILDING_STANDARD_B, set in state 217 and used to index
	/// SlotList there.
	/// </summary>
	private int SlotBuildingIsAt = -1;

	private Coroutine HideTextCoroutine;

	private string CurrentTutorialText = string.Empty;

	/// <summary>
	/// Names already sent by SendBaseTutorialEvent; created only when the tutorial starts unseen.
	/// </summary>
	private List<string> BaseTutorialSentEvents;

	private bool ArmourBuildingIsAlreadyInBase;

	protected override void Start()
	{
		// Depends on objects named exactly "LevelController" and "BaseController" being in the
		// scene; GetComponent is called on the Find result without a check.
		_levelController = GameObject.Find("LevelController").GetComponent<LevelController>();
		BaseController = GameObject.Find("BaseController").GetComponent<BaseController>();
		BaseController.OnSlotIndexSelectedByPlayerChangedAction += ActiveSlotHaveChanged;
		DefaultHandOffset = handIndicator.GetComponent<TutorialHandHandler>().handOffset;
	}

	private void SetHandToButton(GameObject Button)
	{
		Vector3 position = Button.transform.position;
		// Projects the button's world position through the base camera and UI camera into canvas
		// pixels. The result is then shifted 44 pixels right and placed with the tutorial hand
		// camera, so DefaultHandOffset still applies on top.
		Vector2 screenPixels = UIExtensions.WorldPositionToScreenPixels(position, BaseController.BaseCamera, BaseController.UiCamera, BaseController.MainCanvas.GetComponent<RectTransform>());
		screenPixels.x += 44f;
		UIExtensions.MoveToScreenPixelPosition(handIndicator.GetComponent<TutorialHandHandler>().handRoot.transform, screenPixels, BaseController.TutorialHandCamera);
	}

	public void SetCurrentHandRootSpecialSlideAnimationActive(bool Active)
	{
		GameObject handRoot = handIndicator.GetComponent<TutorialHandHandler>().handRoot;
		Animator handAnimator = handRoot.GetComponent<Animator>();
		// With no Animator on the hand root, the call does nothing.
		if (!(handAnimator == null))
		{
			if (!Active)
			{
				handAnimator.SetBool("TapHoldStateIsActive", false);
			}
			else
			{
				handAnimator.SetBool("TapHoldStateIsActive", true);
			}
		}
	}

	protected void setHandIndicatorWorldPosition(Vector3 Position, bool hideHand = false, bool UseSpecialSlideAnimation = false)
	{
		// Uses Unity's object truth test, so a destroyed handIndicator also counts as absent.
		if ((bool)handIndicator)
		{
			handIndicator.SetActive(true);
			handIndicator.GetComponent<TutorialHandHandler>().setWorldPosition(Position);
			handIndicator.GetComponent<TutorialHandHandler>().handRoot.SetActive(!hideHand);
		}
	}

	public void OnDestroy()
	{
		if (BaseController != null)
		{
			// Removes the handler so BaseController stops calling into this destroyed component.
			BaseController.OnSlotIndexSelectedByPlayerChangedAction -= ActiveSlotHaveChanged;
		}
	}

	private bool CheckIfBaseControllerIsReady()
	{
		return BaseController.ControllerFinishedStart;
	}

	protected override void LateUpdate()
	{
		// Nothing runs, initialisation included, until BaseController has finished its own Start,
		// because the slot list and tutorial-seen flag come from it.
		if (!CheckIfBaseControllerIsReady())
		{
			return;
		}
		// One-time setup, run on the first ready frame.
		if (!BaseTutorialInitiated)
		{
			if (!BaseController.GetTutorialSeen())
			{
				BaseTutorialSentEvents = new List<string>();
				ScrollListHandTarget = null;
				// Keeps the building list's enable animation off for the whole tutorial; state 227
				// turns it back on.
				BaseBuildingScrollistRoot.GetComponent<BaseBuildingEnableAnimation>().enabled = false;
				_tutorialState = 201;
			}
			else
			{
				// Tutorial already seen: portraits and this object are deactivated, so LateUpdate
				// stops running.
				talkingPortraits.gameObject.SetActive(false);
				base.gameObject.SetActive(false);
			}
			BaseTutorialInitiated = true;
			BuildButtonToUse = TapBuildButton;
			CompleteNowButtonToUse = TapCompleteNowButton;
			if (PushNotificationsManager.Instance != null)
			{
				PushNotificationsManager.Instance.CancelNotification(LocalPushNotificationIds.NOTIFY_BASE_UNLOCKED);
			}
		}
		if (_player == null)
		{
			_player = GameObject.FindGameObjectWithTag("Player");
		}
		switch (_tutorialState)
		{
		// States 201 to 204 show the welcome text, then the hold-and-swipe hint, which waits for
		// the first camera drag.
		case 201:
			BaseController.SetIsTutorialTapLocked(true);
			SendBaseTutorialEvent("start");
			ShowWelcomeToBaseTutorial();
			break;
		case 202:
			break;
		case 203:
			SendBaseTutorialEvent("showHoldAndSwipeToMove");
			ShowHoldAndSwipe();
			ShowSwipeAnimation();
			BaseBuildingPinchToZoomAndSlideToMove.OnCameraDragAction += CameraDragDetected;
			break;
		case 204:
			// Set every frame while waiting for the drag that CameraDragDetected turns into a
			// delayed step to 205.
			SetCurrentHandRootSpecialSlideAnimationActive(true);
			break;
		case 205:
			// If an armour building (BUILDING_STANDARD_A) already stands, the build steps are
			// skipped and the flow jumps to 217.
			foreach (BaseSlot slot in BaseController.SlotList)
			{
				if (slot.BuildingType == BaseBuildingType.BUILDING_STANDARD_A)
				{
					ArmourBuildingIsAlreadyInBase = true;
					break;
				}
			}
			if (!ArmourBuildingIsAlreadyInBase)
			{
				BaseController.TypeToLimitTap = BaseBuildingType.BUILDING_STANDARD_A;
				handIndicator.gameObject.SetActive(value: false);
				BaseController.SetIsTutorialSwipeLocked(bIsLocked: true);
				int tutorialSlotId = BaseBuildingConfig.Instance.TutorialStandardSlotId;
				// A configured id of -1 falls back to the first standard slot in SlotList.
				// SlotList is then indexed by that id, so ids are assumed to match list positions.
				if (tutorialSlotId == -1)
				{
					foreach (BaseSlot slot in BaseController.SlotList)
					{
						if (slot.Type == BaseSlotType.SLOT_TYPE_STANDARD)
						{
							tutorialSlotId = slot.Id;
							break;
						}
					}
				}
				BaseBuildingPinchToZoomAndSlideToMove.MoveTutorialCameraToPosition(BaseController.SlotList[tutorialSlotId].Position, 1.5f);
				// Moves into waiting state 206; the timer matches the 1.5 second camera move and
				// then steps to 207.
				AdvanceToNextState();
				Invoke("AdvanceToNextState", 1.5f);
			}
			else
			{
				_tutorialState = 217;
			}
			break;
		case 206:
			break;
		case 207:
			BaseBuildingPinchToZoomAndSlideToMove.ResetIsPanning();
			SendBaseTutorialEvent("tapTheBuildingSlot");
			SetTutorialHandOffset(DefaultHandOffset);
			setHandIndicatorUIPosition(SlideMarker0.gameObject);
			SetCurrentHandRootSpecialSlideAnimationActive(false);
			SetTutorialTextOnBarAndHideLater(Localizer.text("BASETUTORIAL_TAP_BUILDING_SLOT"));
			BaseController.SetIsTutorialSwipeLocked(bIsLocked: true);
			// Taps are unlocked only now, so the slot tap taught here can reach
			// SwitchStateOnSlotFound while in state 208.
			BaseController.SetIsTutorialTapLocked(bIsLocked: false);
			AdvanceToNextState();
			break;
		case 208:
			break;
		// Entered from 208 once the right slot is selected: limits taps and swipes are released
		// and the building list opens with armour as the tutorial building.
		case 209:
		{
			BaseController.TypeToLimitTap = BaseBuildingType.BUILDING_NONE;
			talkingPortraits.HideTalkingHead(0f);
			BaseController.SetIsTutorialSwipeLocked(bIsLocked: false);
			handIndicator.gameObject.SetActive(value: false);
			BaseController.SetTutorialActiveBuilding(BaseBuildingType.BUILDING_STANDARD_A);
			BaseController.ShowBuildingsList();
			SendBaseTutorialEvent("clickBuildArmor");
			AdvanceToNextState();
			ScrollListHandTarget = null;
			break;
		}
		case 210:
			if (!BaseController.GetTimeGatesEnabled())
			{
				BaseController.SetIsTutorialSwipeLocked(bIsLocked: true);
			}
			// Searched every frame until the armour panel exists in the scroll content, because
			// the list may not be populated on the frame it is shown.
			if (ScrollListHandTarget == null)
			{
				foreach (Transform item in BaseBuildingScrollistContent.transform)
				{
					Transform current = item;
					if (current.gameObject.GetComponent<BaseBuildingPanel>().GetAssignedBuildingType() == BaseBuildingType.BUILDING_STANDARD_A)
					{
						ScrollListHandTarget = current.gameObject.GetComponent<BaseBuildingPanel>().BuildUpgradeButton.gameObject;
						SetTutorialHandOffset(ButtonHandOffset);
						setHandIndicatorUIPosition(ScrollListHandTarget);
						break;
					}
				}
			}
			break;
		case 211:
			ScrollListHandTarget = null;
			BaseController.ClearSLideAction();
			// Stays in 211, repeating the reset, until time gates are on. The hand is then placed
			// on the complete-now button.
			if (BaseController.GetTimeGatesEnabled())
			{
				SendBaseTutorialEvent("clickCompleteNow1");
				BaseController.SetIsTutorialSwipeLocked(bIsLocked: true);
				BaseController.SetIsTutorialTapLocked(bIsLocked: true);
				SetTutorialTextOnBarAndHideLater(Localizer.text("BASETUTORIAL_BUILDING_IMPROVES_ARMOR"));
				StopHideText();
				SetTutorialHandOffset(DefaultHandOffset);
				SetHandToButton(TapCompleteNowButton);
				AdvanceToNextState();
			}
			break;
		case 212:
			// Waits until time gates switch off before moving on.
			if (!BaseController.GetTimeGatesEnabled())
			{
				AdvanceToNextState();
			}
			break;
		case 213:
			// Hand is parked on SlideMarker2 hidden instead of deactivated, so later
			// setHandIndicatorUIPosition calls can show it again.
			BaseController.DeactivateAllSlots();
			setHandIndicatorUIPosition(SlideMarker2.gameObject, hideHand: true);
			AdvanceToNextState();
			break;
		case 214:
			StopHideText();
			SetTutorialTextOnBar(Localizer.text("BASETUTORIAL_THIS_BUILDING_GIVES_YOU"));
			// Text stays for 4 seconds; 215 waits, then 216 passes straight to 217.
			Invoke("AdvanceToNextState", 4f);
			AdvanceToNextState();
			break;
		case 215:
			break;
		case 216:
			AdvanceToNextState();
			break;
		case 217:
		{
			talkingPortraits.HideTalkingHead(0f);
			// Assumes a BUILDING_STANDARD_B building exists; if none is found, SlotBuildingIsAt
			// stays -1 when SlotList is indexed.
			foreach (BaseSlot slot in BaseController.SlotList)
			{
				if (slot.BuildingType == BaseBuildingType.BUILDING_STANDARD_B)
				{
					SlotBuildingIsAt = slot.Id;
					break;
				}
			}
			BaseController.SetIsTutorialSwipeLocked(bIsLocked: true);
			BaseBuildingPinchToZoomAndSlideToMove.MoveTutorialCameraToPosition(BaseController.SlotList[SlotBuildingIsAt].Position, 1.5f);
			AdvanceToNextState();
			Invoke("AdvanceToNextState", 1.5f);
			break;
		}
		case 218:
			break;
		case 219:
			BaseBuildingPinchToZoomAndSlideToMove.ResetIsPanning();
			// Only that building type can be tapped while state 220 waits.
			BaseController.TypeToLimitTap = BaseBuildingType.BUILDING_STANDARD_B;
			SendBaseTutorialEvent("tapToSeeMoreInfo");
			SetTutorialHandOffset(DefaultHandOffset);
			setHandIndicatorUIPosition(SlideMarker0.gameObject);
			SetTutorialTextOnBarAndHideLater(Localizer.text("BASETUTORIAL_TAP_TO_SEE_MORE"));
			BaseController.SetIsTutorialSwipeLocked(bIsLocked: true);
			BaseController.SetIsTutorialTapLocked(bIsLocked: false);
			AdvanceToNextState();
			break;
		case 220:
			break;
		case 221:
		{
			StopHideText();
			SendBaseTutorialEvent("clickUpgrade");
			SetTutorialTextOnBarAndHideLater(Localizer.text("BASETUTORIAL_THIS_GENERATES_CRYSTALS"));
			StopHideText();
			// Without time gates, the x offset is halved and mirrored, for example x = 80 becomes
			// -40, so the hand sits on the other side of the upgrade button.
			if (!BaseController.GetTimeGatesEnabled())
			{
				Vector3 handOffset = ButtonHandOffset;
				handOffset.x *= -0.5f;
				SetTutorialHandOffset(handOffset);
			}
			else
			{
				SetTutorialHandOffset(ButtonHandOffset);
			}
			setHandIndicatorUIPosition(BuildingUpgradePanel.BuildUpgradeButton.gameObject);
			AdvanceToNextState();
			break;
		}
		case 222:
			break;
		case 223:
			SendBaseTutorialEvent("clickCompleteNow2");
			SetTutorialHandOffset(DefaultHandOffset);
			SetHandToButton(TapCompleteNowButton);
			talkingPortraits.HideTalkingHead(0f);
			SetTutorialTextOnBarAndHideLater(Localizer.text("BASETUTORIAL_CRYSTALS_ARE_NEEDED"));
			StopHideText();
			BaseController.SetIsTutorialTapLocked(bIsLocked: true);
			AdvanceToNextState();
			break;
		case 224:
			// Same time-gate wait as 212, for the second instant completion.
			if (!BaseController.GetTimeGatesEnabled())
			{
				AdvanceToNextState();
			}
			break;
		case 225:
			BaseController.TypeToLimitTap = BaseBuildingType.BUILDING_NONE;
			BaseController.DeactivateAllSlots();
			setHandIndicatorUIPosition(SlideMarker2.gameObject, hideHand: true);
			AdvanceToNextState();
			break;
		case 226:
			StopHideText();
			// Returns the camera to the configured base centre while the completion screen shows
			// for 4.5 seconds.
			BaseBuildingPinchToZoomAndSlideToMove.MoveTutorialCameraToPosition(BaseBuildingConfig.Instance.BaseCenter, 2f);
			BaseBuildingPinchToZoomAndSlideToMove.ResetCameraSlidePosition();
			TutorialCompleteScreenHandler.Show(4.5f);
			SetTutorialTextOnBarAndHideLater(Localizer.text("BASETUTORIAL_YOU_FINISHED_TUTORIAL"));
			AdvanceToNextState();
			break;
		case 227:
			SendBaseTutorialEvent("complete");
			BaseController.ClearSLideAction();
			BaseController.SetIsTutorialTapLocked(bIsLocked: false);
			BaseController.SetIsTutorialSwipeLocked(bIsLocked: false);
			BaseBuildingScrollistRoot.GetComponent<BaseBuildingEnableAnimation>().enabled = true;
			AdvanceToNextState();
			// UnlockBase fires after 6 seconds; 229 follows at 8 seconds, hides the bar and
			// schedules destruction.
			Invoke("AdvanceToNextState", 8f);
			Invoke("UnlockBase", 6f);
			break;
		case 228:
			break;
		case 229:
			hideTutorialBar();
			ShutMeDown();
			AdvanceToNextState();
			break;
		case 230:
			break;
		}
	}

	private void UnlockBase()
	{
		BaseController.UnlockBase();
	}

	private void DestroyMe()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void ShutMeDown()
	{
		// Destroys the whole object 5 seconds later; state 230 idles until then.
		Invoke("DestroyMe", 5f);
	}

	private void SetTutorialHandOffset(Vector3 Offset)
	{
		handIndicator.GetComponent<TutorialHandHandler>().handOffset = Offset;
	}

	public void SetTutorialHand(GameObject uiItem, bool hideHand = false)
	{
		setHandIndicatorUIPosition(uiItem, hideHand);
	}

	public int GetTutorialState()
	{
		return _tutorialState;
	}

	public void AdvanceToNextState()
	{
		_tutorialState++;
	}

	public void ActiveSlotHaveChanged(int Id)
	{
		// Negative ids are ignored.
		if (Id > -1)
		{
			SwitchStateOnSlotFound(BaseController.SlotList[Id].Type, Id);
		}
	}

	public bool SwitchStateOnSlotFound(BaseSlotType SlotType, int SlotId)
	{
		// Advances only while waiting in state 208, and only for a standard slot. A configured
		// tutorial slot id of -1 accepts any standard slot; otherwise the id must match.
		if (_tutorialState == 208 && SlotType == BaseSlotType.SLOT_TYPE_STANDARD && (BaseBuildingConfig.Instance.TutorialStandardSlotId == -1 || SlotId == BaseBuildingConfig.Instance.TutorialStandardSlotId))
		{
			AdvanceToNextState();
			return true;
		}
		return false;
	}

	private void ShowWelcomeToBaseTutorial()
	{
		SetTutorialTextOnBar(Localizer.text("BASETUTORIAL_WELCOME"));
		AdvanceToNextState();
		// Immediate step to 202 to wait; the timer moves to 203 after 3.5 seconds.
		Invoke("AdvanceToNextState", 3.5f);
	}

	private void ShowHoldAndSwipe()
	{
		SetTutorialTextOnBar(Localizer.text("BASETUTORIAL_HOLD_AND_SWIPE"));
		AdvanceToNextState();
	}

	private void UpdateMarkerPosition(float Value)
	{
		// Interpolates between SlideMarker1 and SlideMarker2; Value 0.5 puts SlideMarker0 at the
		// midpoint. Local z is then zeroed so the marker stays on its canvas plane.
		SlideMarker0.transform.position = SlideMarker1.transform.position + (SlideMarker2.transform.position - SlideMarker1.transform.position) * Value;
		Vector3 localPosition = SlideMarker0.transform.localPosition;
		localPosition.z = 0f;
		SlideMarker0.transform.localPosition = localPosition;
		setHandIndicatorUIPosition(SlideMarker0.gameObject);
	}

	private void ShowSwipeAnimation()
	{
		// Loops a 0 to 1 tween over 2.35 seconds, calling UpdateMarkerPosition each tick, until
		// HideSwipeAnimation stops every iTween on this object.
		iTween.ValueTo(base.gameObject, iTween.Hash("from", 0, "to", 1, "time", 2.35f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "UpdateMarkerPosition", "looptype", iTween.LoopType.loop));
	}

	private void HideSwipeAnimation()
	{
		iTween.Stop(base.gameObject);
		SlideMarker0.transform.localPosition = Vector3.zero;
		setHandIndicatorUIPosition(SlideMarker0.gameObject);
	}

	private void HideTutorialInSeconds(float Seconds)
	{
		Invoke("AdvanceToNextState", Seconds);
	}

	private IEnumerator HideTextDelayed()
	{
		// The talking head stays for 3 seconds, then fades over 1 second.
		yield return new WaitForSeconds(3f);
		talkingPortraits.HideTalkingHead(1f);
	}

	private void StopHideText()
	{
		// Stops the pending hide without clearing the field; HideText can start a new one later.
		if (HideTextCoroutine != null)
		{
			StopCoroutine(HideTextCoroutine);
		}
	}

	private void HideText()
	{
		if (HideTextCoroutine != null)
		{
			StopCoroutine(HideTextCoroutine);
		}
		// Restarting replaces any pending hide, so only the newest text's 3 second timer runs.
		HideTextCoroutine = StartCoroutine(HideTextDelayed());
	}

	private void SetTutorialTextOnBar(string Text, bool Animate = true)
	{
		// Text equal to CurrentTutorialText is not shown again.
		if (!CurrentTutorialText.Equals(Text))
		{
			talkingPortraits.ShowTalkingHead();
			talkingPortraits.SetText(Text);
		}
	}

	private void SetTutorialTextOnBarAndHideLater(string TextToShow)
	{
		SetTutorialTextOnBar(TextToShow);
		HideText();
	}

	private void ShowTutorialCompleteText()
	{
		if (HideTextCoroutine != null)
		{
			StopCoroutine(HideTextCoroutine);
		}
		SetTutorialTextOnBar(Localizer.text("BASETUTORIAL_COMPLETE"));
		Invoke("TurnOffTalkingPortraits", 5f);
	}

	private void TurnOffTalkingPortraits()
	{
		talkingPortraits.gameObject.SetActive(false);
	}

	private void ShowBaseUnderAttack()
	{
		StopCoroutine(HideTextCoroutine);
		Invoke("StartBaseAttack", 2.5f);
	}

	private void StartBaseAttack()
	{
		AdvanceToNextState();
		ShutMeDown();
	}

	public void Stop()
	{
		stopGame();
	}

	public void Resume()
	{
		startGame();
	}

	private void SendBaseTutorialEvent(string EventPostFixName)
	{
		// For example "start" is sent as "basetutorial.start". User attributes are sent with each
		// new event.
		string eventName = "basetutorial." + EventPostFixName;
		if (!BaseTutorialSentEvents.Contains(eventName))
		{
			SWRVE.SendEvent(eventName);
			SWRVE.SendUserAttributes();
			BaseTutorialSentEvents.Add(eventName);
		}
	}

	private void CameraDragDetected()
	{
		// Unsubscribes first, so only the first drag counts; the swipe loop and hand are removed,
		// and 205 follows after 1.5 seconds.
		BaseBuildingPinchToZoomAndSlideToMove.OnCameraDragAction -= CameraDragDetected;
		HideSwipeAnimation();
		handIndicator.SetActive(value: false);
		talkingPortraits.HideTalkingHead(0f);
		Invoke("AdvanceToNextState", 1.5f);
	}
}
