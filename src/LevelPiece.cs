/*
 * Holds the data for a placeable level piece: its width and height, what each of its four sides
 * connects to, and several fields hidden from the inspector. Those hidden fields are grid
 * coordinates, per-rotation connection lists and allowed rotations. Connections groups the four
 * sides, with top and right on positive Z and X and left and bottom on negative X and Z.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Connections
{
    [Tooltip("Top is positive Z")]
    public PieceConnection top;
    [Tooltip("Right is positive X")]
    public PieceConnection right;
    [Tooltip("Left is negative X")]
    public PieceConnection left;
    [Tooltip("Bottom is negative Z")]
    public PieceConnection bottom;

    public override string ToString()
    {
        return string.Format("Connections:[TOP:" + top + ", RIGHT:" + right + ", LEFT:" + left + ", BOTTOM:" + bottom + "]");
    }
}

public class LevelPiece : MonoBehaviour
{
    public int width;
    public int height;

    public Connections connections;

    [HideInInspector]
    public int x;
    [HideInInspector]
    public int y;
    public bool destroyOldPiece = true;

    [HideInInspector]
    public List<Connections> rotatedConnections = new List<Connections>();

    [HideInInspector]
    public List<int> possibleRotations = new List<int>();
}
