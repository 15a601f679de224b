/*
 * Serializable asset, creatable from the Config menu, holding a live-event level's map layout,
 * boss prefab and config paths, generation seed, decoration share and boss base health. The
 * constructor starts the piece list empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LiveEventLevel", menuName = "Config/LiveEventLevelConfig")]
[System.Serializable]
public class LiveEventLevelConfig : ScriptableObject
{
    [Header("Map Configuration")]
    public PlanetIds planetTypeId;
    public Vector2 mapSize;
    public List<CustomLevelPiece> levelPieces;

    [Header("Boss Configuration")]
    public string bossPrefabPath;
    public string bossConfigPath;

    public int levelSeed = 1;
    public float decoPercentage = 0.5f;
    public float bossBaseHealth = 1000f;

    public LiveEventLevelConfig()
    {
        levelPieces = new List<CustomLevelPiece>();
    }
}
