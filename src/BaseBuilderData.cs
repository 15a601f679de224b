using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// The base builder's saved data, kept in the player's profile: the slots, the drone's active
/// window, the tutorial and attack bookkeeping, and the produced resources waiting to be claimed.
/// </summary>
[Serializable]
[DataContract]
public class BaseBuilderData
{
	[DataMember] public List<BaseBuilderSlotData> Slots = new List<BaseBuilderSlotData>();

	// The slot whose building completed while the player was in the menu (-1: none), shown as a notification.
	[DataMember] public int BuildingCompletedSlotIdForNotification = -1;

	[DataMember] public bool TutorialSeen;
	[DataMember] public long DroneActiveStart = -1;
	[DataMember] public long DroneActiveEnd = -1;

	// Attacks that started at or before this time are resolved (defended, lost or auto-resolved).
	[DataMember] public long LastAttackResolvedTime;

	// Resources produced while the player was away, waiting to be claimed.
	[DataMember] public int GrindedCrystals;

	public BaseBuilderSlotData GetSlot(int id)
	{
		if (Slots == null)
		{
			Slots = new List<BaseBuilderSlotData>();
		}
		return Slots.Find(x => x.Id == id);
	}
}
