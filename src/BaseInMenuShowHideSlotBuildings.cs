/*
 * While this component is enabled, each slot's direct child tagged "BaseBuilding" is active and
 * any child named "Buildings" has its MeshRenderer shown; disabling the component hides both.
 */
using UnityEngine;

public class BaseInMenuShowHideSlotBuildings : MonoBehaviour
{
    public BaseController BC;

    public void OnEnable()
    {
        ChangeStateOfBuildingsAndSlots(true);
    }

    public void OnDisable()
    {
        ChangeStateOfBuildingsAndSlots(false);
    }

    private void ChangeStateOfBuildingsAndSlots(bool State)
    {
        foreach (var CachedSlot in BC.SlotList)
        {
            foreach (Transform Child in CachedSlot.Object.transform)
            {
                if (Child.gameObject.tag.Equals("BaseBuilding"))
                {
                    Child.gameObject.SetActive(State);
                }
                else if (Child.gameObject.name.Equals("Buildings"))
                {
                    // A child named "Buildings" must have a MeshRenderer.
                    Child.gameObject.GetComponent<MeshRenderer>().enabled = State;
                }
            }
        }
    }
}
