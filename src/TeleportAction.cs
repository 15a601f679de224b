/*
 * Boss action that teleports the boss to a spot near the target. It searches rings around the
 * target for a place where a downward box cast hits only objects tagged Floor. It shows an effect
 * at the old spot and a collider effect at the new one. After TeleportDelay it moves the boss
 * there and turns it toward where the target stood when the action began. If no spot is found, the
 * action ends at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/TeleportAction")]
public class TeleportAction : BossAction
{
    public GameObject TeleportEffect;
    public GameObject ColliderTeleportEffect;
    public int MinDistanceFromPlayer;
    public int MaxDistanceFromPlayer;
    public float TeleportDelay;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // Half the BoxCollider size, scaled by the parent's scale times 1.2, gives the box cast's
        // half extents; a size of (2,2,2) at scale 1 yields (1.2,1.2,1.2).
        Vector3 boxCastSize = parent.GetComponent<BoxCollider>().size / 2.0f;
        boxCastSize.Scale(parent.transform.localScale * 1.2f);

        Vector3 teleportPosition = getTeleportPosition(target.transform, boxCastSize, parent.gameObject);

        GameObject beforeTeleportEffectGo = null;
        // Vector3.zero is the not-found result from getTeleportPosition.
        if (teleportPosition != Vector3.zero)
        {
            GameObject teleportEffectGo = GameObject.Instantiate(TeleportEffect) as GameObject;
            beforeTeleportEffectGo = GameObject.Instantiate(ColliderTeleportEffect) as GameObject;
            beforeTeleportEffectGo.transform.localScale = parent.transform.localScale;
            beforeTeleportEffectGo.GetComponent<BoxCollider>().size = new Vector3(boxCastSize.x * 1.4f, boxCastSize.z, boxCastSize.y * 1.4f);

            var start1 = teleportEffectGo.GetComponent<ParticleSystem>().main;
            var start2 = beforeTeleportEffectGo.GetComponent<ParticleSystem>().main;

            // Both particle sizes are set to twice the magnitude of the boss collider's extents,
            // so the effects match the boss's size.
            start1.startSize = parent.GetComponent<Collider>().bounds.extents.magnitude * 2;
            start2.startSizeMultiplier = parent.GetComponent<Collider>().bounds.extents.magnitude * 2;

            teleportEffectGo.transform.position = parent.transform.position;
            beforeTeleportEffectGo.transform.position = teleportPosition;
        }
        else
        {
            callActionEnded();
            return;
        }

        // The target position is captured now, so the boss faces where the target was at the
        // start, not where it is after the delay.
        LevelController.Instance.StartCoroutine(delayedTeleport(parent.transform, teleportPosition, target.transform.position, beforeTeleportEffectGo.GetComponent<Collider>(), TeleportDelay));
    }

    IEnumerator delayedTeleport(Transform parent, Vector3 teleportPosition, Vector3 target, Collider effectCollider, float delay)
    {
        yield return new WaitForSeconds(delay);
        effectCollider.enabled = false;
        parent.position = teleportPosition;
        parent.LookAt(target);
        callActionEnded();
    }

    private Vector3 getTeleportPosition(Transform origin, Vector3 boxCastSize, GameObject parent)
    {
        // Searches outward one unit at a time from MinDistanceFromPlayer to MaxDistanceFromPlayer,
        // trying eight directions 45 degrees apart relative to the target's facing; the first spot
        // that passes wins.
        for (int distanceFromPlayer = MinDistanceFromPlayer; distanceFromPlayer <= MaxDistanceFromPlayer; distanceFromPlayer++)
        {
            for (float angle = 0f; angle < 360f; angle += 45f)
            {
                Vector3 teleportPosition = origin.position + Quaternion.AngleAxis(angle, Vector3.up) * origin.forward * distanceFromPlayer;
                List<RaycastHit> hits = new List<RaycastHit>(Physics.BoxCastAll(teleportPosition, boxCastSize, Vector3.down));

                bool IsMissingFloor = false;
                // Any hit not tagged Floor rejects the spot, and a spot with no hits at all is
                // also rejected below.
                for(int i = hits.Count-1; i>=0; --i)
                {
                    if(hits[i].collider.gameObject.tag != "Floor")
                    {
                        IsMissingFloor = true;
                        break;
                    }
                }

                if (IsMissingFloor)
                {
                    continue;
                }

                if (hits.Count > 0)
                {
                    return teleportPosition;
                }
            }
        }
        return Vector3.zero;
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {

    }

}
