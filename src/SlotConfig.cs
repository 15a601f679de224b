// Base-building config row: one slot of the base - its id, kind, place and the rotation of what is built on it.
using System;
using UnityEngine;

[Serializable]
public class SlotConfig
{
	public int Id;
	public BaseSlotType Type;
	public Vector3 Position;
	public Vector3 BuildingRotation;
}
