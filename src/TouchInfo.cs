/*
 * Holds one touch's position, id and phase, plus an updated flag.
 */
using UnityEngine;


public struct TouchInfo
{
    public Vector3 position;
    public int id;
    public TouchPhase phase;
    public bool updated;

    public TouchInfo(Vector3 position, int id, TouchPhase phase)
    {
        this.position = position;
        this.id = id;
        this.phase = phase;
        // A default TouchInfo leaves updated false; this constructor sets it true.
        this.updated = true;
    }
}
