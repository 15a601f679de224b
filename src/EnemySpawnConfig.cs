/*
 * Serializable pairing of an enemy id with a spawn weight.
 */
using UnityEngine;

[System.Serializable]
public class EnemySpawnConfig
{
    public EnemyIds enemyId;
    public float weight;
}
