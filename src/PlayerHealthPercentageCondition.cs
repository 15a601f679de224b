/*
 * Compares the player's health fraction with TargetPercentage using the chosen operator; Init
 * caches the player's HealthHandler, so it must run first.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/PlayerHealthPercentageCondition")]
public class PlayerHealthPercentageCondition : ActionCondition {
    public float TargetPercentage = 0.5f;
    public EComparisonOperator ComparisonOperator;

    private HealthHandler healthHandler;

    public override void Init(GameObject self) {
        healthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
    }

    public override bool IsConditionMet(GameObject self) {
        float maxHealth = healthHandler.maxHealth;
        float health = healthHandler.getHealth();
        // For example, 30 of 60 health gives 0.5.
        float percentage = health / maxHealth;

        return Comparison.Compare(percentage, TargetPercentage, ComparisonOperator);
    }
}
