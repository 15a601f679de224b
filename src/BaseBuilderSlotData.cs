using System;
using System.Runtime.Serialization;

/// <summary>
/// The saved state of one base slot (what stands on it, its level, build and production times,
/// health), kept in the profile's BaseBuilderData.
/// </summary>
[Serializable]
[DataContract]
public class BaseBuilderSlotData
{
	[DataMember] public int Id;
	[DataMember] public BaseBuildingType BuildingType;
	[DataMember] public BaseSlotState State;
	[DataMember] public BaseSlotState LastState;
	[DataMember] public int Level;
	[DataMember] public int LastLevel;
	[DataMember] public long BuildTimeStart = -1;
	[DataMember] public long BuildTimeEnd = -1;
	[DataMember] public long LastBuildTimeEnd = -1;
	[DataMember] public bool IsGrinding;
	[DataMember] public long GrindTimeStart = -1;
	[DataMember] public long GrindTimeEnd = -1;
	[DataMember] public long GrindStartOverride = -1;
	[DataMember] public long GrindEndOverride = -1;
	[DataMember] public long GrindPauseTotal;
	[DataMember] public float CurrentHealth = -1f;
	[DataMember] public float MaxHealth = -1f;
	[DataMember] public bool IsDisabled;
}
