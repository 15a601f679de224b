using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class FrogBehaviourHelper
{
    public static IEnumerator RotateTowardTargetRoutine(GameObject toRotate, GameObject rotateToward, float speed = 150, float acceptLevel = 0.92f)
    {
        // The direction is flattened by normalizing only, so height differences lower the dot
        // product.
        Vector3 target = (rotateToward.transform.position - toRotate.transform.position).normalized;

        // Stops once the facing is within the accepted cosine, e.g. 0.92 is roughly 23 degrees
        // off.
        while (Vector3.Dot(toRotate.transform.forward, target) <= acceptLevel)
        {
            //We know the frog will always be facing a certain direction and rotating towards something to the left or right of him
            float crossProd = -Mathf.Sign(Vector3.Cross(target, toRotate.transform.forward).y);

            //Lets just rotate in that direction - its the shortest path
            toRotate.transform.Rotate(Vector3.up, speed * Time.deltaTime * crossProd);

            //Check we still want to be rotating
            yield return new WaitForEndOfFrame();

            // Recomputed every frame so a moving target is followed.
            target = (rotateToward.transform.position - toRotate.transform.position).normalized;
        }
    }

    public static void applyDamage(GameObject parent, float dmg)
    {
        float range = 6f;
        Vector3 rootPos = parent.transform.position;
        float damage = dmg;

        //Look for targets we can damage
        List<ObjectInfo> objs = LevelInfo.Instance.getObjectsInArea(rootPos + parent.transform.forward * 3f, range);
        foreach (ObjectInfo info in objs)
        {
            if (info.healthHandler && info.healthHandler.type == HealthType.TYPE_FRIENDLY)
            {
                // Knockback points away from the parent's position, not from the area centre.
                Vector3 dir = (info.obj.transform.position - rootPos).normalized;

                //Deal damage to the target
                info.healthHandler.getHit(dir * 1000f, damage, DamageType.TYPE_DEFAULT, parent, false, string.Empty);
            }
        }
    }

    public static void applyBreathDamage(GameObject parent, float interval, ParticleSystem flameParticles, float coneAngle, float coneLength, float damagePerSecond)
    {
        if (flameParticles != null)
        {
            var condeRaycastHits = LevelInfo.Instance.GetObjectsInConeWithHealthHandler(flameParticles.transform, coneAngle, coneLength);
            for (int i = 0; i < condeRaycastHits.Count; ++i)
            {
                ObjectInfo hitInfo = condeRaycastHits[i];
                if (hitInfo.healthHandler.type == HealthType.TYPE_FRIENDLY)
                {
                    // Damage is scaled by the call interval so the damage per second holds
                    // whatever rate this is called at.
                    condeRaycastHits[i].healthHandler.getHit(Vector3.zero, damagePerSecond * interval, DamageType.TYPE_DEFAULT, parent, false, string.Empty);
                }
            }
        }
    }
}
