/*
 * A bullet that, on hitting a Player-tagged object, runs a coroutine that turns off the player's
 * movement, the attack button and the skill buttons for freezeDuration. The same coroutine shows a
 * freeze effect with a countdown and then restores control. The freeze state is static, so all
 * freezing bullets share it. A hit during an active freeze stops the running coroutine and starts
 * a new one that keeps the existing effect and refreshes its timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FreezingBulletHandler : BulletHandler
{
	private float freezeDuration = 2;

	public GameObject FreezeEffect;
	
	/// <summary>
	/// Static, so only one freeze effect, countdown and coroutine exist at once, whichever bullet
	/// caused them.
	/// </summary>
	private static GameObject freezeEffectGameobject;
	private static DurationElement durationElement;
	private static Coroutine freezingCoroutine;

	protected override void collidedWith(GameObject obj)
	{
		base.collidedWith(obj);

		if (obj.tag == "Player")
		{
            if (freezingCoroutine != null && freezeEffectGameobject != null)
			{
				// Runs on LevelController because this bullet is deactivated just after, which
				// would stop a coroutine owned by it.
				LevelController.Instance.StopCoroutine(freezingCoroutine);
				freezingCoroutine = LevelController.Instance.StartCoroutine(freezePlayer(obj, true));
			}
			else
			{
				freezingCoroutine = LevelController.Instance.StartCoroutine(freezePlayer(obj, false));
			}

			gameObject.SetActive(false);
		}
	}

	public void SetFreezeDuration(float duration)
	{
		freezeDuration = duration;
	}

	IEnumerator freezePlayer(GameObject target, bool isAlreadyFrozen)
	{
		TapToMove movementScript = target.GetComponent<TapToMove>();
		// UI objects are looked up by name on each freeze; any that are not found are skipped.
		GameObject attackButton = GameObject.Find("AttackButton");
		Button attackBtn = null;
		if(attackButton != null)
		{
			attackBtn = attackButton.GetComponent<Button>();
		}
		GameObject actionButtons = GameObject.Find("ActionButtons");
		List<SkillSlot> skillSlotList = new List<SkillSlot>();
		if(actionButtons != null)
		{
			for (int i = 0; i < actionButtons.transform.childCount; i++)
			{
				SkillSlot skillScript = actionButtons.transform.GetChild(i).GetComponent<SkillSlot>();
				if (skillScript)
				{
					skillSlotList.Add(skillScript);
				}
			}
			for(int j = 0; j < skillSlotList.Count; j++)
			{
				skillSlotList[j].setButtonInteractable(false);
			}
		}
		if (attackBtn != null)
		{
			attackBtn.interactable = false;
		}

		movementScript.stop(true);

		// Disable the script controlling movement on the target's game component;
		movementScript.enabled = false;

		if (!isAlreadyFrozen)
		{
			// Instantiate the FreezeEffect on the target, if the target isn't already frozen
			freezeEffectGameobject = Instantiate(FreezeEffect, target.transform, false);
			
			// Track the remaining freeze time for the effect.
			durationElement = LevelController.Instance.RequestDurationElement();
			durationElement.assignOwner(freezeEffectGameobject);
			durationElement.SetDuration(freezeDuration);
			durationElement.StartCounting();
		}
		else
		{
			// On a repeat hit the existing countdown is reused and its start time refreshed.
			durationElement.refreshStartTimestamp();
		}
		// freeze for the defined amount of time
		yield return new WaitForSeconds(freezeDuration);
		// Cleared first so the next hit takes the fresh-freeze path. A coroutine stopped for a
		// restart never reaches this cleanup; its replacement does.
		freezingCoroutine = null;
		// Remove the FreezeEffect from the target
		Destroy(freezeEffectGameobject);
		freezeEffectGameobject = null;

		// Enable the script controlling movement on the target's game component;
		movementScript.enabled = true;

		if (attackBtn != null)
		{
			attackBtn.interactable = true;
		}
		if (actionButtons != null)
		{
			for(int i = 0; i < skillSlotList.Count; i++)
			{
				skillSlotList[i].setButtonInteractable(true);
			}
		}
	}
}
