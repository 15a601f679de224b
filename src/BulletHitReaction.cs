/*
 * Base for components that respond when a bullet hits a target object.
 */
using UnityEngine;

public abstract class BulletHitReaction : MonoBehaviour {

	public abstract void react(GameObject target);
}
