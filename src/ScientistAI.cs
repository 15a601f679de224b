/*
 * Runs the base AIHandler Start and Update but empties targeting, reactions to attacks and the
 * kill step.
 */
using UnityEngine;

public class ScientistAI : AIHandler
{
    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void findTarget()
    {
    }

    protected override void attackedBy(GameObject attacker)
    {
    }

    protected override void kill()
    {
    }
}
