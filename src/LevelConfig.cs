/*
 * Per-planet level setup. LevelSpecs holds colours and audio and names a LevelAssets asset under
 * Resources "Config/Levels/". After LoadLevelAssets, its getters return the prefab components
 * whose PieceSpecs level window contains the requested level, or a random ambient effect or fog.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewLevelAssets", menuName = "Config/LevelAsset")]
public class LevelAssets : ScriptableObject
{
    public PieceSpecs[] pieces;
    public DecoGroup[] decoGroups;
    public PieceSpecs[] replacements;
    public PieceSpecs[] collectibles;
    public AmbientSpecs[] ambientEffects;
    public FogSpecs[] fog;
}

[System.Serializable]
public class LevelSpecs : IListItem<PlanetIds>
{
    public Color backgroundColor;
    public SoundIds footSteps;
    public AudioClip calmMusic;
    public AudioClip combatMusic;
    public string levelAssetsName;
    /// <summary>
    /// Null until LoadLevelAssets runs and again after UnloadLevelAssets. Every getter below
    /// dereferences it.
    /// </summary>
    private LevelAssets levelAssets;

    private static string levelAssetsDirectory = "Config/Levels/";

    public void LoadLevelAssets()
    {
        // The as cast yields null when the loaded object is missing or is not a LevelAssets.
        levelAssets = Resources.Load(levelAssetsDirectory + levelAssetsName) as LevelAssets;
    }

    public void UnloadLevelAssets()
    {
        levelAssets = null;
    }

    public LevelPiece[] getPieces(int level)
    {
        return getAvailablePieces<LevelPiece>(level, levelAssets.pieces);
    }

    public LevelPiece[] getReplacements(int level)
    {
        return getAvailablePieces<LevelPiece>(level, levelAssets.replacements);
    }

    public DecoPiece[] getDecos(int level)
    {
        // Each call picks one deco group at random, so consecutive calls can return decos from
        // different groups.
        return getAvailablePieces<DecoPiece>(level, levelAssets.decoGroups[Random.Range(0, levelAssets.decoGroups.Length)].decos);
    }

    public CollectibleSpawn[] getCollectibles(int level)
    {
        return getAvailablePieces<CollectibleSpawn>(level, levelAssets.collectibles);
    }

    /// <summary>
    /// Keeps a piece when its prefab is set and minLevel &lt;= level &lt;= maxLevel, where a
    /// maxLevel of -1 means no upper bound. Example: minLevel 2 and maxLevel 4 admit levels 2 to 4.
    /// </summary>
    T[] getAvailablePieces<T>(int level, PieceSpecs[] array)
    {
        List<T> availablePieces = new List<T>();

        foreach (PieceSpecs specs in array)
        {
            if (specs.prefab != null && level >= specs.minLevel)
            {
                if (specs.maxLevel == -1 || level <= specs.maxLevel)
                {
                    // GetComponent returns null if the prefab lacks a T, and that null is still
                    // added.
                    availablePieces.Add(specs.prefab.GetComponent<T>());
                }
            }
        }

        return availablePieces.ToArray();
    }

    public AmbientSpecs getRandomAmbientEffect()
    {
        // Empty arrays return null instead of calling Utils.randomFromArray.
        return (levelAssets.ambientEffects.Length == 0) ? null : Utils.randomFromArray<AmbientSpecs>(levelAssets.ambientEffects);
    }

    public FogSpecs getRandomFog()
    {
        return (levelAssets.fog.Length == 0) ? null : Utils.randomFromArray<FogSpecs>(levelAssets.fog);
    }
}

[System.Serializable]
public class DecoGroup
{
    public PieceSpecs[] decos;
}

[System.Serializable]
public class PieceSpecs
{
    public GameObject prefab;
    [Tooltip("The first level this piece will be encountered in.")]
    public int minLevel;
    [Tooltip("The last level this piece will be encountered in. -1 to disable this feature.")]
    public int maxLevel;
}

[System.Serializable]
public class FogSpecs
{
    public Color fogCenter;
    public Color fogEdge;
    public Color ShadowColor;
    public float fogRadius;
}

[System.Serializable]
public class AmbientSpecs
{
    public GameObject effect;
    public AudioClip audio;
}

public class LevelConfig : ListConfig<LevelSpecs, PlanetIds>
{

}
