/*
 * Asset naming the enemy type of a boss fight and the weighted action containers that
 * BossBehaviour chooses from.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "NewBossFight", menuName = "Config/BossFight")]
public class BossFightConfig : ScriptableObject
{
    public EnemyIds EnemyType;
    public List<BossActionContainer> ActionContainers = new List<BossActionContainer>();
}
