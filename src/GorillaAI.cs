/*
 * Behaves as the base AI, except that when getHighestCompletedLevel returns -1, Start lowers
 * movement speed to 3 and run animation speed to 1. The other overrides only call the base.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Handler for all things AI
/// </summary>
public class GorillaAI : AIHandler {

    protected override void Start() {
        base.Start();
        if (GameData.Instance.getHighestCompletedLevel() == -1) {
            _movementHandler.speed = 3;
            runAnimationSpeed = 1;
        }
    }

    protected override void Update() {
        base.Update();
    }

    protected override void findTarget() {
        base.findTarget();
    }

    protected override void attackedBy(GameObject attacker) {
        base.attackedBy(attacker);
    }

    protected override void kill() {
        base.kill();
    }
}
