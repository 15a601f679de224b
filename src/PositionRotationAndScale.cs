using System;
using UnityEngine;

/// <summary>
/// A transform set in the inspector: position, rotation (euler angles) and scale.
/// </summary>
[Serializable]
public class PositionRotationAndScale
{
	public Vector3 Position;
	public Vector3 Rotation;
	public Vector3 Scale = Vector3.one;
}
