/*
 * Runs a coroutine from Start that, every half second, damages friendly-type health handlers
 * within 5 units of this object until Duration seconds have passed.
 */
using UnityEngine;
using System.Collections;

public class AreaDamage : MonoBehaviour {
	public Vector3 Center;
	public float Radius=10;
	public float Duration=3;
	public float Damage=10;
	
	// Use this for initialization
	void Start () {
		StartCoroutine(ApplyDamageRoutine());
		
	}
	
	IEnumerator ApplyDamageRoutine(){
		float delay = 0.5f;
		float t = Time.time;
		WaitForSeconds wait = new WaitForSeconds(delay);
		
		// A do-while always deals one tick, even when Duration is zero. With Duration 3 the check
		// keeps passing up to about 3 s, giving roughly seven ticks.
		do {
			float area = 5;
			foreach (ObjectInfo objectInfo in LevelInfo.Instance.getObjectsInArea(this.transform.position,area)) {
				if (objectInfo.healthHandler && objectInfo.healthHandler.type == HealthType.TYPE_FRIENDLY) {
					Vector3 hitDirection = (objectInfo.obj.transform.position - transform.position).normalized;
					// Damage is multiplied by the tick length, so it acts as a per-second rate: 10
					// times 0.5 gives 5 per tick.
					objectInfo.healthHandler.getHit (hitDirection * 1000, Damage * delay, DamageType.TYPE_DEFAULT,this.gameObject,false, string.Empty);
				}
			}
			yield return wait;
		} while (Time.time - t <= Duration);
		
	}
}
