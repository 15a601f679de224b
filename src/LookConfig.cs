using System;
using UnityEngine;

/// <summary>
/// How a bullet looks on one planet: the colour gradients of its particle trails and the colour of
/// its hit effect.
/// </summary>
[Serializable]
public class LookConfig
{
    public PlanetIds planetId;
    public Gradient RootGradient;
    public Gradient ChildGradient;
    public Color HitFxColor = Color.white;
}
