/*
 * Each override only calls the AIHandler base version, so spiders act as the base AI, and
 * SpiderShooterAI derives from this class.
 */
using UnityEngine;

public class SpiderAI : AIHandler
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
        base.findTarget();
    }

    protected override void attackedBy(GameObject attacker)
    {
        base.attackedBy(attacker);
    }

    protected override void kill()
    {
        base.kill();
    }
}
