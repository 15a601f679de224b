/*
 * Runs the base AI, then each frame clears the attack target once it is outside attack range, so
 * the plant only keeps targets it can reach.
 */
using UnityEngine;

/// <summary>
/// Handler specific to plantAI
/// </summary>
public class PlantAI : AIHandler {

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();

        if (_attackHandler.getTarget() != null && !_attackHandler.isInAttackRange())
            _attackHandler.setTarget(null);

    }

    protected override void findTarget() {
        base.findTarget();
    }
}
