using UnityEngine;

/// <summary>
/// PhysicsLauncher. This class is a MovementHandler, but its purpose is to "launch" the associated object with physics.
/// The launcher will calculate a valid trajectory to set this moving over to a target location.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PhysicsLauncher : MovementHandler 
{
	/// <summary>How far are we supposed to be able to travel too.</summary>
	public float maxDistance;
	/// <summary>How high can we go (full distance).</summary>
	public float maxArcHeight;
	/// <summary>How high do we go (no distance).</summary>
	public float minArcHeight;
	/// <summary>Arc height varies from min to max, by distance, we store it here.</summary>
	float _arcHeight;

	void Start () 
	{
	
	}

	void Update () 
	{
	
	}

	public override Vector3 getDirectionVector()
	{
		return Vector3.zero;
	}

	public override bool hasReachedTarget()
	{
		return false;
	}

	public override bool hasTarget()
	{
		return false;
	}

	public override void setTarget(GameObject target)
	{
		if(target != null)
		{
			setTarget (target.transform.position);
		}
	}
		
	public override float getTimeToTarget()
	{
		// Time to rise to _arcHeight plus time to fall from _arcHeight above the current height to
		// y = 0.
		float firstMod = Mathf.Sqrt(2.0f * _arcHeight / Mathf.Abs(Physics.gravity.y));
		float secondMod = Mathf.Sqrt((Mathf.Abs(transform.position.y) + _arcHeight) / (0.5f * Mathf.Abs(Physics.gravity.y)));
		return secondMod + firstMod;
	}

	public override void setTarget(Vector3 target)
	{
		movementVector = target;
		// Aiming Calculations //
		// To put it simply, the closer the target the higher the arc we need to compensate for distance.
		float distance = Vector2.Distance (new Vector2(target.x, target.z), new Vector2(transform.position.x, transform.position.z));
		// We need to cap this of course, we won't ever go further than maxDistance
		if(distance > maxDistance)
			distance = maxDistance;
		// Arc height scales linearly with capped distance, e.g. min 2, max 6, distance half of
		// maxDistance gives 4.
		_arcHeight = minArcHeight + ((distance / maxDistance) * (maxArcHeight - minArcHeight));
		float yVelocity = Mathf.Sqrt ((2f * _arcHeight) / Mathf.Abs (Physics.gravity.y));
		Vector3 directionVector = (target - transform.position).normalized;
		float timeToTarget = getTimeToTarget ();
		// Horizontal speed spreads the capped distance over the whole flight time, so far targets
		// fall short.
		float velocity = distance / timeToTarget;

		// The actual moving portion.
		GetComponent<Rigidbody>().velocity = new Vector3 (directionVector.x * velocity, (-Physics.gravity.y) * yVelocity, directionVector.z * velocity);
		// Random spin (for fun)
		GetComponent<Rigidbody>().angularVelocity = new Vector3(Random.value * 10.0f, Random.value * 10.0f, Random.value * 10.0f);
	}

}
