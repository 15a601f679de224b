/*
 * When it touches the terrain layer or a LevelPiece, the projectile creates the frag and
 * ground-explosion pools if they are absent. It then fires NumberOfFrags pooled frags in an even
 * ring, plays a blow-up sound and places an explosion at its position.
 */
using UnityEngine;

public class FragBulletHandler : MonoBehaviour
{
	public int NumberOfFrags;
	public int FragsSpeed;
	public PoolIds FragId;
	public float FragDamage;
	public float SpawnDistance;
	float scaledFragDamage;
	
	protected virtual void OnTriggerEnter(Collider otherCollider) 
	{
		int terrainLayerMask = LayerMask.NameToLayer("TerrainPlane");
		
		if (otherCollider.gameObject.layer == terrainLayerMask || otherCollider.GetComponent<LevelPiece>() != null)
		{
			PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(FragId);
			// Pools are created at their initial size before any getFromPool call on them.
			if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(specs))
			{
				specs.poolSize = specs.initialPoolSize;
				ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
			}
		
			spawnBullets();

			// play a sound and spawn a visual
			AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_SINGLETOMULTI_BLOWUP);

			PoolSpecs groundExplosionSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(PoolIds.POOLED_GROUND_EXPLOSION);
			if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(groundExplosionSpecs))
			{
				groundExplosionSpecs.poolSize = groundExplosionSpecs.initialPoolSize;
				ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(groundExplosionSpecs);
			}
			GameObject groundExplosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_GROUND_EXPLOSION);

			groundExplosion.transform.localPosition = Vector3.zero;
			// This world position replaces the zeroed local position set on the line before.
			groundExplosion.transform.position = this.gameObject.transform.position;
		}
	}

	void spawnBullets()
	{
		// Difficulty scaling is applied once per burst and shared by every frag.
		scaledFragDamage = FragDamage * GameData.Instance.getDamageDifficultyMultiplier();

		for (int i = 0; i < NumberOfFrags; i++)
		{
			GameObject frag = ListConfig<PoolSpecs, PoolIds>.getFromPool(FragId);
			frag.GetComponent<BulletHandler>().init(FragsSpeed, 0, scaledFragDamage, DamageType.TYPE_DEFAULT, null, 0);
			// The angle is in degrees, as Quaternion.Euler expects: 4 frags give 0, 90, 180 and
			// 270 around the projectile's forward. If NumberOfFrags is 0 the loop does not run, so
			// there is no division by zero.
			float currentRadian = i * 360f / NumberOfFrags;
			Vector3 dir = (Quaternion.Euler(0, currentRadian, 0) * this.transform.forward);
			// A point one unit out along the ray, at height 0.5, gives the movement handler a
			// heading. The frag itself starts SpawnDistance out at the same height.
			Vector3 dest = this.gameObject.transform.position + dir;
			dest.y = 0.5f;
			
			Vector3 fragPos = this.gameObject.transform.position + dir.normalized * SpawnDistance;
			fragPos.y = 0.5f;
			frag.gameObject.transform.position = fragPos;
			MovementHandler movementHandler = frag.GetComponent<MovementHandler>();
			if (movementHandler)
				movementHandler.setTarget(dest);
		}
	}
}
