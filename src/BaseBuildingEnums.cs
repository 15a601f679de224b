/// <summary>
/// Enumerations for the base builder: building kinds, slot kinds, slot states, resource kinds,
/// controller modes, drone states and time units. BUILDING_NONE, None and BUILDING_BASE are all 0,
/// as are TYPE_PRODUCTION and SLOT_TYPE_STANDARD, so comparisons cannot tell them apart. Members
/// after an explicit one count up by one, so BUILDING_STANDARD_A is 1 and BUILDING_DRONE is 8.
/// </summary>
public enum BaseBuildingType
{
	INVALID = -1,
	BUILDING_NONE = 0,
	None = BUILDING_NONE,
	BUILDING_BASE = BUILDING_NONE,	// nothing under construction: the base itself is shown
	BUILDING_STANDARD_A,	// ArmorWorkshop
	BUILDING_STANDARD_B,	// CrystalsGenerator
	BUILDING_STANDARD_C,	// CoinsMint
	BUILDING_STANDARD_D,	// ResearchLab
	BUILDING_STANDARD_E,	// RobotWorkshop
	BUILDING_STANDARD_F,	// CrystalsStorage
	BUILDING_DEFENCE_A,
	BUILDING_DRONE
}

public enum BaseSlotType
{
	TYPE_PRODUCTION = 0,
	SLOT_TYPE_STANDARD = TYPE_PRODUCTION,
	TYPE_DEFENSE,
	TYPE_DRONE
}

public enum BaseSlotState
{
	STATE_EMPTY = 0,
	STATE_BUILDING,
	STATE_CANCELED,
	STATE_COMPLETE,
	STATE_DESTROYED
}

public enum BuildingResourceType
{
	WASTEAMOUNT_NONE = 0,
	RESOURCE_CRYSTAL
}

public enum BaseControllerMode
{
	MODE_GAME = 0,
	MODE_MENU,
	MODE_SPECTATOR
}

public enum BaseBuildingDroneState
{
	STATE_IDLE = 0,
	STATE_TAKEOFF,
	STATE_MOVE,
	STATE_FLYOFF
}

public enum TimeUnit
{
	TIMEUNIT_SECOND = 0,
	TIMEUNIT_MINUTE,
	TIMEUNIT_HOUR,
	TIMEUNIT_DAY
}
