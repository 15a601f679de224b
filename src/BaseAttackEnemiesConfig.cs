using System;

/// <summary>
/// Base-building config row: the attackers of one scheduled attack hour (overrides the enemies
/// limit curve of the config for that attack).
/// </summary>
[Serializable]
public class BaseAttackEnemiesConfig
{
	public int EnemiesLimit;
}
