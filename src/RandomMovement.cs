using System.Collections;
using UnityEngine;

public class RandomMovement : MonoBehaviour
{
	private TargetChaseHandler targetChaseHander;
	private Vector3 initialPosition;
	// Use this for initialization
	protected virtual void Start ()
	{
		targetChaseHander = this.GetComponent<TargetChaseHandler> ();
		initialPosition = transform.position;

		this.StartCoroutine (this.updateDefendTarget ());
	}

	IEnumerator updateDefendTarget()
	{
		while (true) {
			// Wander point lies within 4 units of the start position on the horizontal plane.
			Vector3 random = Random.insideUnitSphere * 4f;
			random.y = 0;

			// TargetChase sets the minimum distance to 1 if its
			// less than. So it cant be 0, otherwise it gets re-aligned
			targetChaseHander.minDistance = Random.Range (2, 4);
			targetChaseHander.maxDistance = Random.Range (2, 4);


			targetChaseHander.setTarget (initialPosition + random);

			//force to check target position
			transform.position += new Vector3(0, 0, 0.0001f);
			yield return new WaitForSeconds (0.3f);
		}
	}

}
