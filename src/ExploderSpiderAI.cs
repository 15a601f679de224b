/*
 * Makes a spider blow up once it reaches its movement target. Update sets its health to zero as
 * soon as the movement handler reports the target reached. kill then poisons friendly and neutral
 * objects within 3 units and spawns the damage-over-time area and the explosion prefabs before the
 * base kill runs.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Handler for all things AI
/// </summary>
public class ExploderSpiderAI : SpiderAI {

    public GameObject DoTAreaPrefab;
    public GameObject ExplosionPrefab;
    public int explosionDmg;
    /// <summary>
    /// Guards kill so the damage and the prefabs happen only on its first call; base.kill still
    /// runs on every call.
    /// </summary>
    private bool exploded = false;

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
        if (_movementHandler.hasReachedTarget()) _healthHandler.setHealth(0f);
    }

    protected override void kill() {
        if (!exploded) {
            exploded = true;
            List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, 3f);
            foreach (ObjectInfo objectInfo in objectsInArea) {
                if (objectInfo.healthHandler) {
                        if (objectInfo.healthHandler.type == HealthType.TYPE_FRIENDLY ||
                             objectInfo.healthHandler.type == HealthType.TYPE_NEUTRAL)
                            objectInfo.healthHandler.getHit(Vector3.zero, explosionDmg, DamageType.TYPE_POISON, gameObject, false, string.Empty);
                }
            }

            Instantiate(DoTAreaPrefab, transform.position, Quaternion.identity);
            Instantiate(ExplosionPrefab, transform.position, Quaternion.LookRotation(Vector3.up));
        }

        base.kill();
    }
}
