/*
 * Fits the in-game action buttons to the chosen control scheme. It copies RectTransform settings
 * from a layout template found by name in the scene, moves the attack button, and shows the
 * joystick only when the scheme is not tap-to-move.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameActionPanel : MonoBehaviour
{
    public GameObject joystickPlacer;
    public GameObject actionButtons;

    void Start()
    {
        updateLayout();
        // Registers this panel as the root window only after its layout is applied.
        GameData.Instance.setRootWindowOnStack(this.gameObject);
    }

    void Update()
    {

    }

    /// <summary>
    /// Copies anchors, pivot, size and anchored position. Nothing is copied if either object lacks
    /// a RectTransform.
    /// </summary>
    private void CopyRectTransform(GameObject dstObject, GameObject srcObject)
    {
        RectTransform dstRectTransform = dstObject.GetComponent<RectTransform>();
        RectTransform srcRectTransform = srcObject.GetComponent<RectTransform>();

        if (!dstRectTransform || !srcRectTransform)
            return;

        dstRectTransform.anchoredPosition = srcRectTransform.anchoredPosition;
        dstRectTransform.sizeDelta = srcRectTransform.sizeDelta;
        dstRectTransform.anchorMin = srcRectTransform.anchorMin;
        dstRectTransform.anchorMax = srcRectTransform.anchorMax;
        dstRectTransform.pivot = srcRectTransform.pivot;
    }

    public void updateLayout()
    {
        string srcName;
        bool useDynamicLayout = false;

        switch (GameData.Instance.getControlsType())
        {
            case ControlsType.CONTROLS_STICK_ATTACK_BUTTON:
                srcName = "LayoutStickAttackButton";
                break;
            case ControlsType.CONTROLS_STICK_AUTO_ATTACK:
                srcName = "LayoutStickAutoAttack";
                break;
            // CONTROLS_TAP and any unlisted type fall here. Only this template leaves the children
            // under the layout group's control.
            default:
                srcName = "LayoutTapToMove";
                useDynamicLayout = true;
                break;
        }

        if (actionButtons)
        {
            GameObject srcRoot = GameObject.Find(srcName);
            if (srcRoot)
            {
                CopyRectTransform(actionButtons, srcRoot);
                // Children are matched to template children by index, so the template needs at
                // least as many children as actionButtons. Each child also needs a LayoutElement.
                for (int i = 0; i < actionButtons.transform.childCount; i++)
                {
                    Transform child = actionButtons.transform.GetChild(i);
                    child.GetComponent<LayoutElement>().ignoreLayout = !useDynamicLayout;
                    CopyRectTransform(child.gameObject, srcRoot.transform.GetChild(i).gameObject);
                }

                GameObject actionButton = GameObject.Find("AttackButton");
                if (actionButton)
                {
                    // The template's fifth child marks where the attack button goes. Templates
                    // with fewer children move the button to x = -9999, off-screen.
                    if (srcRoot.transform.childCount >= 5)
                    {
                        actionButton.transform.position = srcRoot.transform.GetChild(4).position;
                    }
                    else
                    {
                        actionButton.transform.position = new Vector2(-9999.0f, 0.0f);
                    }
                }
            }
        }

        if (joystickPlacer)
        {
            joystickPlacer.SetActive(GameData.Instance.getControlsType() != ControlsType.CONTROLS_TAP);
        }
    }
}
