/*
 * On a bullet hit, deals a share of the bullet's damage to randomly chosen non-friendly objects
 * within radius of the target, up to maxTargets. Each pick is removed from the list, so no object
 * is hit twice, and a friendly pick does not use up a slot. damagePercentage is a plain
 * multiplier, so 0.5 turns 100 damage into 50.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DamageSplit : BulletHitReaction {

	public float radius;
	public float maxTargets;

	[Tooltip("Percentage of the original damage left")]
	public float damagePercentage;

	public override void react(GameObject target) {
		BulletHandler bulletHandler = gameObject.GetComponent<BulletHandler>();
		var dmg = bulletHandler.damage * damagePercentage;
		DamageType dmgType = bulletHandler.getDmgType();
		GameObject owner = bulletHandler.getOwner();
		
		// cast check
		List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(target.transform.position, radius);
		
		for(int i=0; i < maxTargets && objectsInArea.Count > 0; i++) {
			int index = UnityEngine.Random.Range(0, objectsInArea.Count);
			var ti = objectsInArea[index];
			if(ti.healthHandler.type == HealthType.TYPE_FRIENDLY) {
				i--;
			} else {
				objectsInArea[index].healthHandler.getHit(Vector3.zero, dmg, dmgType, owner, false, String.Empty);
			}
			objectsInArea.RemoveAt(index);
		}
	}
}
