using UnityEngine;

/// <summary>
/// Handler specific to mech pilots
/// </summary>
public class PilotedMechAI : AIHandler {

    /// <summary>
    /// Kill this instance
    /// </summary>
    protected override void kill() {
        base.kill();

        // No pilot is released on the base planet.
        if (GameData.Instance.getSessionPlanet() == PlanetIds.PLANET_BASE)
            return;
        GameObject mechPilot = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_MECH_PILOT);
        mechPilot.transform.position = transform.position;
        // The released pilot is counted as a newly spawned enemy.
        GameData.Instance.IncreaseEnemySpawnCount();
    }
}
