/*
 * Drives a helper drone that, while enabled, runs a loop once per second that picks a movement
 * goal, spins its model and zaps nearby enemies. The loop prefers a collectible within 5 units of
 * the drone, then one within 12 of the player, and points TargetChaseHandler at it with min and
 * max distance 0.5. Without one, it uses 3 and 4 around a random point near the player. Update
 * also asks CollectibleHandler to collect pickups near the drone each frame. Bolt damage is fixed
 * once in Awake from DroneSkill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssistantDroneAI : MonoBehaviour {

    public Transform ModelTransform;
    public Skill DroneSkill;

    private TargetChaseHandler targetChaseHandler;
    /// <summary>
    /// Set once in Awake and given to every bolt.
    /// </summary>
    private float damage;

    private void Awake() {
        damage = DroneSkill.GetSkillValue(GameData.Instance.getSkills().DamageIncreaseUpgrade);
        targetChaseHandler = GetComponent<TargetChaseHandler>();
    }

    void Update() {
        if (CollectibleHandler.CollectCollectiblesCloseToObject(gameObject))
            checkForCollectibles();
    }

    void OnEnable() {
        // Unity stops an object's coroutines when it is disabled, so each enable restarts the
        // one-second loop.
        StartCoroutine(checkForCollectibles());
    }

    private IEnumerator checkForCollectibles() {
        while (true) {
            CollectibleHandler c = findCollectible();
            GameObject enemy = getPotentialTarget(9f);

            if (c != null) {
                targetChaseHandler.minDistance = 0.5f;
                targetChaseHandler.maxDistance = 0.5f;
                targetChaseHandler.setTarget(c.gameObject);
            } else {
                targetChaseHandler.minDistance = 3f;
                targetChaseHandler.maxDistance = 4f;

                // Random offset within a 10 by 10 square around the player, such as (3, 0, -4), so
                // the hover point changes each second.
                Vector3 randomPoint = new Vector3(Random.Range(-5f, 5f), 0, Random.Range(-5f, 5f));
                targetChaseHandler.setTarget(LevelController.Instance.player.transform.position + randomPoint);
            }

            rotateMesh();

            if(enemy)
                generateElectricDischarge(enemy, 3);

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Returns the closest active, living hostile within maxDistance, or null if none; objects
    /// without a HealthHandler are skipped.
    /// </summary>
    private GameObject getPotentialTarget(float maxDistance) {
        List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(transform.position, maxDistance);

        GameObject potTarget = null;

        float distance = float.MaxValue;
        for (int i = 0; i < objects.Count; i++) {
            if (objects[i].healthHandler == null || objects[i].healthHandler.type != HealthType.TYPE_HOSTILE || !objects[i].obj.activeSelf || objects[i].healthHandler.isDead()) {
                continue;
            }
            if (Vector3.Distance(objects[i].obj.transform.position, transform.position) < distance) {
                distance = Vector3.Distance(objects[i].obj.transform.position, transform.position);
                potTarget = objects[i].obj;
            }
        }

        return potTarget;
    }

    private void rotateMesh() {
        Hashtable hash = new Hashtable();

        // Each axis gets 0, 90, 180 or 270 degrees.
        float randomZ = Random.Range(0, 4) * 90;
        float randomX = Random.Range(0, 4) * 90;
        float randomY = Random.Range(0, 4) * 90;

        hash.Add("rotation", new Vector3(randomZ, randomX, randomY));
        hash.Add("time", 1f);
        hash.Add("islocal", true);
        hash.Add("easeType", iTween.EaseType.easeInOutSine);
        iTween.RotateTo(ModelTransform.gameObject, hash);
    }

    CollectibleHandler findCollectible() {
        CollectibleHandler c = CollectibleHandler.GetCollectibleCloseToLocation(transform.position, 5f);

        // Second chance, check near player
        if (c == null)
            c = CollectibleHandler.GetCollectibleCloseToLocation(LevelController.Instance.player.transform.position, 12f);

        return c;
    }

    /// <summary>
    /// Fires count pooled bolts fanned 15 degrees apart around the target direction; with count 3,
    /// thunderShift is i*15 - 15, giving -15, 0 and 15.
    /// </summary>
    private void generateElectricDischarge(GameObject target, int count) {
        float shift = 15f;
        float startShift = 0.7f;

        for (int i = 0; i < count; i++) {
            GameObject thunderObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_ELECTRIC_BULLET);
            thunderObject.GetComponent<BulletHandler>().init(8f, 0f, damage, DamageType.TYPE_DEFAULT, null, 0);

            float thunderShift = i * shift - ((count - 1) * shift * 0.5f);

            Vector3 lookDirection = Quaternion.Euler(0, thunderShift, 0) * (target.transform.position - transform.position);
            // Rotation about Y keeps the height, so the destination sits 0.5 above the target's
            // height at the target's distance; bolts start 0.7 units out at height 0.5.
            Vector3 destination = transform.position + lookDirection + Vector3.up * 0.5f;
            Vector3 startPoint = transform.position + lookDirection.normalized * startShift;
            startPoint.y = 0.5f;

            thunderObject.transform.position = startPoint;
            MovementHandler movementHandler = thunderObject.GetComponent<MovementHandler>();
            if (movementHandler) {
                movementHandler.setTarget(destination);
            }
        }
    }
}
