using UnityEngine;

// Specialized scprit component that allows not to mess up
// the logic of setting the visibility of the UI when doing things
// in for example SLot selection/building selection UI
public class BaseSetUiVisibilityStateOnEnableDisable : MonoBehaviour
{
    private BaseController BaseBuildingController;

    public void Awake()
    {
        // Looked up once; if no BaseController exists at Awake both handlers do nothing for this
        // object's lifetime.
        BaseBuildingController = FindObjectOfType<BaseController>();
    }

    public void OnEnable()
    {
        // Only reported in building mode, so panels shown in other modes never change the UI
        // visibility state.
        if (BaseBuildingController != null && BaseBuildingController.ControllerMode == BaseControllerMode.MODE_GAME)
        {
            BaseBuildingController.SetOnUiPanelIsShownAction(true);
        }
    }

    public void OnDisable()
    {
        if (BaseBuildingController != null && BaseBuildingController.ControllerMode == BaseControllerMode.MODE_GAME)
        {
            BaseBuildingController.SetOnUiPanelIsShownAction(false);
        }
    }
}
