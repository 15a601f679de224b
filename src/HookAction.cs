/*
 * Fires a fan of pooled hooks from the boss toward a target and, when a hook grabs, drags the
 * target's rigidbody toward the hook tip while the skill and attack buttons are locked.
 * StartAction draws and configures the hooks, then schedules the end of the action after the
 * spread and shrink durations, whether or not any hook grabs. Each hook's grab callback starts its
 * own pulling coroutine on the LevelController, which runs until that hook's line renderer object
 * is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/HookAction")]
public class HookAction : BossAction {
	public GameObject Hook;

	[Header ("Hook length and speed settings")]
	[Range(10, 50)]
	[Tooltip("This means how long should hook be at the end of spreading.")]
	public float SpreadDistance = 20f;
	[Range(0.01f, 3f)]
	[Tooltip("This means how fast hook should spread out to the given spread distance.")]
	public float SpreadDuration = 0.5f;

	[Range(0.1f, 3f)]
	[Tooltip("This means how fast hook should shrink to the end of shrinking position. This position is relative to Grab Distance.")]
	public float ShrinkDuration = 0.5f;

	[Range(0, 50)]
	[Tooltip("This shouldn't be higher than the SpreadDistance. This means how far from the begining grabbing shrinking end.")]
	public float GrabDistance;

	public int HooksCount;
	public float AngularSpread = 10f;

	public PoolIds ProjectileId = PoolIds.POOLED_HOOK;

	private void installAndStartHooks(GameObject parent, GameObject target) {
        // The aim is flattened to the horizontal plane so every hook fans out around the vertical
        // axis.
        Vector3 targetDirection = target.transform.position - parent.transform.position;
        targetDirection.y = 0;
        targetDirection.Normalize();

        for (int i = 0; i < HooksCount; i++)
        {
            GameObject hook = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

            // Angles are centered on the target direction: with HooksCount 3 and AngularSpread 10
            // this gives -10, 0 and 10 degrees, and a single hook gets 0.
            float angle = i * AngularSpread - (HooksCount - 1) * AngularSpread * 0.5f;
            Vector3 newDirection = Quaternion.AngleAxis(angle, Vector3.up) * targetDirection;

            HookMovement hookMovement = hook.GetComponentInChildren<HookMovement>();
            hookMovement.SetSpreadingDistance(SpreadDistance);
            hookMovement.SetSpreadingDuration(SpreadDuration);
            hookMovement.SetShrinkingDuration(ShrinkDuration);
            hookMovement.SetGrabDistance(GrabDistance);
            hookMovement.StartSpreading(parent, newDirection);

			// The callback clears itself on its first call, so each hook starts at most one pull
			// coroutine.
			hookMovement.OnPlayerGrab = (LineRenderer renderer) => {
				LevelController.Instance.StartCoroutine(playerGrabbedEffect(renderer, target, parent));
				hookMovement.OnPlayerGrab = null;
			};
        }
    }

	public override void Initialize() {
		createPool(ProjectileId);
	}

    public override void StartAction(GameObject parent, GameObject target = null) {
		target = target != null ? target : parent;
        installAndStartHooks(parent, target);

        // The action ends on this fixed timer, not when the hooks return or a grab finishes.
        LevelController.Instance.StartCoroutine(endAction());
    }

    private IEnumerator endAction() {
        yield return new WaitForSeconds(SpreadDuration + ShrinkDuration);
        callActionEnded();
    }

	/// <summary>
	/// This is a method, which is supposed to be called by Hook after it grabbed a rigidbody.
	/// </summary>
    private IEnumerator playerGrabbedEffect(LineRenderer renderer, GameObject target, GameObject parent) {
		Rigidbody playerRigidbody = target.GetComponent<Rigidbody>();

		// The UI objects are looked up by name each time a grab starts.
		Button buttonAttack = GameObject.Find("AttackButton").GetComponent<Button>();
		GameObject buttonsBar = GameObject.Find("ActionButtons");

		List<SkillSlot> buttonList = new List<SkillSlot>();
		for (int i = 0; i < buttonsBar.transform.childCount; i++) {
			SkillSlot button = buttonsBar.transform.GetChild(i).GetComponent<SkillSlot>();
			if (button) buttonList.Add(button);
		}

		for (int i = 0; i < buttonList.Count; i++) {
			buttonList[i].setButtonInteractable(false);
		}

		buttonAttack.interactable = false;

		// The buttons stay locked and the pull continues for as long as the hook's line renderer
		// object stays active.
		while (renderer.gameObject.activeSelf) {
			// movement
			if (renderer.positionCount > 0) {
				// The last line point is in the renderer's local space, so it is converted to
				// world space before pulling toward it.
				Vector3 finalHookPosition = renderer.transform.TransformPoint(renderer.GetPosition(renderer.positionCount - 1));

				// The lerp factor grows with distance: at distance 4 and a 0.02 s frame it moves
				// 0.4 of the gap, and from distance 10 the factor reaches 1, which Vector3.Lerp
				// clamps, placing the target on the tip.
				Vector3 refreshedPlayerPosition = Vector3.Lerp(playerRigidbody.position, finalHookPosition, Time.deltaTime * Vector3.Distance(playerRigidbody.position, finalHookPosition)* 5f);
				// Height is kept so the pull only moves the target across the ground plane.
				refreshedPlayerPosition.y = playerRigidbody.position.y;
				playerRigidbody.MovePosition(refreshedPlayerPosition);
			}

			yield return null;
		}

		buttonAttack.interactable = true;

		for (int i = 0; i < buttonList.Count; i++) {
			buttonList[i].setButtonInteractable(true);
		}
	}

	public override void AnimationEvent(string param) {
        // Do not implement
    }

    public override void StopAction() {
        // Do not implement
    }

}
