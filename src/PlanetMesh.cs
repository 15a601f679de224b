using System;
using UnityEngine;

/// <summary>
/// The 3D model shown for one planet type in the galaxy map and the planet preview.
/// </summary>
[Serializable]
public class PlanetMesh
{
    public PlanetIds PlanetType;
    public MeshRenderer Mesh;
}
