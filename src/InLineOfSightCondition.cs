/*
 * Met when a ray between self and the player, both lifted to height 2, hits nothing but those two.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/InLineOfSightCondition")]
public class InLineOfSightCondition : ActionCondition {

    public override bool IsConditionMet(GameObject self) {
        GameObject player = LevelController.Instance.player;

        Vector3 playerPosition = player.transform.position;
        playerPosition.y = 2.0f;

        Vector3 selfPosition = self.transform.position;
        selfPosition.y = 2.0f;

        Vector3 lookDirection = playerPosition - selfPosition;

        // The last 2 units before the player are not tested, and at 2 units or closer no ray is
        // cast, so the condition is met.
        float lookDistance = Vector3.Distance(playerPosition, selfPosition)-2.0f;
        // At most three hits are stored and checked.
        RaycastHit[] rayHits = new RaycastHit[3];
        int hitCount = lookDistance > 0f ? Physics.RaycastNonAlloc(selfPosition, lookDirection, rayHits, lookDistance) : 0;

        if(hitCount > 0) {
            for(int i = 0; i < hitCount; i++) {
                if(rayHits[i].transform.gameObject != self && rayHits[i].transform.gameObject != player) {
                    return false;
                }
            }
        }

        return true;
    }
}
