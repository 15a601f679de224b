/*
 * Runs a boss laser sweep. StartAction caches the animator, the laser bone and a hidden laser
 * effect, then starts a coroutine that raises the laser animation and starts its sounds. After 0.7
 * s that coroutine spawns a bullet every 0.1 s until 90 bullets are out or the target leaves the
 * facing arc. The effect becomes visible only when the animation event "HotLaserShot" arrives,
 * which also attaches it to the bone that spawnBullet reads its origin and direction from.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/LaserShotAction")]
public class LaserShotAction : BossAction
{
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
	public float BulletsSpeed = 5f;
	public float BulletDamage = 5f;

	private Coroutine laserShotCoroutine;
	private Animator animator;
	private Transform laserBone;
	private GameObject laserPrefab;
	private GameObject parent;
	private float scaledBulletDamage;

	public override void Initialize() {
		createPool(ProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target = null)
	{
		this.animator = parent.GetComponent<Animator>();

		// The bone and the effect are looked up and created only on the first run and reused
		// afterwards.
		if (this.laserBone == null) {
			this.laserBone = parent.transform.FindDeepChild ("LaserEnd_L");
		}

		if (this.laserPrefab == null) {
			this.laserPrefab = Instantiate(Resources.Load("Prefabs/Weapons/LaserEffect"), parent.transform) as GameObject;
			this.laserPrefab.SetActive(false);
		}

		this.parent = parent;
		// Damage is rescaled on every start, so a difficulty change applies from the next run.
		this.scaledBulletDamage = this.BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();

		this.laserShotCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
	{
		this.animator.SetTrigger("LeftLaserOn");
        AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_LASER_START);
        AudioManager.Instance.playSoundLoop(SoundIds.SOUND_ULTRA_BOSS_LASER_LOOP);
        
        yield return new WaitForSeconds(0.7f);

		int i;
		float angle;
		WaitForSeconds seconds = new WaitForSeconds(0.1f);
		// At most 90 bullets, one per 0.1 s, so a full sweep lasts about 9 seconds after the
		// warm-up.
		for (i = 0; i < 90; i++)
        {
            angle = this.getParentTargetAngle(parent, target);
            // The sweep stops once the target is more than 45 degrees off the parent's facing.
            if (Mathf.Abs(angle) > 45)
            {
                break;
            }

            this.spawnBullet();
            yield return seconds;
        }

		this.laserPrefab.SetActive(false);
		this.animator.SetTrigger("LeftLaserOff");
        AudioManager.Instance.stopSoundLoop(SoundIds.SOUND_ULTRA_BOSS_LASER_LOOP);
        this.callActionEnded();
	}

	public override void AnimationEvent(string param)
	{
		// The active check keeps repeated events from re-parenting an effect that is already
		// showing.
		if (param.Equals("HotLaserShot") && !this.laserPrefab.activeSelf)
		{
			this.laserPrefab.SetActive(true);
			laserPrefab.transform.SetParent(this.laserBone);
			this.laserPrefab.transform.localPosition = Vector3.zero;
			this.laserPrefab.transform.localRotation = Quaternion.identity;
		}
	}

	private void spawnBullet()
	{
		var origin = this.laserPrefab.transform.position;
		// This is a point 30 units along the effect's local up axis, and bullets spawn on the
		// segment leading to it.
		var direction = this.laserPrefab.transform.position + this.laserPrefab.transform.rotation * new Vector3(0, 30, 0);

		// center point
		var t = UnityEngine.Random.value;
		// With t at 0.5 the bullet appears 15 units along the beam.
		var midPoint = Vector3.Lerp(origin, direction, t);

		// spread effect
		var segment = direction - origin;
		var directionModifier = UnityEngine.Random.value > 0.5f ? 1 : -1;
		// The segment is turned 90 degrees about the vertical to a random side and stretched to 50
		// units, so each bullet flies sideways off the beam.
		var idealDir = Quaternion.Euler(0, 90 * directionModifier, 0) * segment.normalized * 50;

		// ideal
		var idealTargetPos = midPoint + idealDir;
		// The target height is fixed at 0.5 so bullets head toward ground level.
		idealTargetPos.y = 0.5f;

        GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(this.ProjectileId);
        bullet.GetComponent<BulletHandler>().init(this.BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, null);
        bullet.transform.position = midPoint;
        bullet.GetComponent<MovementHandler>().setTarget(idealTargetPos);
	}

	public override void StopAction()
	{
        AudioManager.Instance.stopSoundLoop(SoundIds.SOUND_ULTRA_BOSS_LASER_LOOP);
		if (this.laserShotCoroutine != null)
		{
			LevelController.Instance.StopCoroutine(this.laserShotCoroutine);
		}

		// A destroyed effect compares equal to null under Unity's object equality, so a later
		// StartAction creates a fresh one.
		if(laserPrefab != null) {
			GameObject.Destroy(this.laserPrefab);	
		}
	}
}
