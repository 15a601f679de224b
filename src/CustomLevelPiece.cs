using System;
using UnityEngine;

/// <summary>
/// A level piece placed by hand: its offset (in map cells) from the map's centre, its rotation,
/// and whether it replaces the generated piece there.
/// </summary>
[Serializable]
public class CustomLevelPiece
{
    public LevelPiece levelPiece;
    public Vector2 position;
    public float angle;
    public bool destroyOldPiece = true;
}
