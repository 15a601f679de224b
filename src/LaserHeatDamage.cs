/*
 * Deals continuous damage, scaled once at start by the difficulty multiplier, to a collider tagged
 * "Player" while it stays inside this object's trigger.
 */
using UnityEngine;

public class LaserHeatDamage : MonoBehaviour
{
	public float DamagePerSecond;
	private float scaledDamagePerSecond;

	protected virtual void Start()
	{
		this.scaledDamagePerSecond = this.DamagePerSecond * GameData.Instance.getDamageDifficultyMultiplier();
	}

	protected virtual void OnTriggerStay(Collider other)
	{
        if (other.tag == "Player") {
			// Scaling by frame time spreads the rate: a scaled 15 per second over a 0.02 s step
			// deals 0.3.
			other.GetComponent<HealthHandler>().getHit(Vector3.zero, this.scaledDamagePerSecond * Time.deltaTime, DamageType.TYPE_DEFAULT, this.gameObject, false, string.Empty);
		}
    }
}
