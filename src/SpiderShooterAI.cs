/*
 * SpiderAI variant that requires a ShootingHandler component; its overrides only call base.
 */
using UnityEngine;

[RequireComponent(typeof(ShootingHandler))]
public class SpiderShooterAI : SpiderAI
{
    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }
}
