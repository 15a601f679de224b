using UnityEngine;

public static class Vector3Extension
{
    /// <summary>
    /// The position on the ground plane: x stays x and z becomes y (height is dropped), as the game
    /// measures distances on the map.
    /// </summary>
    public static Vector2 v3To2(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }
}
