using UnityEngine;
using Xunit;

/// <summary>Job 15: the robot buddy and the drones, in a built level (GameScene of the Job 09 tests).</summary>
public class Job15_RobotBuddyTests
{
    static GameObject Robot(Vector3 position)
    {
        GameObject go = null;
        EngineLoop.Batch(() =>
        {
            go = new GameObject("RobotFriend(Clone)");
            go.transform.position = position;
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            var health = go.AddComponent<HealthHandler>();
            health.type = HealthType.TYPE_FRIENDLY;
            health.healthBase = 100;
            health.useGenericDeath = true;
            health.deathEffect = PoolIds.POOLED_UNNASSIGNED;
            go.AddComponent<TargetChaseHandler>().speed = 4;
            go.AddComponent<MeleeHandler>();
            go.AddComponent<RobotFriendController>().commentDeltaTime = -1;
        });
        EngineLoop.RunFrames(2);
        return go;
    }

    [Fact]
    public void RobotBuddyFollowsThePlayerFasterWhenFarAndItsDeathIsRecorded()
    {
        GameScene.Build(ScriptableObject.CreateInstance<Mission>());
        var robot = Robot(new Vector3(30, 0, 0));
        var chase = robot.GetComponent<TargetChaseHandler>();
        EngineLoop.RunFrames(2);

        Assert.True(chase.hasTarget());
        Assert.Equal(12f, chase.speed); // more than 20 units from the player: three times its speed
        robot.transform.position = new Vector3(3, 0, 0);
        EngineLoop.RunFrames(2);
        Assert.Equal(4f, chase.speed);

        Assert.True(GameData.Instance.isWithoutRobotDeath());
        robot.GetComponent<HealthHandler>().kill();
        EngineLoop.RunFrames(2);
        Assert.False(GameData.Instance.isWithoutRobotDeath());
    }

    [Fact]
    public void HealingDroneHealsItsTargetUntilTheTargetIsGone()
    {
        GameScene.Build(ScriptableObject.CreateInstance<Mission>());
        var ally = GameScene.Unit("Ally", HealthType.TYPE_FRIENDLY, 100, new Vector3(2, 0, 0));
        ally.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, null);
        float hurt = ally.getHealth();

        HealthHandler droneHealth = null;
        EngineLoop.Batch(() =>
        {
            var drone = new GameObject("HealingDrone");
            drone.AddComponent<Rigidbody>();
            drone.AddComponent<BoxCollider>();
            droneHealth = drone.AddComponent<HealthHandler>();
            droneHealth.type = HealthType.TYPE_FRIENDLY;
            droneHealth.healthBase = 10;
            droneHealth.useGenericDeath = true;
            droneHealth.deathEffect = PoolIds.POOLED_UNNASSIGNED;
            drone.AddComponent<TargetChaseHandler>();
            var ai = drone.AddComponent<HealingDroneAI>();
            ai.particlesTransform = new GameObject("Particles").transform;
            ai.particlesTransform.SetParent(drone.transform);
            ai.SetTarget(ally.gameObject);
        });
        EngineLoop.RunFrames(30); // one second: 5 health every half second
        Assert.InRange(ally.getHealth() - hurt, 10f, 15f);
        Assert.True(droneHealth.gameObject.activeSelf);

        ally.gameObject.SetActive(false);
        EngineLoop.RunFrames(2);
        Assert.False(droneHealth.gameObject.activeSelf); // killed
    }
}
