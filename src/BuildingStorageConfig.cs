using System;

/// <summary>
/// Base-building config row: how much of the produced resource a storage building level adds to the
/// capacity.
/// </summary>
[Serializable]
public class BuildingStorageConfig
{
	public int Level;
	public int GrindStorageCapacity;
}
