/*
 * Draws a hook as a LineRenderer that grows forward for spreadingDuration by adding one point per
 * frame, then retracts to a few points over shrinkingDuration and deactivates its GameObject.
 * Every physics step places the object two movementVector lengths ahead of the parent at height
 * 0.5, and moves the box trigger onto the last line point so the trigger follows the tip. The
 * setters must be called before StartSpreading, because they refuse changes while a spread or
 * shrink is running. StartSpreading must run before the first FixedUpdate, because that step reads
 * parent.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(LineRenderer)), RequireComponent(typeof(BoxCollider))]
public class HookMovement : MonoBehaviour
{

	public Action<LineRenderer> OnPlayerGrab;

	// -----------------------------
	//  variables
	// -----------------------------

	// private
	private float spreadingDistance, spreadingDuration, shrinkingDuration, grabDistance;
	private LineRenderer lineRenderer;
	private BoxCollider boxCollider;

	private GameObject parent;
	private Vector3 movementVector;

	private int endNum, stopNum;
	private bool isSpreading, isShrinking;
	private float startTimestamp;
	private bool isPulling;
	
	// -----------------------------
	//  functions
	// -----------------------------

	void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		boxCollider = GetComponent<BoxCollider>();
	}

	void FixedUpdate()
	{
		setTransformPositionAndRotation();
		setColliderPosition();
	}

	void Update()
	{
		if( isSpreading ){
			spread();
		}
		if( isShrinking ){
			shrink();
		}
	}

	private void spread()
	{
		// end spreading
		if( Time.time - startTimestamp >= spreadingDuration ){
			startShrinking();
		}
		// spread
		else {
			// One point is added per Update, so the final point count depends on frame rate, not
			// on a fixed resolution.
			lineRenderer.positionCount++;

			float randomX = Mathf.Sin( Time.time * 10 ) * lineRenderer.positionCount * 0.1f;
			// z goes from 0 to spreadingDistance with elapsed time, while x wobbles with a sine
			// whose amplitude grows with the point count. At the 10th point the wobble reaches at
			// most ±1.
			lineRenderer.SetPosition( lineRenderer.positionCount - 1, new Vector3(randomX, 0.5f, Mathf.Lerp( 0, spreadingDistance, (Time.time - startTimestamp) / spreadingDuration )) );
		}
	}

	private void shrink()
	{
		// end shrinking
		if( Time.time - startTimestamp >= shrinkingDuration ){
			lineRenderer.positionCount = 0;
			isShrinking = false;
			gameObject.SetActive(false);
		}
		// shrink
		else {
			// Counts down from endNum to stopNum; with endNum 60, stopNum 3 and a quarter of the
			// time elapsed, 60 − 57 × 0.25 = 45.75 rounds to 46 points.
			int nextNum = Mathf.RoundToInt(Mathf.Lerp( endNum, stopNum, (Time.time - startTimestamp) / shrinkingDuration ));
			if( lineRenderer.positionCount != nextNum && nextNum >= 0 ){
				lineRenderer.positionCount = nextNum;
			}
		}
	}

	private void startShrinking()
	{
		startTimestamp = Time.time;

		// shrink from end to a stop (To get a bullet or an enemy)
		endNum = lineRenderer.positionCount;
		// For a non-zero endNum this reduces to grabDistance rounded, so a grabDistance of 3.4
		// leaves 3 points.
		stopNum = Mathf.RoundToInt(endNum * grabDistance / endNum);

		isSpreading = false;
		isShrinking = true;
	}

	private void setTransformPositionAndRotation()
	{
		// The y value is forced to 0.5, and the look target lies one more movementVector ahead at
		// the same height, so the hook faces along the horizontal part of movementVector.
		Vector3 movementDirection = parent.transform.position + movementVector * 2;
		movementDirection.y = 0.5f;
		transform.position = movementDirection;

		Vector3 dir = movementDirection + movementVector;
		dir.y = movementDirection.y;

		transform.LookAt(dir);
	}

	private void setColliderPosition()
	{
		if( lineRenderer.positionCount > 0 ){
			// The collider centre is set to the tip point's coordinates, so collisions happen at
			// the end of the line.
			boxCollider.center = lineRenderer.GetPosition( lineRenderer.positionCount - 1 );
		}
	}

	// -----------------------------
	//  public functions
	// -----------------------------

	public void StartSpreading( GameObject parent, Vector3 movementVector )
	{
		this.movementVector = movementVector;
		movementVector.y = 0.5f;

		// parent
		this.parent = parent;
		// Places the hook at once, so the first points are not drawn at a stale position.
		setTransformPositionAndRotation();

		// spread
		startTimestamp = Time.time;
		lineRenderer.positionCount = 0;

		isSpreading = true;
		// Clearing this allows the player grab callback to fire again on the new throw.
		isPulling = false;
	}
	public void SetSpreadingDistance( float distance )
	{
		if( isSpreading || isShrinking ){
			Debug.LogWarning( "Don't change values while script is spreading or shrinking line" );
		}
		else{
			spreadingDistance = distance;
		}
	}

	public void SetSpreadingDuration( float duration )
	{
		if( isSpreading || isShrinking ){
			Debug.LogWarning( "Don't change values while script is spreading or shrinking line" );
		}
		else{
			spreadingDuration = duration;
		}
	}

	public void SetShrinkingDuration( float duration )
	{
		if( isSpreading || isShrinking ){
			Debug.LogWarning( "Don't change values while script is spreading or shrinking line" );
		}
		else{
			shrinkingDuration = duration;
		}
	}

	public void SetGrabDistance( float distance )
	{
		if( isSpreading || isShrinking ){
			Debug.LogWarning( "Don't change values while script is spreading or shrinking line" );
		}
		else{
			grabDistance = distance;
		}
	}
	
	// -----------------------------
	//  overrided functions
	// -----------------------------

	void OnTriggerEnter( Collider collider )
	{
		// pull player
		if( collider.tag == "Player" && !isPulling ){
			if (OnPlayerGrab != null)
				OnPlayerGrab(lineRenderer);
			isPulling = true;
		}

		// shrink
		if( isSpreading && !isShrinking && !collider.tag.Equals("Enemy") && !collider.tag.Equals("Bullet") )
			startShrinking();
	}
	
}
