/*
 * Telegraphs a ground blast at the target's position. StartAction fixes the impact point on the
 * ground, creates a laser line from the boss to it plus a circle line, and starts a coroutine that
 * thickens the laser and widens the circle over ExpandingDuration. When the time is up both lines
 * are destroyed and a pooled explosion is placed at the impact point. Friendly-type health
 * handlers within EndRadius are then hit with Damage and the action is reported ended. StopAction
 * stops the coroutine and destroys whichever line objects still exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/LaserAttackAction")]
public class LaserAttackAction : BossAction
{
	public PoolIds ProjectileId = PoolIds.POOLED_SCALEABLE_EXPLOSION;
    public GameObject LineRendererPrefab;
    public Material LineRendererMaterial;
    public Color LineColor;
    public float ExpandingDuration;
    public float EndRadius;
	public float Damage;

	private GameObject laserGameObject;
	private GameObject circleGameObject;
	private LineRenderer laserLineRenderer;
	private LineRenderer circleLineRenderer;
    private Vector3 radiusPosition;
	private Coroutine coroutine = null;

	public override void Initialize() {
		this.createPool(this.ProjectileId);
	}

    public override void StartAction(GameObject parent, GameObject target=null)
    {
        target = target != null ? target : parent;
        
		// The impact point is captured once, so the blast lands where the target stood at the
		// start even if it moves.
		this.radiusPosition = target.transform.position;
		this.radiusPosition.y = 0.1f;

        // init laser gameobject
        this.laserGameObject = Instantiate(this.LineRendererPrefab);
        this.laserLineRenderer = this.laserGameObject.GetComponent<LineRenderer>();
        this.laserLineRenderer.startColor = this.LineColor;
        this.laserLineRenderer.endColor = this.LineColor;
        // The beam starts 2 units from the parent toward the impact point rather than at the
        // parent's center.
        this.laserLineRenderer.SetPosition(0, parent.transform.position + (this.radiusPosition - parent.transform.position).normalized * 2f);
        this.laserLineRenderer.SetPosition(1, new Vector3(target.transform.position.x, 0.1f, target.transform.position.z));
		this.laserLineRenderer.positionCount = 2;

        // init circle gameobject
        this.circleGameObject = Instantiate(this.LineRendererPrefab);
        this.circleLineRenderer = this.circleGameObject.GetComponent<LineRenderer>();
        this.circleLineRenderer.startColor = this.LineColor;
        this.circleLineRenderer.endColor = this.LineColor;

		this.coroutine = LevelController.Instance.StartCoroutine(startLaserAttack(parent, target));
    }

	private IEnumerator startLaserAttack(GameObject parent, GameObject target)
	{
		var startTheTime = Time.time;

		this.circleLineRenderer.positionCount = 32;

		while (Time.time - startTheTime <= this.ExpandingDuration) {
			var ratio = (Time.time - startTheTime) / this.ExpandingDuration;

			// The start point is recomputed each frame so the beam follows the parent while its
			// end stays fixed.
			this.laserLineRenderer.SetPosition(0, parent.transform.position + (this.radiusPosition - parent.transform.position).normalized * 2f);

			// the width depending on the elapsed time
			var width = ratio * 0.1f;
			this.laserLineRenderer.endWidth = width;
			this.laserLineRenderer.startWidth = width;

			this.circleLineRenderer.SetPositions(Utils.getCirclePoints(this.radiusPosition, Mathf.Lerp(0, EndRadius, ratio), 31));
			yield return null;
		}

		Destroy(this.circleGameObject);
		Destroy(this.laserGameObject);

		var explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(this.ProjectileId);
		explosion.transform.position = this.radiusPosition;
		// The explosion visual is scaled to 1.5 times EndRadius, while the damage query uses
		// EndRadius itself.
		explosion.transform.localScale = Vector3.one * this.EndRadius * 1.5f;

		var objectsInRange = LevelInfo.Instance.getObjectsInArea (explosion.transform.position, this.EndRadius);
		for (int i = 0; i < objectsInRange.Count; i++) {
			var objectInfo = objectsInRange [i];

			if (objectInfo.healthHandler) {
				// Handlers of any other type are skipped.
				if (objectInfo.healthHandler.type == HealthType.TYPE_FRIENDLY) {
					objectsInRange [i].healthHandler.getHit (1000 * Vector3.one, this.Damage, DamageType.TYPE_DEFAULT, parent, false, string.Empty);
				}
			}
		}

		// Clearing the handle marks that no attack coroutine is running.
		this.coroutine = null;
		this.callActionEnded();
	}

	public override void AnimationEvent(string param)
    {
        // noop
    }

    public override void StopAction()
    {
		if (this.coroutine != null) {
			LevelController.Instance.StopCoroutine (this.coroutine);
		}

		if (this.circleGameObject) {
			Destroy (this.circleGameObject);
		}

		if (this.laserGameObject) {
            Destroy(this.laserGameObject);
        }
    }
}
