/*
 * Allows the action numberOfUses times per Init; each ActionUsed counts one use.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/UsageCountCondition")]
public class UsageCountCondition : ActionCondition {
    public int numberOfUses = 1;

    private int currentNumberOfUses;

    public override void Init(GameObject self) {
        currentNumberOfUses = 0;
    }

    public override bool IsConditionMet(GameObject self) {
        // With numberOfUses 1, met until the first ActionUsed, then never again until Init.
        return currentNumberOfUses < numberOfUses;
    }

    public override void ActionUsed() {
        ++currentNumberOfUses;
    }
}
