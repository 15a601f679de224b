using System;
using UnityEngine;

/// <summary>
/// Base-building config row: one slot of the base - its id, kind, place and the rotation of what is
/// built on it.
/// </summary>
[Serializable]
public class SlotConfig
{
	public int Id;
	public BaseSlotType Type;
	public Vector3 Position;
	public Vector3 BuildingRotation;
}
