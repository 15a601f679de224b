using System;
using UnityEngine;

/// <summary>
/// Base details popup: how one building type is shown in the popup's 3D preview (prefab and its
/// transform).
/// </summary>
[Serializable]
public class BaseDetails3dRandomBuilding
{
	public BaseBuildingType BuildingType;
	public string PrefabPath;
	public Vector3 Position;
	public Vector3 Rotation;
	public Vector3 Scale = Vector3.one;
}
