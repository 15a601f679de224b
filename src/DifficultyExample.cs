using System;

/// <summary>
/// A read-only row shown in the inspector: the spawn settings the difficulty curves give at one
/// level.
/// </summary>
[Serializable]
public class DifficultyExample
{
    public string level;
    public int enemiesLimit;
    public int smallEnemiesPerWave;
    public int largeEnemiesPerWave;
    public int smallEnemiesPerGroup;
    public float waveInterval;
    public float spawnerPauseDuration;
}
