/*
 * Applies the configured status effect, with its duration and dps, to a hit target that has a
 * StatusEffectHandler. The effect is credited to the bullet's owner.
 */
using UnityEngine;

public class TargetStatusEffect : BulletHitReaction {

	public StatusEffectIds status;
	public float duration; // in seconds
	public float dps; // only for on over time effects

	private BulletHandler bulletHandler;

	public void Awake() {
		bulletHandler = GetComponent<BulletHandler>();
	}
	
	public override void react(GameObject target) {
		if(target && target.GetComponent<StatusEffectHandler>()) {
			target.GetComponent<StatusEffectHandler>().applyStatusEffect(status, duration, dps, attacker: bulletHandler.getOwner());
		}
	}
}
