/*
 * Asset that holds a serialized list of LookConfig entries for bullets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BulletLookConfig", menuName = "Config/BulletLookConfig")]
public class BulletLookConfig : ScriptableObject
{
    public List<LookConfig> lookConfigs = new List<LookConfig>();
}
