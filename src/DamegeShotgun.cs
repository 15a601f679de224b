/*
 * On a bullet hit, splits the bullet's damage evenly among the non-friendly objects within radius
 * of the target, capped at maxTargets. The targets are hit in list order with a fixed forward
 * knockback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DamegeShotgun : BulletHitReaction {
	
	public float radius;
	public float maxTargets;

	public override void react(GameObject target) {
		BulletHandler bulletHandler = gameObject.GetComponent<BulletHandler>();

		float realCaptured = 0f;
		var dmg = 0f;
		DamageType dmgType = bulletHandler.getDmgType();
		GameObject owner = bulletHandler.getOwner();

		// cast check
		List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(target.transform.position, radius);
		List<ObjectInfo> toRemoveFriendlies = new List<ObjectInfo>();
		foreach(ObjectInfo info in objectsInArea) {
			if(info.healthHandler.type == HealthType.TYPE_FRIENDLY) {
				toRemoveFriendlies.Add(info);
			}
		}
		for(int i=0; i < toRemoveFriendlies.Count && toRemoveFriendlies.Count > 0; i++) {
			objectsInArea.Remove(toRemoveFriendlies[i]);
		}

		// the player can capture less enemies then the max possible (because the friendlies are added later)
		if(objectsInArea.Count <= maxTargets) {
			// Example: damage 90 with maxTargets 3 gives 30 each to the first three of five
			// enemies, or 45 each when only two enemies are found.
			dmg = bulletHandler.damage/objectsInArea.Count;
			realCaptured = (float) objectsInArea.Count;
		} else {
			dmg = bulletHandler.damage/maxTargets;
			realCaptured = maxTargets;
		}
		
		for(int i=0; i < realCaptured && objectsInArea.Count > 0; i++) {
			objectsInArea[0].healthHandler.getHit(Vector3.forward * 10f, dmg, dmgType, owner, false, String.Empty);
			objectsInArea.RemoveAt(0);
		}
	}
}
