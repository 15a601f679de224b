// Base-building config row: the attackers of one scheduled attack hour (overrides the enemies limit curve of the config for that attack).
using System;

[Serializable]
public class BaseAttackEnemiesConfig
{
	public int EnemiesLimit;
}
