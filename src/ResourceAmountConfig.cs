using System;

/// <summary>
/// Base-building config row: an amount of one resource (e.g. the base's own storage capacity for
/// crystals).
/// </summary>
[Serializable]
public class ResourceAmountConfig
{
	public BuildingResourceType Type = BuildingResourceType.RESOURCE_CRYSTAL;
	public int Amount;
}
