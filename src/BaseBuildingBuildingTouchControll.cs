using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Makes a base building tappable: a tap on the building selects its slot as a tap on the slot
/// would.
/// </summary>
public class BaseBuildingBuildingTouchControll : MonoBehaviour
{
	private BaseSlotActivityHandler slotActivityHandler;
	private int parentSlotId = -1;

	public void SetSlotActivityHandler(BaseSlotActivityHandler handler)
	{
		slotActivityHandler = handler;
	}

	public void SetParentSlotId(int slotId)
	{
		parentSlotId = slotId;
	}

	/// <summary>A tap on the building that is not over the UI.</summary>
	public void OnMouseUpAsButton()
	{
		if (slotActivityHandler == null)
		{
			return;
		}
		if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
		{
			return;
		}
		slotActivityHandler.SetSlotActiveFromBuilding();
	}
}
