/*
 * Moves a projectile in a straight line each physics step at the inherited speed. When locked onto
 * a target collider, it re-aims at the collider's bounds centre every step and snaps onto that
 * centre instead of overshooting. Otherwise it keeps the direction fixed when setTarget ran.
 * Friendly bullets without a lock are kept flat. Time to target is distance divided by speed, and
 * arrival means coming within 0.1 units.
 */
using UnityEngine;


public class LinearMovementHandler : MovementHandler
{
	[Tooltip("If true, even if setTarget() is called with a GameObject only the direction will be saved")]
	public bool preventTargetLock;
	
	public GameObject target;
	public float targetPositionY;

	protected Collider _targetCollider;
	protected Vector3 _direction;

	BulletHandler bh;
	
	void Start()
	{
		if (target)
			setTarget(target);

		bh = gameObject.GetComponent<BulletHandler>();
	}
	
	public override Vector3 getDirectionVector()
	{
		if (_targetCollider != null)
		{
			var targetPos = _targetCollider.bounds.center;
			var directionVector = (targetPos - transform.position).normalized;
			return directionVector;
		}
		else if (movementVector.HasValue)
		{
			var directionVector = (movementVector.Value - transform.position).normalized;
			return directionVector;
		}
		return Vector3.zero;
	}
	
	public override float getTimeToTarget()
	{
		if (target == null && !movementVector.HasValue)
			return 0f;

		if (target != null)
		{
			var directionVector = target.transform.position - transform.position;
			var magnitude = directionVector.magnitude;
			// Uses the target's origin, not its collider centre. Example: 12 units at speed 6
			// gives 2 seconds.
			return magnitude / speed;
		}
		else
		{
			var directionVector = movementVector.Value - transform.position;
			var magnitude = directionVector.magnitude;
			return magnitude / speed;
		}
	}
	
	protected virtual void FixedUpdate()
	{
		move();
	}
	
	private void move()
	{
		if( _targetCollider ){
			_direction = (_targetCollider.bounds.center - transform.position).normalized;
		} else if (bh != null && bh.type == HealthType.TYPE_FRIENDLY) {
			// Only y is cleared and the vector is not normalised again, so a tilted direction
			// moves more slowly across the ground.
			_direction.y = 0;
		}

		// move
		Vector3 translation = transform.position + _direction * Time.fixedDeltaTime * speed;
		
		// we are moving towards a target, avoid going past it
		if( _targetCollider ){
			var movementDir = transform.position - translation;
			// The squared length of the step is compared with the squared distance left. Example:
			// a 0.2 step with the target 0.15 away lands exactly on the centre.
			if( movementDir.sqrMagnitude > (transform.position - _targetCollider.bounds.center).sqrMagnitude ){
				translation = _targetCollider.bounds.center;
			}
		}
		
		transform.LookAt(translation);
		transform.position = translation;
	}
	
	public override void setTarget(GameObject target)
	{
		this.target = target;
		if (target == null)
		{
			_targetCollider = null;
			return;
		}
		
		Vector3 targetPosition = target.transform.position;

		_targetCollider = target.GetComponent<Collider>();
		if (_targetCollider != null)
		{
			targetPosition = _targetCollider.bounds.center;

			// Zero means "no override", so the height can't be forced to exactly 0.
			if( this.targetPositionY != 0 ){
				targetPosition.y = this.targetPositionY;
			}
		}
		
		setTarget(targetPosition);
		// The direction toward the target is kept, but later steps no longer follow the target as
		// it moves.
		if (preventTargetLock)
		{
			this.target = null;
			_targetCollider = null;
		}
	}
	
	public override void setTarget(Vector3 target)
	{
		movementVector = target;
		_direction = (movementVector.Value - transform.position).normalized;
	}
	
	public override bool hasTarget()
	{
		if (target || movementVector.HasValue)
			return true;
		else
			return false;
	}
	
	public override bool hasReachedTarget()
	{
		if (target)
		{
			// Arrival counts within 0.1 units of the target's collider centre when locked, else its origin.
			var targetPos = _targetCollider ? _targetCollider.bounds.center : target.transform.position;
			return Vector3.Distance(transform.position, targetPos) < 0.1f;
		}
		else if (movementVector.HasValue)
		{
			return Vector3.Distance(transform.position, movementVector.Value) < 0.1f;
		}
		
		return false;
	}
}
