/*
 * Turns a SelfExploder into a mine that arms one second after touching a layer 8 object and then
 * explodes when a detectionType target comes within detectionRange. While active, it draws a
 * detection ring that grows to detectionRange and can wobble with the lifetime countdown. Until it
 * is armed, it raycasts downward each frame and turns off its own collider when the ray hits a
 * layer 12 object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ProximityExploder : SelfExploder {
	
	public float detectionRange;
	public HealthType detectionType;

	public LineRenderer detectionLineRenderer;
	private float _detectionLineRadius; 
	private bool onGround;
	private RaycastHit[] hits;


    protected override void Start () {
		// warning: "base.Start()" must be called first to init _healthHandler
		base.Start();

		if(detectionLineRenderer) {
			detectionLineRenderer.enabled = false;
			detectionLineRenderer.positionCount = 37;
		}
	}
	
	protected override void Update() {
		GameObject closest = null;
		if(onGround) {
			// The search runs only once the mine is armed. It happens before base.Update, so a
			// detected target triggers an explosion even when no countdown is running.
			closest = LevelInfo.Instance.findClosestPriorityAdjusted(transform.position, false, detectionType, detectionRange);
		}
		if(closest != null) {
			explode();
		}

		base.Update();

		// draws the detection radius
		if(_isActive && detectionLineRenderer) {
			if(_detectionLineRadius < detectionRange) {
				// The ring grows by twice detectionRange per second, so a range of 4 is reached
				// after 0.5 s.
				_detectionLineRadius += detectionRange*Time.deltaTime*2f;
				_detectionLineRadius = Mathf.Min(_detectionLineRadius, detectionRange);
			}
			detectionLineRenderer.enabled = true;
			var temp = Time.time;
			float dt = (temp - _lifeStart) / lifeTime;
			
			Vector3 circlePlacement = !_movementHandler || !_movementHandler.movementVector.HasValue ? transform.position : _movementHandler.movementVector.Value;

			Vector3[] points = Utils.getCirclePoints(circlePlacement, _detectionLineRadius, 36);

			if (drawLifeWarning) {
				// also wiggle circles
				for (int i = 1; i < points.Length; i++) {
					ref Vector3 point = ref points [i];
					// The amplitude is 0.3 times the elapsed lifetime fraction, so at dt 0.5 a
					// point moves up to 0.15 in y. Point 0 is skipped because it is overwritten
					// right after.
					point.y += (Mathf.Sin (Time.time * 10f * dt + i * 3 * dt)) * 0.3f * dt;
				}
			}
			// close the circle properly
			ref var first = ref points [0];
			first = points [points.Length - 1];

			detectionLineRenderer.SetPositions(points);
		}

		// detect layer mask "Ground"
		if(!onGround) {
			hits = Physics.RaycastAll(transform.position, Vector3.down, 10f);
			foreach(RaycastHit hit in hits) {
				if(hit.collider.gameObject.layer == 12) {
					GetComponent<Collider>().enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Replaces the base handler, so SelfExploder's Player tag check, collision sound and tick
	/// scheduling do not run for this type. Exploding or activating here also requires the mine to
	/// be armed.
	/// </summary>
	protected override void OnCollisionEnter(Collision collision) {
		var colliderGameObject = collision.gameObject;
		if(colliderGameObject.layer == 8) {
			StartCoroutine(ArmProximity());
		}

		if(explodeOnCollision && onGround) {
			explode();
		}
		
		if(triggerOnCollision && !_isActive && onGround) {
			_isActive = true;
			_lifeStart = Time.time;
		}
	}
	
	private IEnumerator ArmProximity() {
		yield return new WaitForSeconds(1f); // is needed to make the proximity not trigger it's own proximity
		onGround = true;
		gameObject.layer = 2;
	}
}
