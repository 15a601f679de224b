/*
 * Makes a boss chase its target and blow itself up. StartAction finds the distance indicator line
 * and the SelfExploder on the parent, then starts a coroutine that polls the TargetChaseHandler
 * for arrival and one that redraws a circle around the parent every frame. The action is reported
 * ended as soon as the target is reached, before the fuse delay runs out. The circle jumps to the
 * full damage radius once the explosion is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/KamikazeAction")]
public class KamikazeAction : BossAction
{
	public float MinTargetDistance = 1.5f;
	public float DelayBeforeExplode;

	private Coroutine movementCoroutine;
	private Coroutine lineRendererCoroutine;
	private TargetChaseHandler targetChaseHandler;
	private LineRenderer distanceIndicator;
	private SelfExploder exploder;
	private bool shouldExploded = false;

	public override void Initialize() {
		// noop
	}

    public override void StartAction(GameObject parent, GameObject target = null)
    {
		// A pending explosion of the last run is kept: the action ends before its fuse delay.
		if (lineRendererCoroutine != null)
			LevelController.Instance.StopCoroutine(lineRendererCoroutine);
		LineRenderer[] lineRenderers = parent.GetComponentsInChildren<LineRenderer>();
		exploder = parent.GetComponent<SelfExploder>();

		for (int i = 0; i < lineRenderers.Length; i++) {
			// If several children carry this name, the last one found is used.
			if (lineRenderers[i].gameObject.name.Equals ("DistanceLineIndicator")) {
				distanceIndicator = lineRenderers[i];
			}
		}

		var distance = DistanceToTarget (parent, target);
		// A target already within MinTargetDistance starts neither coroutine.
		if (distance <= MinTargetDistance) {
			return;
		}

		targetChaseHandler = parent.GetComponent<TargetChaseHandler>();

		movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

		lineRendererCoroutine = LevelController.Instance.StartCoroutine(updateLineRenderer(parent, target));
    }
		
	private float DistanceToTarget(GameObject parent, GameObject target) {
		var distanceToTarget = Vector3.Distance (parent.transform.position, target.transform.position);
		return distanceToTarget;
	}

    public override void StopAction()
    {
		if (movementCoroutine != null) {
			LevelController.Instance.StopCoroutine(movementCoroutine);
			movementCoroutine = null;
		}
		if (lineRendererCoroutine != null) {
			LevelController.Instance.StopCoroutine(lineRendererCoroutine);
			lineRendererCoroutine = null;
		}
    }

	public override void AnimationEvent(string param)
    {
		// noop
    }

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
	{
		WaitForSeconds delayWaiter = new WaitForSeconds(DelayBeforeExplode);
		WaitForSeconds nextFrameDelay = new WaitForSeconds(0.2f);
		while (true)
		{
			if (targetChaseHandler.hasReachedTarget() && targetChaseHandler.hasTarget()) {
				callActionEnded ();
				// Setting this flag makes updateLineRenderer draw the full damage radius during
				// the fuse delay.
				shouldExploded = true;
				yield return delayWaiter;
				exploder.explode();
				break;
			} else {
				// The chase state is polled every 0.2 seconds rather than every frame.
				yield return nextFrameDelay;
			}
		}
	}

	private IEnumerator updateLineRenderer(GameObject parent, GameObject target = null) {

		// render game effect
		WaitForEndOfFrame waitForFrame = new WaitForEndOfFrame();
		float lineRendererRadius;
		while (true) {
			// The radius is R²/d capped at R, where R is the damage radius and d the target
			// distance: with R 3, d 9 gives 1 and d 2 gives 4.5, capped to 3, so the circle widens
			// as the target closes in.
			lineRendererRadius = Mathf.Min(exploder.getDamageRadius() / DistanceToTarget(parent, target) * exploder.getDamageRadius(), exploder.getDamageRadius());

			distanceIndicator.positionCount = 36;

			// handle explosion
			if (shouldExploded) {
				lineRendererRadius = exploder.getDamageRadius();
			}

			distanceIndicator.SetPositions (Utils.getCirclePoints(parent.transform.position, lineRendererRadius, 36));
			yield return waitForFrame;
		}
	}
}
