/*
 * Compares this object's own health fraction with TargetPercentage using the chosen operator, with
 * the HealthHandler cached in Init.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewCondition", menuName = "Config/ActionCondition/SelfHealthPercentageCondition")]
public class SelfHealthPercentageCondition : ActionCondition {
    public float TargetPercentage = 0.5f;
    public EComparisonOperator ComparisonOperator;

    private HealthHandler healthHandler;

    public override void Init(GameObject self) {
        healthHandler = self.GetComponent<HealthHandler>();
    }

    public override bool IsConditionMet(GameObject self) {
        float maxHealth = healthHandler.maxHealth;
        float health = healthHandler.getHealth();
        // For example, 45 of 60 health gives 0.75 to compare against 0.5.
        float percentage = health / maxHealth;

        return Comparison.Compare(percentage, TargetPercentage, ComparisonOperator);
    }
}
