/*
 * Holds one base slot's live state and moves the persisted part to and from a BaseBuilderSlotData:
 * LoadFrom copies the saved fields in, and SaveTo writes them back out. The scene-side fields
 * (Type, Name, Object, Position, BuildingRotation) and MaxLevel are outside both methods, so
 * loading save data never changes them.
 */
using UnityEngine;

/// <summary>
/// One slot of the base at run time: its place and object in the scene, what stands on it and the
/// build/production/health state that is saved as a BaseBuilderSlotData.
/// </summary>
public class BaseSlot
{
	public int Id;
	public BaseSlotType Type;
	public string Name = string.Empty;
	public GameObject Object;
	public Vector3 Position;
	public Vector3 BuildingRotation;

	public BaseBuildingType BuildingType = BaseBuildingType.BUILDING_NONE;
	public BaseSlotState State = BaseSlotState.STATE_EMPTY;
	public BaseSlotState LastState = BaseSlotState.STATE_EMPTY;
	public int Level;
	public int LastLevel;
	public int MaxLevel;

	public long BuildTimeStart = -1;
	public long BuildTimeEnd = -1;
	public long LastBuildTimeEnd = -1;

	public bool IsGrinding;
	public long GrindTimeStart = -1;
	public long GrindTimeEnd = -1;
	public long GrindStartOverride = -1;
	public long GrindEndOverride = -1;
	public long GrindPauseTotal;

	public float CurrentHealth = -1f;
	public float MaxHealth = -1f;
	public bool IsDisabled;

	/// <summary>
	/// Runs a fresh GetComponent lookup on every read. It yields null when Object is null or has no
	/// BaseSlotActivityHandler, so callers should check the result.
	/// </summary>
	public BaseSlotActivityHandler Handler
	{
		get { return Object != null ? Object.GetComponent<BaseSlotActivityHandler>() : null; }
	}

	/// <summary>
	/// Id is not read from data, so the slot keeps the Id it already has. Any field added here must
	/// also be added to SaveTo, or it will not survive a save and load.
	/// </summary>
	public void LoadFrom(BaseBuilderSlotData data)
	{
		BuildingType = data.BuildingType;
		State = data.State;
		LastState = data.LastState;
		Level = data.Level;
		LastLevel = data.LastLevel;
		BuildTimeStart = data.BuildTimeStart;
		BuildTimeEnd = data.BuildTimeEnd;
		LastBuildTimeEnd = data.LastBuildTimeEnd;
		IsGrinding = data.IsGrinding;
		GrindTimeStart = data.GrindTimeStart;
		GrindTimeEnd = data.GrindTimeEnd;
		GrindStartOverride = data.GrindStartOverride;
		GrindEndOverride = data.GrindEndOverride;
		GrindPauseTotal = data.GrindPauseTotal;
		CurrentHealth = data.CurrentHealth;
		MaxHealth = data.MaxHealth;
		IsDisabled = data.IsDisabled;
	}

	/// <summary>
	/// Also stamps the slot's own Id into data, which LoadFrom never reads back.
	/// </summary>
	public void SaveTo(BaseBuilderSlotData data)
	{
		data.Id = Id;
		data.BuildingType = BuildingType;
		data.State = State;
		data.LastState = LastState;
		data.Level = Level;
		data.LastLevel = LastLevel;
		data.BuildTimeStart = BuildTimeStart;
		data.BuildTimeEnd = BuildTimeEnd;
		data.LastBuildTimeEnd = LastBuildTimeEnd;
		data.IsGrinding = IsGrinding;
		data.GrindTimeStart = GrindTimeStart;
		data.GrindTimeEnd = GrindTimeEnd;
		data.GrindStartOverride = GrindStartOverride;
		data.GrindEndOverride = GrindEndOverride;
		data.GrindPauseTotal = GrindPauseTotal;
		data.CurrentHealth = CurrentHealth;
		data.MaxHealth = MaxHealth;
		data.IsDisabled = IsDisabled;
	}
}
