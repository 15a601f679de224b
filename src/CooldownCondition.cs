/*
 * Met once CooldownSeconds pass after the last ActionUsed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/CooldownCondition")]
public class CooldownCondition : ActionCondition {
    public float CooldownSeconds = 10.0f;
    private float lastUsageTimestamp;

    public override void Init(GameObject self) {
        // Backdating one cooldown makes it met at once; used at 25 with 10 seconds, it is met
        // again after 35.
        lastUsageTimestamp = -1 * CooldownSeconds;
    }

    public override bool IsConditionMet(GameObject self) {
        return Time.time > lastUsageTimestamp + CooldownSeconds;
    }

    public override void ActionUsed() {
        lastUsageTimestamp = Time.time;
    }
}
