using System;

/// <summary>
/// One wave of a boss's mob spawn: how many mobs, of which enemy types, and how far from the target
/// they appear.
/// </summary>
[Serializable]
public class Wave
{
    public EnemyType[] EnemyTypes;
    public int MobsToSpawn;
    public float SpawnDistanceFromPlayer;
}
