/*
 * Builds a mission scene with one kill objective and two star conditions: a count of kills with a
 * weapon, and a no-hit condition. It then kills enemies and hits the player through HealthHandler,
 * and checks each condition's state and which mission stars GameData records once the results have
 * run. Both conditions are created inside the build callback, so the test keeps references to them
 * and can read their state after frames pass.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Job13_StarConditionsTests
{
    [Fact]
    public void KillsWithTheWeaponEarnAStarAndAHitLosesTheFlawlessOne()
    {
        KillsWithWeaponStarCondition kills = null;
        AvoidGettingHitStarCondition flawless = null;
        GameScene.Build(() =>
        {
            var mission = Job12_MissionsTests.KillMission("Prefabs/Objectives/KillThree");
            kills = ScriptableObject.CreateInstance<KillsWithWeaponStarCondition>();
            flawless = ScriptableObject.CreateInstance<AvoidGettingHitStarCondition>();
            // The condition parses the value string itself. The test relies on two kills
            // satisfying it, because only two enemies die before the success check.
            mission.starConditionsList.Add(new StarCondition { starConditionScript = kills, value = "ASSAULT_RIFLE 0 2" });
            mission.starConditionsList.Add(new StarCondition { starConditionScript = flawless });
            return mission;
        }, 1, assets: () =>
        {
            Job10_EnemiesTests.RegisterInfantry();
            Job12_MissionsTests.RegisterKillObjective("Prefabs/Objectives/KillThree", 3, 10);
        });
        EngineLoop.RunFrames(40);

        // Handlers without a condition script are filtered out, so a count of two shows that each
        // added condition got its own row.
        var rows = Object.FindObjectsOfType<StarConditionHandler>().Where(h => h.getStarConditionScript() != null).ToList();
        Assert.Equal(2, rows.Count);
        int starsBefore = GameData.Instance.getStarsCount();
        var enemies = Object.FindObjectsOfType<SpiderAI>();
        foreach (var enemy in enemies.Take(2))
        {
            enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
            EngineLoop.RunFrames(2);
        }
        Assert.True(kills.getIsSuccess());
        Assert.True(kills.starImage.gameObject.activeSelf);
        Assert.False(flawless.getIsFailure());

        // The hit comes from the third enemy and deals only 5, so the player survives while the
        // flawless condition turns to failure.
        GameScene.Player.GetComponent<HealthHandler>().getHit(Vector3.zero, 5, DamageType.TYPE_DEFAULT, enemies[2].gameObject);
        EngineLoop.RunFrames(2);
        Assert.True(flawless.getIsFailure());

        enemies[2].GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(200); // mission won, victory panel, then the results with the stars
        // Mission 1 is the number passed to Build. Star 0 is the kills condition and star 1 the
        // flawless one, in the order they were added, so only one star is gained and the total
        // rises by one.
        Assert.True(GameData.Instance.isMissionStarObtained(1, 0));
        Assert.False(GameData.Instance.isMissionStarObtained(1, 1));
        Assert.Equal(starsBefore + 1, GameData.Instance.getStarsCount());
        Assert.Empty(GameScene.Faults());
    }
}
