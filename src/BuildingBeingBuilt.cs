/// <summary>
/// What is under construction in the base (BUILDING_NONE / BUILDING_BASE: nothing): its type, name,
/// the level it starts from and the seconds left.
/// </summary>
public class BuildingBeingBuilt
{
	public BaseBuildingType BuildingType = BaseBuildingType.BUILDING_NONE;
	public string Name = string.Empty;
	public int Level;
	public long TimeLeft;
}
