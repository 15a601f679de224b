/*
 * Compares the distance between self and the player with TargetDistance using the chosen operator;
 * the player is cached in Init, which must run before the first check.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/DistanceToPlayerCondition")]
public class DistanceToPlayerCondition : ActionCondition {
    public float TargetDistance = 10f;
    public EComparisonOperator ComparisonOperator;

    private GameObject player;

    public override void Init(GameObject self) {
        player = LevelController.Instance.player;
    }

    public override bool IsConditionMet(GameObject self) {
        Vector3 playerPosition = player.transform.position;
        Vector3 selfPosition = self.transform.position;

        // Full 3D distance, so height differences count too.
        float distanceToPlayer = Vector3.Distance(playerPosition, selfPosition);
        return Comparison.Compare(distanceToPlayer, TargetDistance, ComparisonOperator);
    }
}
